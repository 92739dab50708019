/*
 * Delegates for recent-file events, using the Common args, and for version checks.
 */
namespace Mitano.Controls
{
	public delegate void RecentFileEventHandler(object sender, Common.RecentFileEventArgs e);

	public delegate void VersionCheckerEvent(NewVersionEventArgs e);


}
