/*
 * Pairs a Type string with its Data string; both are settable.
 */
namespace SysaLix.Briterio.Project
{
    internal class Payload
    {
        public string Type { get; set; }

        public string Data { get; set; }
    }
}
