namespace Example
{
    using System;
    using KBiHmodaBD;

    /// <summary>
    /// Plays the desktop client: creates KBiHmoda, connects, logs in and runs the SQL given.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Arguments: host, port, user, password, then any number of SQL statements.
        /// </summary>
        private static void Main(string[] args)
        {
            var bridge = new KBiHmoda();
            bridge.Set_Appserver(args[0], args[1]);
            int resultado = bridge.ProgramLogin(new object[] { args[2], args[3] }, out object datos, out string error);
            Console.WriteLine("ProgramLogin: {0} {1}", resultado, error);
            if (resultado == 0)
            {
                Console.WriteLine("BuscarFechaServidor: {0}", bridge.BuscarFechaServidor());
                for (int i = 4; i < args.Length; i++)
                {
                    resultado = bridge.EjecutarSQL(new object[] { args[i] }, out object filas, out error);
                    Console.WriteLine("EjecutarSQL: {0} {1}", resultado, error);
                    foreach (object[] fila in (object[])filas)
                        Console.WriteLine("  " + string.Join(" | ", fila));
                }
                Console.WriteLine("AS_GetProviderNames: {0}", bridge.AS_GetProviderNames());
            }
            bridge.Dispose();
        }
    }
}
