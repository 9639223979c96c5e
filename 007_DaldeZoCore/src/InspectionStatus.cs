/*
 * Inspection states from None to Canceled; Pause is marked Obsolete and flagged on use.
 */
using System;

namespace DaldeZo.Core
{
    public enum InspectionStatus
    {
        None,
        Waiting,
        Loading,
        Inspecting,
        Finished,
        Error,
        Canceled,
        [Obsolete]
        Pause,
    }
}
