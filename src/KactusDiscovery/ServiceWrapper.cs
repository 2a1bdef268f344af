namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Builds the WCF channel of contract T to the application server over net.tcp.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// The service is reached at net.tcp://host:port/ followed by the contract's name.
        /// </summary>
        public ServiceWrapper(string host, string port)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", host, port, typeof(T).Name)));
            Channel = factory.CreateChannel();
        }

        /// <summary>
        /// The channel to the service.
        /// </summary>
        public T Channel { get; private set; }
    }
}
