/*
 * Immutable log entry holding source, level, content and time. The three-argument constructor
 * stamps the current local time with DateTime.Now, while the four-argument one keeps a time given
 * by the caller; ContainerItem uses the three-argument form with the service name as source.
 */
using System;

namespace SysaLix.Service
{
    public readonly struct LogMessage
    {
        /// <summary>
        /// 产生信息的源
        /// </summary>
        public string Source { get; }

        /// <summary>
        /// 信息等级
        /// </summary>
        public MessageLevel Level { get; }

        /// <summary>
        /// 信息产生时间
        /// </summary>
        public DateTime Time { get; }

        /// <summary>
        /// 信息内容
        /// </summary>
        public string Content { get; }

        public LogMessage(string source, string content, MessageLevel level)
        {
            this.Source = source;
            this.Content = content;
            this.Level = level;
            this.Time = DateTime.Now;
        }

        public LogMessage(string source, string content, MessageLevel level, DateTime time)
        {
            this.Source = source;
            this.Level = level;
            this.Content = content;
            this.Time = time;
        }
    }
}
