using System.ServiceModel;

namespace KactusDiscovery
{
    // Opens the WCF channel of contract T at the application server: net.tcp://host:port/T.
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string host, string port)
        {
            // This uses no transport security, so the server must also use SecurityMode.None. The
            // path is the contract's type name.
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress($"net.tcp://{host}:{port}/{typeof(T).Name}"));
            Channel = factory.CreateChannel();
        }
    }
}
