// Stand-in for the application server: starts it on the port given, with the logins given.
namespace AppServer
{
    using System;
    using System.Linq;
    using System.Threading;

    internal static class Program
    {
        /// <summary>
        /// Arguments: the port (0 takes a free one), then one user:password per login.
        /// </summary>
        private static void Main(string[] args)
        {
            var servidor = new ServidorAplicacion(int.Parse(args[0]), args.Skip(1).ToArray());
            servidor.Start();
            Console.WriteLine("Servidor de aplicaciones escuchando en 127.0.0.1:" + servidor.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
