/*
 * Wraps a MarshalByRefObject in a remoting transparent proxy so that each call made through it
 * reaches Invoke, which passes the call message to the pre handler, runs the call on the real
 * instance, then passes the return message to the post handler. Intercept is the only way to build
 * one, since the constructor is private. IRemotingTypeInfo lets the proxy answer type checks from
 * the wrapped instance rather than from the declared type alone.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting;

namespace Mitano.Common {

    /// <summary>
    /// Intercepts Pre and/or Post executed methods
    /// </summary>
    public class InterceptionProxy : RealProxy, IRemotingTypeInfo {
        public MarshalByRefObject instance;
        private CallMessageHandler pre;
        private ReturnMessageHandler post;
        
        /// <summary>
        /// Return a transparent proxy for an object
        /// </summary>
        public static MarshalByRefObject Intercept(MarshalByRefObject Target, CallMessageHandler Pre, ReturnMessageHandler Post) {
            if (Target == null) {
                throw new ArgumentNullException("target");
            }
            // With no handlers there is nothing to intercept, so the target itself is returned and
            // no proxy is built.
            if (Pre == null && Post == null) {
                return Target;
            }
            InterceptionProxy proxy;
            MarshalByRefObject transparentProxy;
            
            // Get Instanz from InterceptorProxy
            proxy = new InterceptionProxy(Target, Pre, Post);
            transparentProxy = (MarshalByRefObject)proxy.GetTransparentProxy();
            if (transparentProxy == null) {
                throw new InvalidOperationException(string.Format("Unable to create a proxy for '{0}'", Target.GetType()));
            }
            return transparentProxy;
        }

        /// <summary>
        /// Constructor (is private)
        /// </summary>
        private InterceptionProxy(MarshalByRefObject Target, CallMessageHandler Pre, ReturnMessageHandler Post) : base(Target.GetType()) {
            instance = Target;
            pre = Pre;
            post = Post;
        }
        /// <summary>
        /// The proxy casts as its instance does (Mono asks this for 'as' and 'is').
        /// </summary>
        public bool CanCastTo(Type fromType, object o) {
            return fromType.IsInstanceOfType(instance);
        }

        /// <summary>
        /// Reports the wrapped instance's type, and ignores any value assigned.
        /// </summary>
        public string TypeName {
            get { return instance.GetType().AssemblyQualifiedName; }
            set { }
        }

        public override IMessage Invoke(IMessage msg) {
            IMethodCallMessage call;
            IMethodReturnMessage ret;

            call = (IMethodCallMessage)msg;
            // Handlers get the proxy as sender, so they can reach the target through the public
            // instance field.
            if (pre != null) {
                pre(this, call);
            }
            // The result message carries the return value, out arguments or exception, and that is
            // what the post handler sees.
            ret = RemotingServices.ExecuteMessage(instance, call);
            if (post != null) {
                post(this, ret);
            }
            return ret;
        }
    }
}
