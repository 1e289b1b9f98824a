using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Creates the session channel for contract T to the application server at
    /// net.tcp://{valueA}:{valueB}/{contract name}, where valueA is the host and valueB the port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
