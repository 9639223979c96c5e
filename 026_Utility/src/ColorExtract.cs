/*
 * Pairs a channel number with a threshold, builds a text id from them, and treats a zero threshold
 * as empty.
 */
using SysaLix.Common;
using System.Diagnostics;

namespace Utility
{
    [DebuggerDisplay("{Thresh}")]
    public struct ColorExtract
    {
        public ColorExtract(int channel, int thresh)
        {
            this.Channel = channel;
            this.Thresh = thresh;
        }

        public ColorExtract()
        {
            Thresh = 0;
            Channel = 0;
        }

        public int Thresh { get; set; }

        public int Channel { get; set; }

        public string GetId()
        {
            // Threshold comes first, so threshold 128 on channel 2 gives "128-2".
            return string.Format("{0}-{1}", Thresh, Channel);
        }

        /// <summary>
        /// Only the threshold is checked, so channel 3 with threshold 0 still counts as empty.
        /// </summary>
        public bool IsEmpty => this.Thresh == 0;
    }
}
