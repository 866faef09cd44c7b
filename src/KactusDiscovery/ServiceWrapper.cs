namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Opens a session channel of contract T to the application server at net.tcp://{valueA}:{valueB}/{T}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly T channel;

        /// <param name="valueA">The application server's host name.</param>
        /// <param name="valueB">The application server's port.</param>
        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name));
            this.channel = factory.CreateChannel();
        }

        public T Channel
        {
            get { return this.channel; }
        }
    }
}
