using System;

namespace Mitano.Common {
	/// <summary>
	/// A StringValue Attribute
	/// </summary>
	public class StringValueAttribute : System.Attribute{

		#region Properties

		private string value;

		/// <summary>
		/// Holds the stringvalue for a value in an enum.
		/// </summary>
		public string Value{
			get { return this.value; }
		}

		#endregion
		
		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">Value</param>
		public StringValueAttribute (string Value) {
			// Stored as given, so a null argument makes Value return null.
			this.value = Value;
		}

		#endregion
	}
}
