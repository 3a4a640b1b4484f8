using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace IxneVia.BL.Communication
{
    /// <summary>
    /// Wraps a callback object so that each call on it is also sent, as a PipeMessageArgs, to
    /// every client of a pipe server; the wrapped object's own method runs as well.
    /// </summary>
    public static class InvokingProxy
    {
        public static T Wrap<T>(T i_Target, NamedPipeServer i_Server) where T : MarshalByRefObject
        {
            return (T)new Proxy(typeof(T), i_Target, i_Server).GetTransparentProxy();
        }

        private sealed class Proxy : RealProxy
        {
            private readonly MarshalByRefObject _target;
            private readonly NamedPipeServer _server;

            public Proxy(Type type, MarshalByRefObject target, NamedPipeServer server) : base(type)
            {
                _target = target;
                _server = server;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                try
                {
                    object result = call.MethodBase.Invoke(_target, call.Args);
                    _server.SendToAll(new PipeMessageArgs { MethodName = call.MethodName, Args = call.Args });
                    return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                }
                catch (Exception ex)
                {
                    return new ReturnMessage(ex.InnerException ?? ex, call);
                }
            }
        }
    }
}
