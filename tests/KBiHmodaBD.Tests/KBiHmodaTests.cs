namespace KBiHmodaBD.Tests
{
    using System;
    using System.Runtime.InteropServices;
    using AppServer;
    using Xunit;

    /// <summary>
    /// Drives KBiHmoda the way the desktop client does, against the application server stand-in.
    /// </summary>
    public class KBiHmodaTests : IDisposable
    {
        private readonly ServidorAplicacion servidor = new ServidorAplicacion(0, "ana:clave");
        private readonly KBiHmoda bridge = new KBiHmoda();
        private object owner;

        public KBiHmodaTests()
        {
            servidor.Start();
            // Port is only known once Start has bound a free port, so the bridge is pointed at it
            // after Start.
            bridge.Set_Appserver("localhost", servidor.Port.ToString());
        }

        public void Dispose()
        {
            // xUnit builds a new instance for each test, so every test gets its own server and its
            // own in-memory database.
            servidor.Stop();
        }

        private int Login(string clave, out object datos, out string error)
        {
            return bridge.ProgramLogin(new object[] { "ana", clave }, out datos, out error);
        }

        /// <summary>
        /// Logs in and makes the table clientes (id, nombre) with the rows 1 Ana and 2 Luis.
        /// </summary>
        private void Clientes()
        {
            Assert.Equal(0, Login("clave", out _, out _));
            Sql("CREATE TABLE clientes (id INTEGER PRIMARY KEY, nombre TEXT NOT NULL)");
            // Ids are long because SQLite gives INTEGER back as Int64; the asserts compare with 1L
            // and 2L, since a boxed int would not equal them.
            Sql("INSERT INTO clientes VALUES (@p1, @p2), (@p3, @p4)", 1L, "Ana", 2L, "Luis");
        }

        private object[] Sql(string sql, params object[] valores)
        {
            var datos = new object[valores.Length + 1];
            // The first item is the statement and the rest become @p1, @p2 and so on.
            datos[0] = sql;
            valores.CopyTo(datos, 1);
            Assert.Equal(0, bridge.EjecutarSQL(datos, out object filas, out string error));
            Assert.Equal("", error);
            return (object[])filas;
        }

        [Fact]
        public void ProgramLogin_AcceptsGoodPair_RefusesBadPair_ReportsNoServer()
        {
            Assert.Equal(0, Login("clave", out object datos, out string error));
            Assert.Equal(new object[] { "ana" }, datos);
            Assert.Equal(1, Login("otra", out _, out error));
            Assert.Equal("Usuario o clave no válidos", error);

            // With no server listening, the failure shows in the error text while the return code
            // stays 0.
            servidor.Stop();
            var sinServidor = new KBiHmoda();
            sinServidor.Set_Appserver("localhost", servidor.Port.ToString());
            Assert.Equal(0, sinServidor.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void EjecutarSQL_ReadsBackWhatItWrote_AndReportsBadSql()
        {
            Clientes();
            Assert.Equal(new object[] { new object[] { 2L, "Luis" } }, Sql("SELECT * FROM clientes WHERE id = @p1", 2L));

            // Bad SQL gives 1, no rows and SQLite's own message.
            Assert.Equal(1, bridge.EjecutarSQL(new object[] { "SELEC 1" }, out object filas, out string error));
            Assert.Empty((object[])filas);
            Assert.Contains("syntax error", error);

            // The reply is too large for the client, so the call fails after the insert ran: it is
            // reported and not run again.
            Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "INSERT INTO clientes (nombre) VALUES (printf('%.70000c', 'x')) RETURNING nombre" }, out _, out _));
            // Three rows are the two from Clientes plus the one insert above; a resent insert
            // would make four.
            Assert.Equal(3, Sql("SELECT id FROM clientes").Length);
        }

        [Fact]
        public void ProviderNamesAndParams()
        {
            Clientes();
            Sql("CREATE TABLE ciudades (codigo TEXT)");
            // Names come sorted and joined by commas with no spaces.
            Assert.Equal("ciudades,clientes", bridge.AS_GetProviderNames());
            Assert.Equal(new object[] { "id", "nombre" }, bridge.AS_GetParams("clientes", ref owner));
        }

        [Fact]
        public void AS_GetRecords_ReadsAllOrCount_WrapsSingleParam_ResetsParams()
        {
            Clientes();
            // DBNull params and a null CommandText read the whole table, and Params comes back as
            // an empty string.
            object parametros = DBNull.Value;
            var filas = (object[])bridge.AS_GetRecords("clientes", -1, out int leidas, 0, null, ref parametros, ref owner);
            Assert.Equal(2, leidas);
            Assert.Equal(new object[] { 1L, "Ana" }, filas[0]);
            Assert.Equal("", parametros);

            bridge.AS_GetRecords("clientes", 1, out leidas, 0, "", ref parametros, ref owner);
            Assert.Equal(1, leidas);

            // A single value that is not an array still binds as @p1.
            parametros = 2L;
            filas = (object[])bridge.AS_GetRecords("clientes", -1, out leidas, 0, "SELECT nombre FROM clientes WHERE id = @p1", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { "Luis" } }, filas);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_ApplyUpdates_ReturnsDBNullWhenAllApply_CountsFailedRows()
        {
            Clientes();
            object delta = new object[] { new object[] { 2L, "Luisa" }, new object[] { 3L, "Eva" } };
            // Row 2 is replaced and row 3 added, so the count is 3 and no error list is returned.
            Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("clientes", delta, -1, out int errores, ref owner));
            Assert.Equal(0, errores);
            Assert.Equal(3, Sql("SELECT * FROM clientes").Length);

            // The null name breaks NOT NULL and is counted, while row 5 is still written.
            delta = new object[] { new object[] { 4L, null }, new object[] { 5L, "Raul" } };
            var mensajes = (object[])bridge.AS_ApplyUpdates("clientes", delta, -1, out errores, ref owner);
            Assert.Equal(1, errores);
            Assert.Contains("NOT NULL", (string)mensajes[0]);

            // OwnerData comes back too large for the client after the delta was applied: the delta
            // is not sent again.
            object grande = new string('x', 70000);
            // A null id makes SQLite pick the next id, 6, so exactly one row above 5 shows the
            // delta ran once.
            delta = new object[] { new object[] { null, "Ana" } };
            Assert.Throws<COMException>(() => bridge.AS_ApplyUpdates("clientes", delta, -1, out _, ref grande));
            Assert.Single(Sql("SELECT id FROM clientes WHERE id > 5"));
        }

        [Fact]
        public void AS_RowRequestAndDataRequest_FindRowsByKey()
        {
            Clientes();
            Assert.Equal(new object[] { 2L, "Luis" }, bridge.AS_RowRequest("clientes", 2L, 0, ref owner));
            // A key with no row gives null.
            Assert.Null(bridge.AS_RowRequest("clientes", 9L, 0, ref owner));
            Assert.Equal(2, ((object[])bridge.AS_DataRequest("clientes", new object[] { 1L, 2L })).Length);

            Sql("CREATE TABLE ciudades (codigo TEXT, nombre TEXT)");
            Sql("INSERT INTO ciudades VALUES ('', 'Sin ciudad'), ('BOG', 'Bogota')");
            // DBNull goes out as an empty string, so it matches the row whose codigo is ''.
            Assert.Equal(new object[] { new object[] { "", "Sin ciudad" } }, bridge.AS_DataRequest("ciudades", DBNull.Value));
            // A bare string here raises InvalidCastException directly, not a COMException.
            Assert.Throws<InvalidCastException>(() => bridge.AS_DataRequest("ciudades", "BOG"));
        }

        [Fact]
        public void AS_Execute_ReturnsRowsChangedInParams()
        {
            Clientes();
            object parametros = "X";
            bridge.AS_Execute("clientes", "UPDATE clientes SET nombre = nombre || @p1", ref parametros, ref owner);
            // Params is replaced by the count of changed rows, an int, here both rows.
            Assert.Equal(2, parametros);
            Assert.Equal(new object[] { new object[] { "AnaX" } }, Sql("SELECT nombre FROM clientes WHERE id = 1"));
        }

        [Fact]
        public void Generic_EchoesAndCounts_SendsDBNullAsEmptyString()
        {
            Assert.Equal(0, Login("clave", out _, out _));
            Assert.Equal(2, bridge.Generic(new object[] { "a", 7 }, out object salida));
            Assert.Equal(new object[] { "a", 7 }, salida);
            // DBNull is sent as one empty string, so the echo has one item.
            Assert.Equal(1, bridge.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
        }

        [Fact]
        public void BuscarFechaServidor_IsNow()
        {
            Assert.Equal(0, Login("clave", out _, out _));
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasAndAsignaEmpresa_NeedLogin()
        {
            // Before login, the server's fault text reaches the caller as the COMException
            // message.
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => bridge.ActualizarSalidas("NOM01")).Message);
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => bridge.AsignaEmpresa(new object[] { "EMP1" })).Message);

            Assert.Equal(0, Login("clave", out _, out _));
            bridge.ActualizarSalidas("NOM01");
            bridge.AsignaEmpresa(new object[] { "EMP1" });
        }

        [Fact]
        public void BuscarPathProgramaArreglo_WithAndWithoutParams()
        {
            Assert.Equal(0, Login("clave", out _, out _));
            bridge.BuscarPathProgramaArreglo(new object[] { "NOM01", "CON02" }, "", "A", "ana", out object rutas);
            Assert.Equal(new object[] { "NOM01.exe", "CON02.exe" }, rutas);
            bridge.BuscarPathProgramaArreglo(new object[] { "NOM01", "CON02" }, "/e", "A", "ana", out rutas);
            Assert.Equal(new object[] { "NOM01.exe /e", "CON02.exe /e" }, rutas);
        }

        [Fact]
        public void GenerarRMT_CountsValues_ReportsCastOfNonArray()
        {
            Assert.Equal(0, Login("clave", out _, out _));
            Assert.Equal(3, bridge.GenerarRMT(new object[] { 1, 2, 3 }));
            Assert.StartsWith(typeof(InvalidCastException).FullName, Assert.Throws<COMException>(() => bridge.GenerarRMT("1")).Message);
        }

        [Fact]
        public void DroppedConnection_IsRebuiltAndLoginReplayed_ExceptForGeneric()
        {
            Clientes();
            object parametros = "";
            // Start binds the same Port again, so the bridge's address stays valid, and the data
            // survives because the same server object keeps its database.
            servidor.Stop();
            servidor.Start();
            // The first call after the restart succeeds with no new login from the test.
            bridge.AS_GetRecords("clientes", -1, out int leidas, 0, "", ref parametros, ref owner);
            Assert.Equal(2, leidas);

            servidor.Stop();
            servidor.Start();
            // After this restart the first EjecutarSQL fails with the inactivity message and the
            // next one works.
            var error = Assert.Throws<COMException>(() => Sql("SELECT * FROM clientes"));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", error.Message);
            Assert.Equal(2, Sql("SELECT * FROM clientes").Length);

            servidor.Stop();
            servidor.Start();
            // Generic also fails after a restart.
            error = Assert.Throws<COMException>(() => bridge.Generic(new object[] { "a" }, out _));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", error.Message);
        }

        [Fact]
        public void ServiceFault_ReachesCallerWithItsText()
        {
            Assert.Equal(0, Login("clave", out _, out _));
            // The fault text arrives unchanged.
            Assert.Equal("Proveedor desconocido: nadie", Assert.Throws<COMException>(() => bridge.AS_GetParams("nadie", ref owner)).Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            Assert.Equal(0, Login("clave", out _, out _));
            bridge.Dispose();
            // After Dispose, a call fails with a COMException that names ObjectDisposedException.
            Assert.Contains(nameof(ObjectDisposedException), Assert.Throws<COMException>(() => bridge.Generic(new object[] { "a" }, out _)).Message);
        }
    }
}
