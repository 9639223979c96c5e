namespace SysaLix.Briterio
{
    /// <summary>
    /// Text helpers the detection tasks import statically; they call none of them yet.
    /// </summary>
    public static class TextHelper
    {
    }
}
