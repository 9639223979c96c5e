/*
 * Negative status codes for failed actions; the factory returns NotFound and
 * ConcurrentDictionaryError in its results.
 */
namespace SysaLix.IKapBoard
{
    public static class ActionCode
    {
        public static readonly int ConcurrentDictionaryError = -99;
        public static readonly int NotFound = -1;
        public static readonly int CameraNotOpen = -2;
        public static readonly int IOError = -3;
    }
}
