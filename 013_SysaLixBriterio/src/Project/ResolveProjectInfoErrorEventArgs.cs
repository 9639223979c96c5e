/*
 * Event data holding a ProjectInfo that handlers may set, plus a subclass that also carries a
 * DirectoryInfo fixed at construction.
 */
using SysaLix.Briterio.SDK.Project;
using System;
using System.IO;

namespace SysaLix.Briterio.Project
{
    public class ResolveProjectInfoErrorEventArgs : EventArgs
    {
        public ProjectInfo ProjectInfo { get; set; }

        public ResolveProjectInfoErrorEventArgs()
        {
        }
    }

    public class LocalProjectInfoErrorEventArgs : ResolveProjectInfoErrorEventArgs
    {
        /// <summary>
        /// Set once by the constructor and never checked, so it may be null.
        /// </summary>
        public DirectoryInfo DirectoryInfo { get; }

        public LocalProjectInfoErrorEventArgs(DirectoryInfo directoryInfo)
        {
            this.DirectoryInfo = directoryInfo;
        }
    }
}
