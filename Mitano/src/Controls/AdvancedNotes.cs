using System;
using System.Collections;
using System.Windows.Forms;
using Mitano.Common;
using Mitano.Model;

namespace Mitano.Controls
{
    public partial class AdvancedNotes : UserControl
    {
        public AdvancedNotes()
        {
            InitializeComponent();
            foreach (CalendarRepeats repeats in Enum.GetValues(typeof(CalendarRepeats)))
                comboBox1.Items.Add(new DictionaryEntry(repeats, StringEnum.GetStringValue(repeats)));
        }

        /// <summary>
        /// Binds the controls to the given Notes calendar instead of the design-time type.
        /// </summary>
        public AdvancedNotes(Object Source) : this()
        {
            calendarNotesBindingSource.DataSource = Source;
        }
    }
}
