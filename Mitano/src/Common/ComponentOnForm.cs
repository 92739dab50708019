/*
 * Base for non-visual components that need the form they sit on. At design time the Site setter
 * asks the designer host for its root component and keeps it when it is a ContainerControl.
 * EndInit then casts that to Form and calls the virtual Ready hook, which subclasses override to
 * start work once initialization is over.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace Mitano.Common
{
    public abstract class ComponentOnForm : Component, ISupportInitialize
    {
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ContainerControl ContainerControl { get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public Form Form { get; set; }

        public ComponentOnForm()
        {
        }

        public override ISite Site
        {
            set
            {
                base.Site = value;
                if (value == null)
                    return;

                IDesignerHost host = value.GetService(typeof(IDesignerHost)) as IDesignerHost;
                if (host == null)
                    return;

                IComponent root = host.RootComponent;
                if (root is ContainerControl)
                    ContainerControl = (ContainerControl)root;
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            // Form stays null when ContainerControl is unset or isn't a Form; Ready runs either
            // way, so overrides check Form themselves.
            Form = ContainerControl as Form;
            Ready();
        }

        public virtual void Ready()
        {
        }
    }
}
