namespace SysaLix.Common
{
    /// <summary>
    /// Passed to an action's callback; the callback sets IsHandled when it has dealt with the action.
    /// </summary>
    public class ActionEventData
    {
        public bool IsHandled { get; set; }
    }
}
