/*
 * Keeps a split position as a percentage of the container's size.
 */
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
                    // Height 400, splitter 4 and 25 percent give (400-4)*25/100 = 99.
                    this.SplitterDistance = ((Orientation == Orientation.Horizontal ? this.Size.Height : this.Size.Width) - SplitterWidth) * percent / 100;
                }
            }
        }
    }
}
