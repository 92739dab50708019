/*
 * Persists a form's window state and selected child-control settings through AppStore, using the
 * component's Ready hook to wire form events. Window state is restored in Ready, saved again after
 * each resize and on closing. Control state is loaded on Shown and saved on closing. Values are
 * stored as "Name=value;" strings. Splitter distances are read and written by public reflection.
 * PropertyGrid description height and label width are reached through its private fields by name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Mitano.Common;
using System.Xml.Serialization;
using System.Text;
using System.Reflection;

namespace Mitano.Controls
{
    /// <summary>
    /// Designer-placed component; the Controls list names which controls on the host form have
    /// state kept.
    /// </summary>
    public class AppStoreForm : ComponentOnForm
    {
        private static Loggers log = LogManager.GetLoggers();

        public AppStoreForm() 
        {
            Controls = new List<AppStoreControl>();
        }

        /// <summary>
        /// Content visibility makes the designer serialize each list entry instead of assigning a
        /// new list; XmlIgnore keeps it out of XML serialization.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [XmlIgnore()]
        public List<AppStoreControl> Controls {get;set;}
        
        
        public override void Ready()
        {
            // In the designer or without a host form there is nothing to persist, so no handlers
            // are attached.
            if (DesignMode || Form == null)
                return;

            FormStateLoad();
            Form.ResizeEnd += new EventHandler(Form_ResizeEnd);
            Form.FormClosing += new FormClosingEventHandler(Form_FormClosing); 
            Form.Shown +=new EventHandler(Form_Shown);
        }

        void Form_Shown(object sender, EventArgs e)
        {
            // Loading waits for Shown so values are applied after the form's layout has settled.
            FormState state = AppStore.GetFormState(Form, true);    // create state, if it doesn't exist

            foreach (AppStoreControl control in Controls)
            {
                if (control.Control != null) // as on closing, an entry with no control is skipped
                    loadControlState(state, control.Control);
            }
        }

        void Form_FormClosing(object sender, FormClosingEventArgs e)
        {
            FormState state = AppStore.GetFormState(Form, true);    // make sure state exists
            state.SaveWindowState(Form);
            foreach (AppStoreControl control in Controls)
            {
                if(control.Control != null) // we don't want to stop saving if there is a mistake in the control definition
                    saveControlState(state, control.Control);
            }
        }

        private void loadControlState(FormState state, Control control)
        {
            ControlState controlState = state.GetControlState(control, true);

            if (control is PropertyGrid)
                loadPropertyGrid(controlState.Value, (PropertyGrid)control);
            else
                stringToProperties(controlState.Value, control);

        }

        private void saveControlState(FormState state, Control control)
        {

            ControlState controlState = state.GetControlState(control, true);

            // Only SplitContainer and PropertyGrid produce a value; other controls get a state
            // entry created but their Value is left as it was.
            if (control is SplitContainer)
                controlState.Value = propertiesToString(control, new string[] { "SplitterDistance" });
            else if (control is PropertyGrid)
                controlState.Value = savePropertyGrid((PropertyGrid)control);

        }

        /// <summary>
        /// Parses "Name=value;" pairs and sets matching public properties; unknown names and types
        /// other than Int32 and Size are ignored.
        /// </summary>
        private void stringToProperties(string s, object obj)
        {
            if (string.IsNullOrEmpty(s))
                return;

            foreach (var part in s.Split(new [] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // "SplitterDistance=250" splits into ["SplitterDistance","250"]; "Size={Width=300,
                // Height=200}" splits on '=', ',' and '}' into ["Size","{Width","300","
                // Height","200",""], so indexes 2 and 4 hold width and height.
                var param = part.Split(new [] { '=', ',', '}' });
                var pi = obj.GetType().GetProperty(param[0]);
                if (pi != null)
                {
                    var typeName = pi.PropertyType.Name;
                    switch (typeName)
                    {
                        case "Int32":
                            pi.SetValue(obj, int.Parse(param[1]), null);
                            break;
                        case "Size":
                            var size = new Size(int.Parse(param[2]), int.Parse(param[4]));
                            pi.SetValue(obj, size, null);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Names without a matching property are skipped; a SplitContainer gives, for example,
        /// "SplitterDistance=250;".
        /// </summary>
        private string propertiesToString(object obj, string[] names)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string name in names)
            {
                PropertyInfo pi = obj.GetType().GetProperty(name);
                if (pi != null)
                {
                    sb.AppendFormat("{0}={1};", name, pi.GetValue(obj, null).ToString());
                }
            }
            return sb.ToString();
        }

        private string savePropertyGrid(PropertyGrid grid)
        {
            StringBuilder sb = new StringBuilder();
            // Reads PropertyGrid's private doccomment and gridView members by name through the
            // Useful helpers, producing "Lines=5;labelWidth=120;".
            Control doccomment = (Control)Useful.GetField(grid.GetType(), grid, "doccomment");
            sb.AppendFormat("Lines={0};", Useful.GetProperty(doccomment.GetType(), doccomment, "Lines"));
            Control gridView = (Control)Useful.GetField(grid.GetType(), grid, "gridView");
            sb.AppendFormat("labelWidth={0};", Useful.GetField(gridView.GetType(), gridView, "labelWidth"));
            return sb.ToString();
        }

        private void loadPropertyGrid(string s, PropertyGrid grid)
        {
            // Both keys are read unconditionally, so a non-empty string is expected to hold Lines
            // and labelWidth as savePropertyGrid writes them.
            Dictionary<string, string> dictionary = stringToDictionary(s);
            if (dictionary.Count == 0)
                return;

            Control doccomment = (Control)Useful.GetField(grid.GetType(), grid, "doccomment");
            string value = dictionary["Lines"];
            if (!string.IsNullOrEmpty(value))
            {
                // The userSized field is set on the base type of doccomment before Lines is
                // assigned.
                Useful.SetField(doccomment.GetType().BaseType, doccomment, "userSized", true);
                Useful.SetProperty(doccomment.GetType(), doccomment, "Lines", int.Parse(dictionary["Lines"]));
            }
            Control gridView = (Control)Useful.GetField(grid.GetType(), grid, "gridView");
            value = dictionary["labelWidth"];
            if (!string.IsNullOrEmpty(value))
                Useful.CallMethod(gridView.GetType(), gridView, "MoveSplitterTo", int.Parse(value));
            // Shrinking and restoring the width by one pixel raises a resize, so the grid lays out
            // again with the restored sizes.
            grid.Width -= 1;
            grid.Width += 1;        
        }

        /// <summary>
        /// A pair without '=' throws when index 1 is read, and a repeated key throws from
        /// Dictionary.Add.
        /// </summary>
        private Dictionary<string, string> stringToDictionary(string s)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(s))
                return dictionary;
            foreach (string keyvaluepair in s.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = keyvaluepair.Split('=');
                dictionary.Add(pair[0], pair[1]);
            }
            return dictionary;
        }

        void Form_ResizeEnd(object sender, EventArgs e)
        {
            FormState state = AppStore.GetFormState(Form, true);
            state.SaveWindowState(Form);
        }

        public FormState FormStateLoad()
        {
            FormState state = AppStore.GetFormState(Form, true);
            state.RestoreWindowState(Form);
            return state;
        }
    }


    /// <summary>
    /// Entry type for the Controls list; the converter lets the designer emit it through its
    /// parameterless constructor.
    /// </summary>
    [TypeConverter(typeof(ControlRefConverter))]
    [DesignTimeVisible(false)]
    [ToolboxItem(false)]
    public class AppStoreControl
    {
        public Control Control { get; set; }


        /// <summary>
        /// Gives designer lists a readable label: "(none)", the control's Name, or its type name
        /// when unnamed.
        /// </summary>
        public override string ToString()
        {
            if (Control == null)
                return "(none)";
            if (string.IsNullOrEmpty(Control.Name))
                return Control.GetType().ToString();
            else
                return Control.Name;
        }
    }


    public class ControlRefConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
                return true;
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // The InstanceDescriptor is built with isComplete false, so the designer emits "new
            // AppStoreControl()" and then serializes the Control property separately.
            if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
            {
                var ci = typeof(AppStoreControl).
                    GetConstructor(System.Type.EmptyTypes);
                return new System.ComponentModel.Design.Serialization.
                    InstanceDescriptor(ci, null, false);
            }
            return base.ConvertTo(context, culture, value,
                destinationType);
        }
    }
}
