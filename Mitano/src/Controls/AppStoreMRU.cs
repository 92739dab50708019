using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using Mitano.Common;

namespace Mitano.Controls
    {
    /// <summary>
    /// A control to remember and allow access to most recently used files
    /// </summary>
    public class AppStoreMRU : ComponentOnForm
        {
        /// <summary>
        /// Set only through RecentFilesMax, which keeps it between 1 and 9. It is 0 until that
        /// setter runs.
        /// </summary>
        private int recentFilesMax;
        private System.ComponentModel.Component destination;
        private OpenFileDialog openFileDialog;
        private SaveFileDialog saveFileDialog;
        private MruHandler handler;

        public Component Destination
            {
            get { return destination; }
            set
                {
                // The handler is built before the field is stored, so an unsupported component
                // throws and leaves the old destination in place. A null destination gives a null
                // handler.
                handler = MruFactory.Create(this, value, DesignMode);
                destination = value;
                }
            }

        /// <summary>
        /// all the files we know about
        /// </summary>
        public List<string> Files { get; set; }

        /// <summary>
        /// Files[0] or null
        /// </summary>
        [XmlIgnore]
        public string LatestFile
            {
            get
                {
                // Returns null when the list is empty.
                if (Files.Count == 0)
                    return null;

                return Files[0];
                }
            }

        /// <summary>
        /// The Max to keep of previously used files
        /// </summary>
        [XmlAttribute] 
        public int MaxFiles
            {
            // AddFile trims by RecentFilesMax, not by this value.
            get; set;
            }

        #region RecentFileSelected Event Handling
        private RecentFileEventHandler eRecentFileSelected;

        /// <summary>
        /// The user has selected a file
        /// </summary>
        public event RecentFileEventHandler RecentFileSelected
            {
            add { eRecentFileSelected += value; }
            remove { eRecentFileSelected -= value; }
            }
        #endregion

        public AppStoreMRU()
            {
            Files = new List<string>();
            }

        public override void Ready()
            {
            // Nothing loads in the designer or without a form. The closing hook is added after
            // loading, so the list is written back when the form closes.
            if (DesignMode || Form == null)
                return;

            loadState();

            Form.FormClosing += new FormClosingEventHandler(Form_FormClosing);
            }

        private void Form_FormClosing(object sender, FormClosingEventArgs e)
            {
            saveState();
            }

        /// <summary>Called when a file is closed - assumes they come from Open() or Save()</summary>
        public string AddFile(string Name)
            {
            // A new name goes to the top. A known name is moved to the top, so the list never
            // holds duplicates. The handler is given the same change so the menu keeps the same
            // order.
            int at = Files.IndexOf(Name);

            // Without a destination there is no handler, and only Files is kept.
            if (at < 0)
                {
                Files.Insert(0, Name);
                if (handler != null) handler.AddFile(Name);
                }
            else
                {
                Files.RemoveAt(at);
                Files.Insert(0, Name);
                if (handler != null) handler.MoveToTop(at);
                }

            if (this.Files.Count > this.recentFilesMax)
                {
                // Deletes from the highest index down to RecentFilesMax, so the lower indexes stay
                // valid while it runs and RecentFilesMax files remain.
                for (int i = Files.Count - 1; i >= recentFilesMax; --i)
                    {
                    Files.RemoveAt(i);
                    if (handler != null) handler.Delete(i);
                    }
                }

            return Name;
            }

        public void RemoveFile(string Name)
            {
            // An unknown name is ignored.
            int remove = Files.IndexOf(Name);
            if (remove < 0)
                return;

            // Files is updated before the handler runs, because the separator handler checks
            // Files.Count to see whether the last entry has gone.
            Files.RemoveAt(remove);
            if (handler != null) handler.Delete(remove);
            }

        private void buildRecentFiles()
            {
            if (Destination == null)
                return;
            
            if (Files.Count == 0)
                {
                handler.Hide();
                return;
                }
            
            foreach (string file in Files)
                handler.AddFile(file);
            }

        internal void OnClick(string Filename)
            {
            // The name comes from the clicked menu text and is expected to be in Files. If IndexOf
            // gives -1, RemoveAt throws.
            int at = Files.IndexOf(Filename);

            Files.RemoveAt(at);
            Files.Insert(0, Filename);
            handler.MoveToTop(at);

            // The event is raised after the reorder, so handlers already see this file as
            // LatestFile.
            if (eRecentFileSelected != null)
                eRecentFileSelected(this, new RecentFileEventArgs(Filename));
            }

        /// <summary>
        /// You can wire up an OpenFileDialog to this control so that Filenames
        /// are automatically added to the MRU list, if OK is pressed. Otherwise
        /// Filenames are not added, so Canceling doesn't add filenames.
        /// </summary>
        public OpenFileDialog OpenFileDialog
            {
            get { return openFileDialog; }
            set
                {
                // The handler is unhooked from the old dialog first, so a replaced dialog no
                // longer adds files.
                if (openFileDialog != null)
                    openFileDialog.FileOk -= fileDialog_FileOk;

                openFileDialog = value;

                if (openFileDialog != null)
                    openFileDialog.FileOk += fileDialog_FileOk;
                }
            }

        /// <summary>
        /// You can wire up a SaveFileDialog to this control so that Filenames
        /// are automatically added to the MRU list, if OK is pressed. Otherwise
        /// Filenames are not added, so Canceling doesn't add filenames.
        /// </summary>
        public SaveFileDialog SaveFileDialog
            {
            get { return saveFileDialog; }
            set
                {
                if (saveFileDialog != null)
                    saveFileDialog.FileOk -= fileDialog_FileOk;

                saveFileDialog = value;

                if (saveFileDialog != null)
                    saveFileDialog.FileOk += fileDialog_FileOk;
                }
            }

        private void fileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
            {
            // Any sender other than the open dialog is taken to be the save dialog.
            AddFile(sender == openFileDialog ? openFileDialog.FileName : saveFileDialog.FileName);
            }

        [XmlAttribute]
        public int RecentFilesMax
            {
            get { return recentFilesMax; }
            set
                {
                // Clamped to the range 1 to 9: 5 stays 5, 12 becomes 9, and 0 or a negative value
                // becomes 9.
                recentFilesMax = Math.Min(value, 9);
                if (recentFilesMax <= 0)
                    recentFilesMax = 9;
                }
            }

        #region Save/Restore form-state
        private void loadState()
            {
            FormState state = AppStore.GetFormState(Form, true);
            ControlState cs = state.GetControlState(this, true);
            if (string.IsNullOrEmpty(cs.Value))
                return;

            string list = cs.Value;

            // The stored value is pipe-separated with empty entries dropped, e.g. "a||b" gives a
            // and b.
            string[] files = list.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            // Walks backwards and inserts at the top each time, so both Files and the menu end up
            // in the stored order.
            for (int i = files.Length - 1; i >= 0; --i)
                {
                string filename = files[i];
                Files.Insert(0, filename);
                if (handler != null) handler.AddFile(filename);
                }
            }

        private void saveState()
            {
            FormState state = AppStore.GetFormState(Form, true);
            ControlState cs = state.GetControlState(this, true);
            // The same pipe-joined form that loadState reads back.
            cs.Value = string.Join("|", Files.ToArray());
            }
        #endregion
        }

    #region MRU support classes
    internal static class MruFactory
        {
        /// <summary>
        /// create an MRU handler for the Destination according to the 
        /// type of the component
        /// <para>
        /// The following types are supported:
        /// <list type="bullet">
        ///     <item>ToolStripSeparator</item>
        ///     <item>ToolStripSplitButton</item>
        ///     <item>ToolStripMenuItem</item>
        /// </list>
        /// </para>
        /// </summary>
        internal static MruHandler Create(AppStoreMRU Mru, Component Destination, bool DesignMode)
            {
            // Null destination is simple - no handler at all...
            if (Destination == null)
                return null;

            // A seperator is used to indicate the MRU - useful in MenuStrips
            if (Destination is ToolStripSeparator)
                return new MruToolStripSeparator(Mru, (ToolStripSeparator)Destination, DesignMode);

            // Direct support for ToolBar item
            if (Destination is ToolStripSplitButton)
                return new MruToolStripSplitButton(Mru, (ToolStripSplitButton)Destination, DesignMode);

            // Your basic ToolStrip sub-menu
            if (Destination is ToolStripMenuItem)
                return new MruToolStripMenuItem(Mru, (ToolStripMenuItem)Destination, DesignMode);

            // Unsupported === error
            throw new Exception(String.Format("AppStoreMru cannot work with '{0}'", Destination.GetType().ToString()));
            }
        }

    /// <summary>
    /// Each handler binds the MRU to a particular component/renderer...
    /// </summary>
    internal abstract class MruHandler
        {
        protected AppStoreMRU mru;

        public abstract void Delete(int Index);
        public abstract string GetFilename(object Object);
        public abstract void Hide();
        public abstract void AddFile(string File);
        public abstract void MoveToTop(int Index);

        public MruHandler(AppStoreMRU Mru)
            {
            mru = Mru;
            }

        /// <summary>A file in the MRU has been selected</summary>
        protected void RecentFile_Click(object sender, EventArgs e)
            {
            // The sender is the clicked menu item, so its text is the file name.
            mru.OnClick(GetFilename(sender));
            }
        }

    /// <summary>
    /// Implements the MRU as a separator and sub-menu-items in a ToolStripMenu
    /// </summary>
    internal class MruToolStripSeparator : MruHandler
        {
        private ToolStripSeparator destination;
        private ToolStripMenuItem owner;
        private bool hasSome;
        public MruToolStripSeparator(AppStoreMRU Mru, ToolStripSeparator Destination, bool DesignMode)
            : base(Mru)
            {
            destination = Destination;

            // Stop it being invisible in the IDE ;-)
            if (!DesignMode)
                destination.Visible = false;

            // The separator must sit inside a ToolStripMenuItem; any other owner makes this cast
            // throw.
            owner = (ToolStripMenuItem)destination.OwnerItem;
            }

        public override void Delete(int Index)
            {
            // File entries start just after the separator, so Index 0 is the item at separator
            // index + 1.
            int sepAt = owner.DropDownItems.IndexOf(destination) + 1; // location of separator
            owner.DropDownItems.RemoveAt(sepAt + Index);

            // Was that the last..?
            if (mru.Files.Count == 0)
                {
                destination.Visible = false;            // Hide the separator
                // Removing the last file clears hasSome, so the next AddFile adds a new closing
                // separator, which now sits straight after this one.
                owner.DropDownItems.RemoveAt(sepAt);// Remove the join separator
                hasSome = false;
                }
            }

        public override void MoveToTop(int Index)
            {
            // Check for bad indexes
            if (Index < 0 || Index >= owner.DropDownItems.Count)
                return;

            // Remove the item
            int sepAt = owner.DropDownItems.IndexOf(destination) + 1; // location of separator
            // Index counts from the first file after the separator.
            ToolStripItem tssi = owner.DropDownItems[sepAt + Index];
            owner.DropDownItems.Remove(tssi);

            // move it
            owner.DropDownItems.Insert(sepAt, tssi);
            }

        public override void AddFile(string File)
            {
            int sepAt = owner.DropDownItems.IndexOf(destination) + 1; // location of separator

            // Each new file goes directly after the separator, which puts it at the top of the
            // list.
            addMenuItem(owner, new ToolStripMenuItem(File, null, RecentFile_Click), sepAt);
            if (!hasSome)
                {
                // If this is the first, show the sep and the hanger 
                hasSome = true;
                destination.Visible = true;
                // The closing separator is added only once, after the first file.
                addMenuItem(owner, new ToolStripSeparator(), sepAt + 1);
                }
            }

        public override string GetFilename(object Object)
            {
            if (!(Object is ToolStripMenuItem))
                return "";

            return ((ToolStripMenuItem)Object).Text;
            }

        public override void Hide()
            {
            destination.Visible = false;
            }

        private void addMenuItem(ToolStripMenuItem parent, ToolStripItem item, int offset)
            {
            // Inserting past the end appends instead; this happens when the separator is the last
            // item in the menu.
            if (offset >= parent.DropDownItems.Count)
                {
                // In this case, the separator the culprit
                parent.DropDownItems.Add(item);
                return;
                }

            // Normal path
            parent.DropDownItems.Insert(offset, item);
            }
        }

    /// <summary>
    /// Implements the MRU as sub-menu-items in a ToolStripMenu
    /// </summary>
    internal class MruToolStripMenuItem : MruHandler
        {
        private ToolStripMenuItem destination;
        private bool hasSome;
        public MruToolStripMenuItem(AppStoreMRU Mru, ToolStripMenuItem Destination, bool DesignMode)
            : base(Mru)
            {
            destination = Destination;
            // Hidden at run time until the first file arrives; left visible in the designer.
            if (!DesignMode)
                destination.Visible = false;
            }

        public override void Delete(int Index)
            {
            // Check for bad indexes
            if (Index < 0 || Index >= destination.DropDownItems.Count)
                return;

            destination.DropDownItems.RemoveAt(Index);
            }

        public override void AddFile(string File)
            {
            // Index 0 puts the newest file at the top.
            addMenuItem(destination, new ToolStripMenuItem(File, null, RecentFile_Click), 0);
            if (hasSome)
                return;

            hasSome = true;
            destination.Visible = true;
            }

        public override void MoveToTop(int Index)
            {
            // Check for bad indexes
            if (Index < 0 || Index >= destination.DropDownItems.Count)
                return;

            // Remove the item
            ToolStripItem tssi = destination.DropDownItems[Index];
            destination.DropDownItems.Remove(tssi);

            // Restore it
            destination.DropDownItems.Insert(0, tssi);
            }

        public override void Hide()
            {
            destination.Visible = false;
            }

        public override string GetFilename(object Object)
            {
            if (!(Object is ToolStripMenuItem))
                return "";

            return ((ToolStripMenuItem)Object).Text;
            }

        private void addMenuItem(ToolStripMenuItem parent, ToolStripItem item, int offset)
            {
            if (offset >= parent.DropDownItems.Count)
                {
                parent.DropDownItems.Add(item);
                return;
                }

            parent.DropDownItems.Insert(offset, item);
            }
        }

    /// <summary>
    /// Implements the MRU as sub-menu-items in a ToolStrip SplitButton
    /// </summary>
    internal class MruToolStripSplitButton : MruHandler
        {
        private ToolStripSplitButton destination;
        /// <summary>
        /// Delete and Hide do nothing for this type, so its drop-down keeps its entries.
        /// </summary>
        public MruToolStripSplitButton(AppStoreMRU Mru, ToolStripSplitButton Destination, bool DesignMode)
            : base(Mru)
            {
            destination = Destination;
            }

        public override void Delete(int Index)
            {
            }

        public override void MoveToTop(int Index)
            {
            // Check for bad indexes
            if (Index < 0 || Index >= destination.DropDownItems.Count)
                return;

            // Remove the item
            ToolStripItem tssi = destination.DropDownItems[Index];
            destination.DropDownItems.Remove(tssi);

            // See top of stack
            destination.DropDownItems.Insert(0, tssi);
            }

        public override void AddFile(string File)
            {
            var item = new ToolStripMenuItem(File, null, RecentFile_Click);
            destination.DropDownItems.Insert(0, item);
            }

        public override void Hide()
            {
            }

        public override string GetFilename(object Object)
            {
            // Accepts any drop-down item, a wider type than the other handlers check for.
            if (!(Object is ToolStripDropDownItem))
                return "";

            return ((ToolStripDropDownItem)Object).Text;
            }
        }
    #endregion
    }
