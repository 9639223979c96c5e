/*
 * Pairs an inspection flaw with its editable review result.
 */
using DaldeZo.Common.Dto;

namespace DaldeZo.Reviewer.Core;

internal class FlawItemContext(FlawItem flawItem)
{
    public FlawItem FlawItem { get; } = flawItem;
    public ResultType ResultType { get; set; }
}
