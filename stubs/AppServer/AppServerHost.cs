// Stand-in for the remote application server, which can't be had here. It speaks .NET Message
// Framing over TCP, as NetTcpBinding(SecurityMode.None) does, on 127.0.0.1; each connection is one
// session served by its own ZalroRioService.
namespace RenleTec
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Threading;
    using System.Xml;
    using RenleTec.ServiceReference;

    /// <summary>
    /// Accepts loopback connections on a background thread and serves each on its own thread,
    /// passing framing records and binary-encoded envelopes. Each request is answered by invoking
    /// the IZalroRioWCF operation whose action matches, on that connection's ZalroRioService.
    /// </summary>
    public class AppServerHost
    {
        private const string Namespace = "http://kactus";
        private readonly TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        private AppServerHost(int port)
        {
            this.listener = new TcpListener(IPAddress.Loopback, port);
            this.listener.Start();
            new Thread(this.Accept) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)this.listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// dotnet run --project stubs/AppServer -- PORT: serves until stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            AppServerHost host = Start(int.Parse(args[0]));
            Console.WriteLine("Application server stand-in listening on 127.0.0.1:" + host.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on 127.0.0.1 at the port given (0 takes a free one).
        /// </summary>
        public static AppServerHost Start(int port)
        {
            return new AppServerHost(port);
        }

        /// <summary>
        /// Closes the listener and every open connection.
        /// </summary>
        public void Stop()
        {
            this.listener.Stop();
            lock (this.clients)
            {
                this.clients.ForEach(client => client.Close());
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = this.listener.AcceptTcpClient();
                    lock (this.clients)
                    {
                        this.clients.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
        }

        private static void Serve(TcpClient client)
        {
            var service = new ZalroRioService();
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    int record;
                    // Unlike a WCF net.tcp listener, this loop reads the version, mode, via and
                    // encoding records and skips their contents, accepting any values; WCF checks
                    // them and can answer a mismatch with a fault record.
                    while ((record = stream.ReadByte()) != 0x0C)
                    {
                        // Preamble: version (0x00) has two bytes, mode (0x01) and encoding (0x03) one, via (0x02) a sized string.
                        stream.ReadExactly(new byte[record == 0x00 ? 2 : record == 0x02 ? ReadSize(stream) : 1]);
                    }
                    stream.WriteByte(0x0B);
                    while ((record = stream.ReadByte()) == 0x06)
                    {
                        int size = ReadSize(stream);
                        byte[] buffer = buffers.TakeBuffer(size);
                        stream.ReadExactly(buffer, 0, size);
                        ArraySegment<byte> reply = encoder.WriteMessage(Dispatch(service, encoder.ReadMessage(new ArraySegment<byte>(buffer, 0, size), buffers)), int.MaxValue, buffers);
                        stream.WriteByte(0x06);
                        WriteSize(stream, reply.Count);
                        stream.Write(reply.Array, reply.Offset, reply.Count);
                        buffers.ReturnBuffer(reply.Array);
                    }
                    if (record == 0x07)
                    {
                        stream.WriteByte(0x07);
                    }
                }
            }
            catch (Exception exception) when (exception is IOException || exception is ObjectDisposedException)
            {
                // The connection was dropped by the client or by Stop.
            }
        }

        private static Message Dispatch(ZalroRioService service, Message request)
        {
            MethodInfo method = typeof(IZalroRioWCF).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == request.Headers.Action);
            ParameterInfo[] inputs = method.GetParameters().Where(p => !p.IsOut).ToArray();
            object[] args = new object[method.GetParameters().Length];
            XmlDictionaryReader body = request.GetReaderAtBodyContents();
            body.ReadStartElement(method.Name, Namespace);
            foreach (ParameterInfo parameter in inputs)
            {
                args[parameter.Position] = Serializer(parameter.ParameterType, parameter.Name).ReadObject(body);
            }
            Console.WriteLine(method.Name + "(" + string.Join(", ", inputs.Select(p => Format(args[p.Position]))) + ")");
            Message reply;
            try
            {
                object result = method.Invoke(service, args);
                reply = Message.CreateMessage(request.Version, method.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new ResponseBody(method, result, args));
            }
            catch (TargetInvocationException exception)
            {
                // Any exception thrown by the operation goes back as a fault with its own message.
                // A WCF service host by default hides the message of any exception other than a
                // FaultException behind a generic fault text.
                FaultException fault = exception.InnerException as FaultException ?? new FaultException(exception.InnerException.Message);
                reply = Message.CreateMessage(request.Version, fault.Code, fault.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        private static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Namespace, new[] { typeof(object[]) });
        }

        private static string Format(object value)
        {
            object[] array = value as object[];
            return array != null ? "{ " + string.Join(", ", array.Select(Format)) + " }" : value == null ? "null" : value.ToString();
        }

        private static int ReadSize(Stream stream)
        {
            // Seven bits a byte, low bits first; the high bit says another byte follows.
            int size = 0;
            for (int shift = 0, next = 0x80; (next & 0x80) != 0; shift += 7)
            {
                next = stream.ReadByte();
                if (next < 0)
                {
                    throw new EndOfStreamException();
                }
                size |= (next & 0x7F) << shift;
            }
            return size;
        }

        private static void WriteSize(Stream stream, int size)
        {
            for (; size >= 0x80; size >>= 7)
            {
                stream.WriteByte((byte)(size | 0x80));
            }
            stream.WriteByte((byte)size);
        }

        /// <summary>
        /// {Method}Response in http://kactus: {Method}Result when not void, then each ref and out parameter in order.
        /// </summary>
        private sealed class ResponseBody : BodyWriter
        {
            private readonly MethodInfo method;
            private readonly object result;
            private readonly object[] args;

            public ResponseBody(MethodInfo method, object result, object[] args)
                : base(true)
            {
                this.method = method;
                this.result = result;
                this.args = args;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(this.method.Name + "Response", Namespace);
                if (this.method.ReturnType != typeof(void))
                {
                    Serializer(this.method.ReturnType, this.method.Name + "Result").WriteObject(writer, this.result);
                }
                foreach (ParameterInfo parameter in this.method.GetParameters().Where(p => p.ParameterType.IsByRef))
                {
                    Serializer(parameter.ParameterType, parameter.Name).WriteObject(writer, this.args[parameter.Position]);
                }
                writer.WriteEndElement();
            }
        }
    }
}
