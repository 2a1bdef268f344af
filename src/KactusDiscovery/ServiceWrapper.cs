namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Builds the WCF channel of contract T to the application server over net.tcp.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// valueA is the application server's host name and valueB its TCP port; the service is
        /// reached at net.tcp://valueA:valueB/ followed by the contract's name.
        /// </summary>
        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", valueA, valueB, typeof(T).Name)));
            Channel = factory.CreateChannel();
        }

        /// <summary>
        /// The channel to the service.
        /// </summary>
        public T Channel { get; private set; }
    }
}
