/*
 * Checks a value against a rule and shows the outcome on a Windows Forms control. Validate calls
 * the virtual IsValid, then either clears the control's error or calls ShowMessage, which sets the
 * icon alignment and the text from the virtual Message. ConstraintNull decides whether null may
 * pass through Optional. ConstraintString and ConstraintNumber first call its IsValid, so a null
 * that is not optional fails before any length or range check.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Mitano.Common
    {
    public abstract class Constraint
        {
        /// <summary>
        /// Each constraint gets its own provider, so Validate's clearing only removes an error that
        /// this same constraint set on the control.
        /// </summary>
        protected ErrorProvider errorProvider;

        [DefaultValue(System.Windows.Forms.ErrorIconAlignment.MiddleLeft)]
        public System.Windows.Forms.ErrorIconAlignment ErrorIconAlignment
            { get; set; }

        /// <summary>
        /// The base rule accepts everything and its Message is empty. Subclasses treat the argument
        /// as the value to check, and Validate passes its first argument straight through.
        /// </summary>
        public virtual bool IsValid(object sender)
            {
            return true;
            }

        [Browsable(false)]
        public virtual string Message
            {
            get { return ""; }
            }

        public Constraint()
            {
            errorProvider = new ErrorProvider();
            // The property is also assigned in code because DefaultValue only informs designers
            // and serialisation and sets nothing itself.
            ErrorIconAlignment = System.Windows.Forms.ErrorIconAlignment.MiddleLeft;
            }

        public void ShowMessage(System.Windows.Forms.Control Control)
            {
            errorProvider.SetIconAlignment(Control, ErrorIconAlignment);
            errorProvider.SetError(Control, Message);
            }

        public bool Validate(object sender, System.Windows.Forms.Control Control)
            {
            // Shows the message on failure; a passing value clears an earlier error.
            if (IsValid(sender))
                {
                errorProvider.SetError(Control, "");
                return true;
                }

            ShowMessage(Control);
            return false;
            }
        }

    public class ConstraintNull : Constraint
        {
        [DefaultValue(true)]
        public bool Optional
            { get; set; }

        public ConstraintNull()
            {
            // A new constraint therefore accepts null until Optional is set to false.
            Optional = true;
            }

        public override bool IsValid(object value)
            {
            // When Optional is true every value passes, null included.
            return (Optional || value != null);
            }

        public override string Message
            {
            get
                {
                if (!Optional)
                    return "Value must not be null";
                return "Valid";
                }
            }
        }

    public class ConstraintString : ConstraintNull
        {
        public int? MinLength { get; set; }
        public int? MaxLength { get; set; }

        public override bool IsValid(object value)
            {
            if (!base.IsValid(value))
                return false;

            // Null is treated as an empty string. A value that is not a string throws on the cast.
            string s = null ==  value ? "" : (string)value;

            // Null has already been turned into "" here. With MaxLength 5, "abcdef" (6) fails.
            // With MinLength 3 and Optional true, "" passes and "ab" fails. With Optional false,
            // "" fails as well.
            if (MaxLength.HasValue && s.Length > MaxLength.GetValueOrDefault() && MaxLength.HasValue)
                return false;
            // An optional value may be left empty, as the message says.
            if (MinLength.HasValue && s.Length < MinLength.GetValueOrDefault() && (s.Length > 0 || !Optional))
                return false;

            return true;
            }

        public override string Message
            {
            get
                {
                // With no length limits only the null rule applies, so the text depends on
                // Optional alone.
                if (!MinLength.HasValue && !MaxLength.HasValue)
                    {
                    if (!Optional)
                        return "Value must be provided";
                    return "Valid";
                    }

                string message;
                // For example, MinLength 2, MaxLength 8 and Optional true give "The value must be
                // between 2 and 8 characters, or left empty".
                if (!MaxLength.HasValue)
                    message = "The value must be at least {1} characters{0}";
                else
                    if (!MinLength.HasValue)
                        message = "The value must be no more than {2} characters{0}";
                    else
                        message = "The value must be between {1} and {2} characters{0}";

                // Note reverse-order of arguments - multi-arg-using-replacement makes for cryptic Format !
                return string.Format(message, Optional ? ", or left empty" : "", MinLength, MaxLength);
                }
            }
        }

    public class ConstraintNumber : ConstraintNull
        {
        public int? Min { get; set; }
        public int? Max { get; set; }

        public override bool IsValid(object value)
            {
            if (!base.IsValid(value))
                return false;

            // Null reaches this point only when Optional is true, and it passes.
            if (null == value)
                return true;

            // Only a boxed int passes. A long or a numeric string fails.
            if (!(value is int))
                return false;

            // The unboxing cast is reached only after the type test above, so it cannot throw.
            int i = (int)value;
            // Both bounds are inclusive: with Min 1 and Max 10, both 1 and 10 pass.
            if ((Min.HasValue && i < Min.GetValueOrDefault() && Min.HasValue)
            || (Max.HasValue && i > Max.GetValueOrDefault() && Max.HasValue))
                return false;
            return true;
            }

        public override string Message
            {
            get
                {
                // With no bounds only the null rule applies, as in ConstraintString.
                if (!Min.HasValue && !Max.HasValue)
                    {
                    if (!Optional)
                        return "Value must be provided";
                    return "Valid";
                    }

                string message;
                // For example, Min 0, no Max and Optional false give "Value must be greater than
                // or equal to 0".
                if (!Max.HasValue)
                    message = "Value must be greater than or equal to {1}{0}";
                else
                    if (!Min.HasValue)
                        message = "Value must be less than or equal to {2}{0}";
                    else
                        message = "Value must be between {1} and {2}{0}";

                // Note reverse-order of arguments - multi-arg-using-replacement makes for cryptic Format !
                return string.Format(message, Optional ? ", or left empty" : "", Min, Max);
                }
            }
        }
    }
