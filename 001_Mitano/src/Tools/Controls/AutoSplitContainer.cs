using System.Windows.Forms;

namespace Tools.Controls {
    public class AutoSplitContainer : SplitContainer {
        private int percent;

        public int Percent {
            get {
                return percent;
            }
            set {
                percent = value;
                if (percent > 0) {
                    this.SplitterDistance = (this.Size.Width - SplitterWidth) * percent / 100;
                }
            }
        }
    }
}
