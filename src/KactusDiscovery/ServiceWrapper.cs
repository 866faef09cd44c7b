namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Opens a session channel of contract T to the application server at net.tcp://{host}:{port}/{T}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly T channel;

        /// <param name="host">The application server's host name.</param>
        /// <param name="port">The application server's port.</param>
        public ServiceWrapper(string host, string port)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
            this.channel = factory.CreateChannel();
        }

        public T Channel
        {
            get { return this.channel; }
        }
    }
}
