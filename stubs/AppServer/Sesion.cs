// Stand-in for the application server: the operations of one session (one connection), each
// computed from what it is sent and from the stand-in's database, where a provider is a table.
namespace AppServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using KBiHmodaBD.ServiceReference;
    using Microsoft.Data.Sqlite;

    internal class Sesion : IKBiHmodaWCF
    {
        private readonly ServidorAplicacion servidor;

        public Sesion(ServidorAplicacion servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// The user logged in on this session, null before ProgramLogin succeeds.
        /// </summary>
        public string Usuario { get; private set; }

        /// <summary>
        /// What the session took note of: the program that exited and the company.
        /// </summary>
        public string Nota { get; private set; }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var tabla = Tabla(ProviderName, out _);
            var errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    var valores = string.Join(", ", fila.Select((v, i) => "@p" + (i + 1)));
                    servidor.Sql("INSERT OR REPLACE INTO " + tabla + " VALUES (" + valores + ")", fila, -1, out _);
                }
                catch (SqliteException e)
                {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var tabla = Tabla(ProviderName, out _);
            var filas = servidor.Sql(CommandText == "" ? "SELECT * FROM " + tabla : CommandText, Params, Count, out _);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            var tabla = Tabla(ProviderName, out var clave);
            var valores = string.Join(", ", Data.Select((v, i) => "@p" + (i + 1)));
            return servidor.Sql("SELECT * FROM " + tabla + " WHERE " + clave + " IN (" + valores + ")", Data, -1, out _);
        }

        public object AS_GetProviderNames()
        {
            var tablas = servidor.Sql("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null, -1, out _);
            return string.Join(",", tablas.Select(f => ((object[])f)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            var tabla = Tabla(ProviderName, out var clave);
            return servidor.Sql("SELECT * FROM " + tabla + " WHERE " + clave + " = @p1", new[] { Row }, 1, out _).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Tabla(ProviderName, out _);
            servidor.Sql(CommandText, Params as object[] ?? new[] { Params }, -1, out var cambios);
            Params = cambios;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (!servidor.Login((string)pDataIN[0], (string)pDataIN[1]))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            Usuario = (string)pDataIN[0];
            pDataOUT = new object[] { Usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Nota = "salida " + pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(c => (object)(c + ".exe" + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams))).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Nota = "empresa " + pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = servidor.Sql((string)pDataIN[0], pDataIN.Skip(1).ToArray(), -1, out _);
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        /// <summary>
        /// The provider's column names, in order; an unknown provider is a fault.
        /// </summary>
        private object[] Columnas(string provider)
        {
            var columnas = servidor.Sql("SELECT name FROM pragma_table_info(@p1)", new object[] { provider }, -1, out _);
            if (columnas.Length == 0)
                throw new FaultException("Proveedor desconocido: " + provider);
            return columnas.Select(f => ((object[])f)[0]).ToArray();
        }

        /// <summary>
        /// The provider's table name quoted for SQL, and in clave its first column's.
        /// </summary>
        private string Tabla(string provider, out string clave)
        {
            clave = Citar((string)Columnas(provider)[0]);
            return Citar(provider);
        }

        private static string Citar(string nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }
    }
}
