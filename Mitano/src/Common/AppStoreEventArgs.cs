using System;

namespace Mitano.Common
    {
    public class RecentFileEventArgs : EventArgs
        {
        private string filename;

        public string Filename { get { return filename; } }

        public RecentFileEventArgs(string Filename)
            { filename = Filename; }
        }

    public class BuildEventArgs : EventArgs
        {
        public object Built { get; set; }

        public BuildEventArgs(object Built)
            { this.Built = Built; }
        }
    }
