using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Contexts;


namespace Mitano.Common
{
	#region InterceptionProxy support

	/// <summary>
	/// Raised with the intercepted call message before the call proceeds.
	/// </summary>
	public delegate void CallMessageHandler(InterceptionProxy sender, IMethodCallMessage msg);
	public delegate void ReturnMessageHandler(InterceptionProxy sender, IMethodReturnMessage msg);

	#endregion

	#region AppBase

	/// <summary>
	/// A delegate that can be passed into the list constructor to create a object collection that 
	/// generates notifications when items have been added, changed or deleted.
	/// </summary>
	public delegate void AppBaseDelegate(object sender);

	#endregion

	#region AppStoreEvent

	/// <summary>
	/// Event signature carries only the arguments, with no sender.
	/// </summary>
	public delegate void AppStoreEvent(EventArgs e);

	#endregion

	#region RecentFile

	public delegate void RecentFileEventHandler(object sender, RecentFileEventArgs e);

	#endregion


}
