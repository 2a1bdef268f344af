// Stand-in for the application server behind IKBiHmodaWCF: it speaks net.tcp (NetTcpBinding,
// SecurityMode.None) over a TcpListener and keeps its data in an in-memory SQLite database.
namespace AppServer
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
    using KBiHmodaBD.ServiceReference;
    using Microsoft.Data.Sqlite;

    /// <summary>
    /// The application server: one session per connection, one database for all of them.
    /// </summary>
    public class ServidorAplicacion
    {
        private const string Ns = "http://kactus";
        private readonly HashSet<string> logins;
        private readonly HashSet<TcpClient> conexiones = new HashSet<TcpClient>();
        private readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
        private TcpListener listener;

        /// <summary>
        /// port 0 takes a free port at the first Start; each login is user:password.
        /// </summary>
        public ServidorAplicacion(int port, params string[] logins)
        {
            Port = port;
            this.logins = new HashSet<string>(logins);
            db.Open();
        }

        /// <summary>
        /// The port it listens on.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Listens on 127.0.0.1 and answers each connection on a thread of its own.
        /// </summary>
        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var escucha = listener;
            Iniciar(() =>
            {
                try
                {
                    while (true)
                    {
                        var cliente = escucha.AcceptTcpClient();
                        lock (conexiones)
                            conexiones.Add(cliente);
                        Iniciar(() => Atender(cliente));
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            });
        }

        /// <summary>
        /// Closes the listener and every open connection; the data stays.
        /// </summary>
        public void Stop()
        {
            listener.Stop();
            lock (conexiones)
            {
                foreach (var cliente in conexiones)
                    cliente.Close();
                conexiones.Clear();
            }
        }

        internal bool Login(string usuario, string clave)
        {
            return logins.Contains(usuario + ":" + clave);
        }

        /// <summary>
        /// Runs sql with valores as @p1, @p2...; returns at most max rows (max &lt; 0: all), each an
        /// object[] with null for SQL NULL, and in cambios the number of rows changed.
        /// </summary>
        internal object[] Sql(string sql, object[] valores, int max, out int cambios)
        {
            lock (db)
            {
                using (var comando = db.CreateCommand())
                {
                    comando.CommandText = sql;
                    for (int i = 0; valores != null && i < valores.Length; i++)
                        comando.Parameters.AddWithValue("@p" + (i + 1), valores[i] ?? DBNull.Value);
                    var filas = new List<object>();
                    using (var lector = comando.ExecuteReader())
                    {
                        while ((max < 0 || filas.Count < max) && lector.Read())
                        {
                            var fila = new object[lector.FieldCount];
                            lector.GetValues(fila);
                            filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                        }
                        cambios = lector.RecordsAffected;
                    }
                    return filas.ToArray();
                }
            }
        }

        private static void Iniciar(ThreadStart trabajo)
        {
            new Thread(trabajo) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Reads the framing records of one connection until it ends.
        /// </summary>
        private void Atender(TcpClient cliente)
        {
            var sesion = new Sesion(this);
            var encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            var buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            try
            {
                var red = cliente.GetStream();
                for (int registro; (registro = red.ReadByte()) >= 0;)
                {
                    switch (registro)
                    {
                        case 0x00: red.ReadExactly(new byte[2]); break;
                        case 0x01:
                        case 0x03: red.ReadExactly(new byte[1]); break;
                        case 0x02: red.ReadExactly(new byte[LeerTamano(red)]); break;
                        case 0x0C: red.WriteByte(0x0B); break;
                        case 0x06:
                            var tamano = LeerTamano(red);
                            var entrada = buffers.TakeBuffer(tamano);
                            red.ReadExactly(entrada, 0, tamano);
                            var pedido = encoder.ReadMessage(new ArraySegment<byte>(entrada, 0, tamano), buffers, "application/soap+msbinsession1");
                            var salida = encoder.WriteMessage(Responder(sesion, pedido, encoder.MessageVersion), int.MaxValue, buffers);
                            red.WriteByte(0x06);
                            for (uint n = (uint)salida.Count; ; n >>= 7)
                            {
                                red.WriteByte((byte)(n < 0x80 ? n : (n & 0x7F) | 0x80));
                                if (n < 0x80)
                                    break;
                            }
                            red.Write(salida.Array, salida.Offset, salida.Count);
                            buffers.ReturnBuffer(salida.Array);
                            break;
                        case 0x07: red.WriteByte(0x07); return;
                        default: return;
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                lock (conexiones)
                    conexiones.Remove(cliente);
                cliente.Close();
            }
        }

        private static int LeerTamano(Stream red)
        {
            int tamano = 0;
            for (int desplazamiento = 0; ; desplazamiento += 7)
            {
                int b = red.ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                tamano |= (b & 0x7F) << desplazamiento;
                if (b < 0x80)
                    return tamano;
            }
        }

        /// <summary>
        /// Calls the operation that the request's action names on the session and builds its reply,
        /// or a fault with the text of what the operation threw.
        /// </summary>
        private static Message Responder(Sesion sesion, Message pedido, MessageVersion version)
        {
            var accion = pedido.Headers.Action;
            var nombre = accion.Substring(accion.LastIndexOf('/') + 1);
            Message respuesta;
            try
            {
                var operacion = typeof(IKBiHmodaWCF).GetMethod(nombre);
                var parametros = operacion.GetParameters();
                var args = new object[parametros.Length];
                var cuerpo = pedido.GetReaderAtBodyContents();
                cuerpo.ReadStartElement(nombre, Ns);
                for (int i = 0; i < parametros.Length; i++)
                    if (!parametros[i].IsOut)
                        args[i] = Serializador(parametros[i].ParameterType, parametros[i].Name).ReadObject(cuerpo);
                if (nombre != "ProgramLogin" && sesion.Usuario == null)
                    throw new FaultException("Sesión no iniciada");
                var resultado = operacion.Invoke(sesion, BindingFlags.DoNotWrapExceptions, null, args, null);
                Console.WriteLine("{0} {1} {2}", sesion.Usuario ?? "-", nombre, sesion.Nota);
                respuesta = Message.CreateMessage(version, accion + "Response", new Cuerpo(escritor =>
                {
                    escritor.WriteStartElement(nombre + "Response", Ns);
                    if (operacion.ReturnType != typeof(void))
                        Serializador(operacion.ReturnType, nombre + "Result").WriteObject(escritor, resultado);
                    for (int i = 0; i < parametros.Length; i++)
                        if (parametros[i].ParameterType.IsByRef)
                            Serializador(parametros[i].ParameterType, parametros[i].Name).WriteObject(escritor, args[i]);
                    escritor.WriteEndElement();
                }));
            }
            catch (Exception e)
            {
                Console.WriteLine("{0} {1} falla: {2}", sesion.Usuario ?? "-", nombre, e.Message);
                respuesta = Message.CreateMessage(version, FaultCode.CreateSenderFaultCode(null), e.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns, new[] { typeof(object[]) });
        }

        /// <summary>
        /// A reply body that the given action writes.
        /// </summary>
        private class Cuerpo : BodyWriter
        {
            private readonly Action<XmlDictionaryWriter> escribir;

            public Cuerpo(Action<XmlDictionaryWriter> escribir) : base(true)
            {
                this.escribir = escribir;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escribir(escritor);
            }
        }
    }
}
