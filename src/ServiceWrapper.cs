using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Creates the session channel for contract T to the application server at
    /// net.tcp://{servidor}:{puerto}/{contract name}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
