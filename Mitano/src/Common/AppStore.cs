using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.ComponentModel;

using Microsoft.Win32;

using Mitano.Common;
using Mitano.Model;

namespace Mitano.Common
{
	public static class AppStore
	{
		private static Loggers log = LogManager.GetLoggers();
		private static object lockObject = new object();

		/// <summary>
		/// The default constructor will initialise the type.
		/// </summary>
		public static void Initialise()
		{
			// Initialisation runs once under the lock; repeated calls return at once, so the
			// defaults below are applied only on the first call and later changes to the
			// properties survive.
			lock (lockObject)
			{
				if (isInitialised)
				{
					return;
				}

				// The flag is set before the rest of the work, so a second call while this one
				// fails part way still returns without retrying.
				isInitialised = true;
				StoreLocation = StoreLocations.MyDocuments;
				StoreLocationRemovable = StoreLocationsRemovable.Same;
				StoreName = Assembly.GetExecutingAssembly().GetName().Name;

				built = new AppStorePersist();

				// Determine if the application is running of removable media
				var drive = new System.IO.DriveInfo(Directory.GetDirectoryRoot(Application.ExecutablePath).Substring(0,1));
				isRemovable = (drive.DriveType == DriveType.Removable);

				// Store the configuration automatically when the application terminates
				Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
			}
		}

		/// <summary>
		/// When true, this represents a fatal configuration error and the application should terminate
		/// immediately.
		/// </summary>
		public static bool BuildError
		{
			get { return buildEx != null; }
		}
		private static Exception buildEx;

		/// <summary>
		/// The failure that set BuildError, for the report.
		/// </summary>
		public static Exception BuildException
		{
			get { return buildEx; }
		}

		/// <summary>
		/// The StoreLocation is set to MyDocuments by default.
		/// </summary>
		[DefaultValue(StoreLocations.MyDocuments)]
		public static StoreLocations StoreLocation { get; set; }

		/// <summary>
		/// The StoreLocationRemovable is set to Same by default.
		/// </summary>
		[DefaultValue(StoreLocationsRemovable.Same)]
		public static StoreLocationsRemovable StoreLocationRemovable { get; set; }

		/// <summary>
		/// The StoreName is set to the AssemblyName by default.
		/// </summary>
		public static string StoreName { get; set; }

		private static AppStoreEvent appStoreEndBuild;
		[DefaultValue((string)null)]
		public static event AppStoreEvent AppStoreEndBuild
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { appStoreEndBuild += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { appStoreEndBuild -= value; }
		}

		private static bool isRemovable;
		private static bool isInitialised;

		private static AppStorePersist built;

		/// <summary>
		/// Build the AppStore type given the supplied inherited type with the XmlSerializer attribute.
		/// This function should only be called if the program inherits the AppStoreInherited type. This
		/// will create the parent store of everything stored in this object at the same time.
		/// </summary>
		public static object Build()
		{
			// The store location and name must be settled before this call, because the file name
			// is worked out here and the folder is created for it.
			Initialise();

			// Set the configuration file
			string filename = getFilename();
			CreateFolder(Path.GetDirectoryName(filename));

			// Build the AppStore with the correct data structure; a first start has no file yet,
			// and a file that fails to load is reported through BuildError.
			bool isNew = !File.Exists(filename);
			buildEx = null;
			try
			{
				built = isNew ? new AppStorePersist() : (AppStorePersist)AppStore.Build(filename, typeof(AppStorePersist));
			}
			catch (Exception ex)
			{
				log.Write(LogLevel.Severe, filename, ex);
				buildEx = ex;
				built = new AppStorePersist();
			}

			// Create default objects and inform higher level layers of the loaded classes.
			if (built.App == null) { built.App = new App(); }

			// Loaded is only reached with a non-null App, since one is created just above when the
			// file had none.
			if (built.App != null) { built.App.Loaded(); }

			built.App.BuildCompleted(isNew);
			if (appStoreEndBuild != null) { appStoreEndBuild(new BuildEventArgs(built)); }

			return built;
		}

		/// <summary>
		/// Build the XMLDocument from the Filename using the supplied type andthen map it have it
		/// mapped into a data type that uses the XmlSerializer attribute.
		/// </summary>
		public static object Build(string Filename, Type Type)
		{
			object result;

			XmlSerializer serializer = new XmlSerializer(Type);
			XmlTextReader reader = new XmlTextReader(Filename);
			// With no resolver, external entities and DTDs named in the file are not fetched while
			// reading.
			reader.XmlResolver = null;
			using (reader)
			{
				result = serializer.Deserialize(reader);
				reader.Close();
			}

			// Loaded is raised for any AppBase result, so the nested App is notified both here and
			// again by the caller.
			if (result is AppBase)
			{
				(result as AppBase).Loaded();
			}

			return result;
		}

		public static App App
		{
			get
			{
				// The first read triggers a full Build, which reads the settings file from disk;
				// Initialise alone leaves a store with no App.
				if (built == null || built.App == null) { AppStore.Build(); }
				return built.App;
			}
		}

		/// <summary>
		/// Load a forms position and size from the user settings.
		/// </summary>
		/// <example>
		/// private void Form1_Load(object sender, System.EventArgs e)
		/// {
		///		Mitano.Common.AppStore.FormStateLoad(this);
		/// }
		/// </example>
		public static FormState FormStateLoad(Form Form)
		{
			if (built == null || built.App == null)
			{
				Build();
			}

			string name = Form.Name;
			// Forms without a Name fall back to their type name, so two unnamed forms of the same
			// type share one entry.
			if (string.IsNullOrEmpty(name)) { name = Form.GetType().ToString(); }

			foreach (FormState state in built.Forms)
			{
				if (state.Name == name)
				{
					// A matching entry is applied to the form at once; a new entry is only
					// recorded and leaves the form where it is.
					state.RestoreWindowState(Form);
					return state;
				}
			}

			FormState newState = new FormState(Form);
			built.Forms.Add(newState);
			return newState;
		}

		public static FormState GetFormState(Form Form, bool CreateIfNew)
		{
			if (built == null || built.App == null)
			{
				Build();
			}

			string name = Form.Name;
			if (string.IsNullOrEmpty(name)) { name = Form.GetType().ToString(); }

			foreach (FormState state in built.Forms)
			{
				if (state.Name == name)
				{
					return state;
				}
			}

			// With CreateIfNew false nothing is added, so looking up a form has no side effect on
			// the saved list.
			if (!CreateIfNew) { return null; }

			FormState newState = new FormState(Form);
			built.Forms.Add(newState);
			return newState;
		}

		public static void FormStateLoad(Form Form, FormState State)
		{
		}

		/// <summary>
		/// Save everything in the configuration tree back into the XML database.
		/// </summary>
		public static void SaveAll()
		{
			// Produce the filename to use as the settings store
			Save(built, new System.Xml.XmlTextWriter(getFilename(), System.Text.Encoding.ASCII));
		}

		public static void Save(object Object, string Filename)
		{
			// A null object writes nothing, so the file is not opened.
			if (Object == null) { return; }
			Save(Object, new System.Xml.XmlTextWriter(Filename, System.Text.Encoding.ASCII));
		}

		public static void Save(object Object, AppStoreWriter Writer, XmlElement Parent)
		{
			Save(Object, Writer.GetXmlWriter(Parent));
		}

		public static void Save(object Object, XmlWriter Writer)
		{
			// A null object writes nothing, but the writer passed in is then never disposed.
			if (Object == null) { return; }

			// The writer is always disposed here, so callers must not reuse it after this call.
			using (Writer)
			{
				XmlSerializer serializer = new XmlSerializer(Object.GetType());
				serializer.Serialize(Writer, Object);
				Writer.Close();
			}
		}

		/// <summary>
		/// Event-handler to close the database when the application closes down.
		/// </summary>
		static void Application_ApplicationExit(object sender, EventArgs e)
		{
			SaveAll();
		}

		#region Register Extension
		/// <summary>
		/// Associate an extension with the application.
		/// </summary>
		/// <param name="Extension">Extension to associate with the application</param>
		/// <param name="Reference">Name of the reference for the extension</param>
		/// <param name="Name">Name of the program to be launched</param>
		public static void Associate(string Extension, string Reference, string Name)
		{
			// An empty extension does nothing; a null one throws.
			if (Extension.Length == 0)
			{
				return;
			}

			if (Extension[0] != '.')
				Extension = '.' + Extension;

			RegistryKey extensionKey = Registry.ClassesRoot.CreateSubKey(Extension);
			RegistryKey referenceKey = Registry.ClassesRoot.CreateSubKey(Reference);

			using (extensionKey)
			{
				using (referenceKey)
				{
					extensionKey.SetValue("", Reference);
					referenceKey.SetValue("", Name);

					using (RegistryKey command = createSubKeys(referenceKey, @"shell/open/command"))
					{
						// The command reads "path" "%1" with both parts quoted, so paths with
						// spaces survive, e.g. "C:\My App\a.exe" "%1".
						command.SetValue("", string.Format(@"{0}{1}{0} {0}%1{0}", "\"", Assembly.GetExecutingAssembly().Location));
                    }
				}
			}
		}

		/// <summary>
		/// Construct a sequence of sub keys within a given key. This allows us to create complex key structures like 
		/// "Shell/Open/Command" on demand as required.
		/// </summary>
		/// <param name="key">Registry Key</param>
		/// <param name="subKeys">The subKeys to create</param>
		static RegistryKey createSubKeys(RegistryKey key, string subKeys)
		{
			// Each level is created if absent and opened if present; separators may be either
			// slash, and empty parts from doubled separators are skipped.
			RegistryKey result = key;
			string[] subs = subKeys.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string sub in subs)
			{
				RegistryKey next = result.CreateSubKey(sub);
				// Each intermediate key is closed once the next level is open; the caller's key
				// and the last one stay open.
				if (result != key) { result.Close(); }
				result = next;
			}

			return result;
		}


		#endregion

		#region Support Methods

		/// <summary>
		/// Create a folder relative to the current directory. Folders that start with file: are stripped off the
		/// path before creation.
		/// </summary>
		/// <param name="Name">Folder to create</param>
		/// <returns>Returns the folder name</returns>
		public static string CreateFolder(string Name)
		{
			if (Name.StartsWith("file:", StringComparison.InvariantCultureIgnoreCase))
			{
				// Six characters are removed, which takes off "file:" and one following character,
				// e.g. "file:/C:/x" becomes "C:/x".
				Name = Name.Substring(6);
			}

			if (Directory.Exists(Name))
			{
				return Name;
			}

			// Parents are created first by recursion; the recursion stops once an existing folder,
			// usually the drive root, is reached.
			CreateFolder(Path.GetDirectoryName(Name));
			Directory.CreateDirectory(Name);
			return Name;
		}

		#endregion

		/// <summary>
		/// Returns the resource string given the name, the executable assembly and the
		/// resources name spaced. The resources namespace is done by prepending Properties.Resources
		/// to the classname. Returns null if not found
		/// </summary>
		/// <param name="Name">The name of the resource to retrieve
		static public string GetResourceString(string Name)
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			// Only the text before the first dot of the full type name is kept, e.g.
			// "Mitano.Common.AppStore" gives "Mitano".
			string className = AppStore.SubstringBefore('.', typeof(AppStore).ToString());
			return AppStore.GetResourceString(assembly, className + ".Properties.Resources", Name, "");
		}

		/// <summary>
		/// Returns the resource string given the application assembly and the resources name spaces
		/// </summary>
		/// <param name="Assembly">The application or dll assembly containing the resources
		/// <param name="BaseName">The base name space for the resource.
		/// <param name="Name">The name of the resource to retrieve
		/// <param name="Default">The string to return if the string cannot be found</param>
		static public string GetResourceString(Assembly Assembly, string BaseName, string Name, string Default)
		{
			try
			{
				// Any failure, including a missing resource set, returns Default; a missing single
				// name returns null from GetString instead.
				var src = new System.Resources.ResourceManager(BaseName, Assembly);
				return src.GetString(Name);
			}
			catch
			{
				return Default;
			}
		}

		/// <summary>
		/// Returns the string preceeding the character c. If the character is not found, the original string
		/// is returned.
		/// </summary>
		/// <param name="c">Character to split before</param>
		/// <param name="src">Original String</param>
		/// <returns>String prefix</returns>
		public static string SubstringBefore(char c, string src)
		{
			int spos = src.IndexOf(c);
			if (spos >= 0)
			{
				return src.Substring(0, spos);
			}

			return src;
		}

		private static string getFilename()
		{
			// ".xml" is added only when StoreName has no dot, e.g. "Mitano" becomes "Mitano.xml"
			// but "my.cfg" is kept as is.
			return string.Format("{0}\\{1}{2}", getStore(), StoreName, (StoreName.IndexOf('.') < 0 ? ".xml" : ""));
		}

		private static string getStore()
		{
			// Handle removable media
			if (isRemovable)
			{
				// On removable drives this choice takes precedence; an unmatched value falls
				// through to the normal location below.
				switch (StoreLocationRemovable)
				{
					case StoreLocationsRemovable.ApplicationFolder:
						return Path.GetDirectoryName(Application.ExecutablePath);

					case StoreLocationsRemovable.ApplicationRoot:
						// The first two characters of the root are the drive, e.g. "E:".
						return Directory.GetDirectoryRoot(Application.ExecutablePath).Substring(0,2);

					case StoreLocationsRemovable.Same:
						return Directory.GetDirectoryRoot(Application.ExecutablePath).Substring(0, 2) + "\\My Documents";
				}
			}

			switch (StoreLocation)
			{
				case StoreLocations.ApplicationFolder:
					return Path.GetDirectoryName(Application.ExecutablePath);

				case StoreLocations.ApplicationRoot:
					return Directory.GetDirectoryRoot(Application.ExecutablePath).Substring(0, 2);

				case StoreLocations.MyDocuments:
				case StoreLocations.ApplicationData:
					// These enum values equal Environment.SpecialFolder values (5 and 26), so the
					// cast maps them directly.
					return Environment.GetFolderPath((Environment.SpecialFolder)StoreLocation);
			}

			// Any other value falls back to the user's documents folder.
			return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		}
	}



	#region Persist classes

	[XmlRoot("AppStore")]
	public class AppStorePersist
	{
		public App App { get; set; }
		/// <summary>
		/// The list is created in the constructor so a file with no Forms element still yields an
		/// empty list, not null.
		/// </summary>
		public List<FormState> Forms { get; set; }

		public AppStorePersist()
		{
			Forms = new List<FormState>();
		}
	}
	#endregion

	#region AppStoreWriters

	public abstract class AppStoreWriter
	{
		public abstract XmlWriter GetXmlWriter(XmlElement Element);
	}

	public class AppStoreTextWriter : AppStoreWriter
	{
		private string tag;

		public AppStoreTextWriter(string Tag)
		{
			tag = Tag;
		}

		public override XmlWriter GetXmlWriter(XmlElement Element)
		{
			XmlElement pd = Element.OwnerDocument.CreateElement(tag);
			Element.AppendChild(pd);
			// The returned writer adds XML beneath a new child element named by the tag, inside
			// the parent's document.
			return pd.CreateNavigator().AppendChild();
		}
	}

	#endregion

	#region Support Classes for the IAppPersist interface

	#region FormState

	public class ControlState
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string Value { get; set; }

		public ControlState() { }
		public ControlState(string Name) : this()
		{
			this.Name = Name;
		}
	}

	public class FormState
	{
		private bool isNew;

		[XmlAttribute]
		public string Name { get; set; }
		[XmlAttribute]
		public FormWindowState WindowState { get; set; }
		[XmlAttribute]
		public int Top { get; set; }
		[XmlAttribute]
		public int Left { get; set; }
		[XmlAttribute]
		public int Width { get; set; }
		[XmlAttribute]
		public int Height { get; set; }

		public List<ControlState> Controls { get; set; }

		public FormState() 
		{
			Controls = new List<ControlState>();
		}

		public FormState(Form Form) : this()
		{
			// An unnamed form is keyed by its type name, as FormStateLoad looks it up.
			Name = string.IsNullOrEmpty(Form.Name) ? Form.GetType().ToString() : Form.Name;
			WindowState = Form.WindowState;
			Top = Form.Top;
			Left = Form.Left;
			Width = Form.Width;
			Height = Form.Height;
			isNew = true;
		}

		public FormState(string Name, FormWindowState WindowState, int Top, int Left, int Width, int Height) : this()
		{
			this.Name = Name;
			this.WindowState = WindowState;
			this.Top = Top;
			this.Left = Left;
			this.Width = Width;
			this.Height = Height;
			isNew = true;
		}

		public void SaveWindowState(Form Form)
		{
			WindowState = Form.WindowState;
			// Position and size are only taken in the Normal state, so the restored bounds are
			// those before minimising or maximising.
			if (Form.WindowState == FormWindowState.Normal)
			{
				Top = Form.Top;
				Left = Form.Left;
				Width = Form.Width;
				Height = Form.Height;
				isNew = false;
			}
		}

		public void RestoreWindowState(Form Form)
		{
			// A new entry, minimised-off-screen coordinates below -30000, or a zero size means
			// there is nothing worth restoring, so the form keeps its default placement.
			if (isNew || Top < -30000 || Left < -30000 || Width == 0 || Height == 0)
			{
				return;
			}

			Form.StartPosition = FormStartPosition.Manual;
			Form.WindowState = WindowState;
			Form.Top = Top;
			Form.Left = Left;
			// Width and height are held to at least 50 pixels so a restored window is never too
			// small to grab.
			Form.Width = Math.Max(50, Width);
			Form.Height = Math.Max(50, Height);
		}

		/// <summary>
		/// Get teh control information for the supplied control
		/// </summary>
		/// <param name="Control">Control to return</param>
		/// <param name="CreateIfNew">If true, when no configuration data is available, a configuration
		/// entry will be created.</param>
		/// <returns>Returns the ControlState entry</returns>
		public ControlState GetControlState(Component Control, bool CreateIfNew)
		{
			if (Control == null)
			{
				return null;
			}

			string name = "";

			if (Control is Control) { name = ((Control)Control).Name; }
			// Components that are not controls, or controls with no name, are keyed by type name
			// and so share one entry per type.
			if (string.IsNullOrEmpty(name)) { name = Control.GetType().ToString(); }

			foreach (ControlState state in this.Controls)
			{
				if (state.Name == name)
				{
					return state;
				}
			}

			if (!CreateIfNew) { return null; }

			ControlState newState = new ControlState(name);
			this.Controls.Add(newState);
			return newState;
		}

	}
	#endregion
	#endregion

	#region Support Classes

	/// <summary>
	/// Sequential Unicode layout with fixed 32-character names matches the native time zone
	/// structure this is marshalled to.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
		CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
	public struct TimeZoneInfo
	{
		[MarshalAs(UnmanagedType.I4)]
		public int Bias;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string StandardName;
		public SYSTEMTIME StandardDate;
		[MarshalAs(UnmanagedType.I4)]
		public int StandardBias;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string DaylightName;
		public SYSTEMTIME DaylightDate;
		[MarshalAs(UnmanagedType.I4)]
		public int DaylightBias;
	}

	#endregion



}
