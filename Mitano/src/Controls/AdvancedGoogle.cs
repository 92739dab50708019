/*
 * A user control whose "Batch Mode?" checkbox binds to UpdateInBatch; the second constructor
 * rebinds it to Source.
 */
using System;
using System.Windows.Forms;

namespace Mitano.Controls
{
    public partial class AdvancedGoogle : UserControl
    {
        public AdvancedGoogle()
        {
            InitializeComponent();
        }

        public AdvancedGoogle(Object Source)
        {
            InitializeComponent();
            calendarGoogleBindingSource.DataSource = Source;
        }
    }
}
