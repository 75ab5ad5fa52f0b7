// Stand-in for KactusDiscovery.ServiceWrapper<T> of the Kactus platform: opens a WCF channel of contract T
// to the service valueB of the application server at valueA (host:port), over net.tcp without security.
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + valueA + "/" + valueB);
            KnownTypesBehavior.Apply(factory.Endpoint);
            Channel = factory.CreateChannel();
        }

        public T Channel { get; }
    }
}
