/*
 * Read-only view of one alarm: when it happened, its level and text.
 */
using System;

namespace DaldeZo.Core
{
    public interface IAlarmInfo
    {
        DateTime DateTime { get; }
        int Level { get; }
        string Content { get; }
    }
}
