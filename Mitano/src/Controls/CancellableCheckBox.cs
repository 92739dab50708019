/*
 * A check box whose empty OnClick override skips the base click handling.
 */
using System;
using System.Windows.Forms;

namespace Mitano.Controls {
    public class CancellableCheckBox : CheckBox {
        #region Overrides
        protected override void OnClick(EventArgs e) {
        }
        #endregion Overrides
    }
}
