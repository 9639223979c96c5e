using DaldeZo.Common.Dto;

namespace DaldeZo.Reviewer.Core
{
    /// <summary>
    /// ReviewerData.json in a board side's folder: the verdicts and the VRS export status.
    /// </summary>
    internal class ReviewerData
    {
        public VrsExportStatus Status { get; set; }
        public string BoardSideId { get; set; }
        public FinalFlawItem[] Flaws { get; set; }
        public int FinalFlaws { get; set; }
    }
}
