using System;
using System.Windows.Forms;

namespace Mitano
{
    /// <summary>
    /// Like a text box, only it allows only numbers, plus optionally nulls, a set of constraints,
    /// validation, color change, and state saving when tab order is used to navigate.
    /// </summary>
    /// <remarks>
    /// The numerical value is a <c>Nullable[Int32]</c>, available through the
    /// <c>Value</c> property.
    /// </remarks>
    public class TextBoxNumber : TextBox
    {
        private int? value = null;

        /// <summary>
        /// Constraints to enforce on the numerical value.
        /// </summary>

        [
        System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter)),
        System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)
        ]
        public Common.ConstraintNumber Constraints { get; set; }

        /// <summary>
        /// Create.
        /// </summary>
        public TextBoxNumber()
        {
            // Constraints is never null after construction, so the Validating handler can call it
            // without a check.
            Constraints = new Common.ConstraintNumber();

            this.KeyPress += new KeyPressEventHandler(TextBoxNumber_KeyPress);

            this.Validating += new System.ComponentModel.CancelEventHandler(TextBoxNumber_Validating);
        }

        private void TextBoxNumber_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps focus in the box until the value satisfies the constraints.
            e.Cancel = !Constraints.Validate(Value, this);
        }

        private void TextBoxNumber_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar >= '0' && e.KeyChar <= '9')
                return;

            // Backspace (8), Ctrl+C (3) and Ctrl+V (22) pass through; pasting can still bring in
            // non-digits, which Value then reads as null.
            if (e.KeyChar == (char)8 || e.KeyChar == (char)3 || e.KeyChar == (char)22)
                return;

            // Every other key, including a minus sign, is rejected, so negative numbers can only
            // arrive through paste or the Value setter.
            e.Handled = true;
        }

        /// <summary>
        /// The numerical value.  Null if the text box is empty or non-numeric.
        /// Also may be set by the client side.
        /// </summary>

        [System.ComponentModel.Bindable(true)]
        public int? Value
        {
            get
            {
                int i;
                // The value is re-read from Text on every get, so the cached field only mirrors
                // the last parse; "12a" or "" gives null.
                if (int.TryParse(this.Text, out i))
                {
                    value = i;
                }
                else
                {
                    value = null;
                }

                return value;
            }

            set
            {
                this.value = value;

                if (!value.HasValue)
                {
                    this.Text = "";
                    return;
                }

                this.Text = value.ToString();
            }
        }
    }
}
