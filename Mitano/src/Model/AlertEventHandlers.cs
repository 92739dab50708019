/*
 * Handler delegates for sync and event alerts, taking a sender plus typed args.
 */
using Mitano.Common;

namespace Mitano.Model
{
	public delegate void SyncAlertEventHandler(object sender, SyncAlertEventArgs e);
	public delegate void EventAlertEventHandler(object sender, EventAlertEventArgs e);

}
