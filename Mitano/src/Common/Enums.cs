/*
 * Shared enums for date display, logging level and rollover, storage locations and list change
 * kinds.
 */
namespace Mitano.Common
{
	public enum ShortDateFormat
	{
		Absolute,
		Relative
	}

	public enum LogLevel
	{
		Off = 0,
		Severe,
		Error,
		Warning,
		Notice,
		Information,
		Trace
	}

	public enum FileLoggerRollover
	{
		None,
		Date,
		Execution
	}

	public enum StoreLocations
	{
		ApplicationData = 26,
		ApplicationFolder = 1000,
		MyDocuments = 5,
		ApplicationRoot = 1002
	}

	public enum StoreLocationsRemovable
	{
		/// <summary>
		/// Equals Same, so both are 2002; the two members below reuse the StoreLocations values, so
		/// casts between the enums keep them.
		/// </summary>
		RemovableMyDocuments = Same,
		ApplicationFolder = (int)StoreLocations.ApplicationFolder,
		ApplicationRoot = (int)StoreLocations.ApplicationRoot,
		Same = 2002
	}

	public enum ListModification
	{
		Cleared,
		ItemAdded,
		ItemModified,
		ItemChanged,
		ItemRemoving,
		ItemRemoved,
		RangeAdded,
		RangeRemoved
	}
}
