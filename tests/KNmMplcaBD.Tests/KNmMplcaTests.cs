using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KNmMplcaBD;
using Xunit;

namespace KNmMplcaBD.Tests
{
    // Each test joins KNmMplca as a Kactus client does, to the stand-in app server hosted here on a free port.
    public class KNmMplcaTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor, so the port is known when the constructor
        /// opens the host on it.
        /// </summary>
        private readonly int g_puerto = PuertoLibre();
        private readonly KNmMplca g_kactus = new KNmMplca();
        private ServiceHost g_host;
        /// <summary>
        /// OwnerData passed by ref to every provider call; kept in a field so the same object
        /// travels from one call to the next.
        /// </summary>
        private object g_owner;

        public KNmMplcaTests()
        {
            g_host = AppServerWcf.Abrir(g_puerto);
            g_kactus.Set_Appserver("127.0.0.1", g_puerto.ToString());
        }

        public void Dispose()
        {
            g_kactus.Dispose();
            g_host.Close();
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick a free loopback port; the listener is stopped at once
        /// so the host can bind that port.
        /// </summary>
        private static int PuertoLibre()
        {
            TcpListener lo_escucha = new TcpListener(IPAddress.Loopback, 0);
            lo_escucha.Start();
            int lin_puerto = ((IPEndPoint)lo_escucha.LocalEndpoint).Port;
            lo_escucha.Stop();
            return lin_puerto;
        }

        private int Login(string pStClave, out object pDataOUT, out string pStError)
        {
            return g_kactus.ProgramLogin(new object[] { "ana", pStClave }, out pDataOUT, out pStError);
        }

        private void Login()
        {
            object lo_data_out;
            string lo_error;
            Assert.Equal(0, Login("clave", out lo_data_out, out lo_error));
        }

        private object[] Sql(params object[] pDataIN)
        {
            object lo_data_out;
            string lo_error;
            Assert.Equal(0, g_kactus.EjecutarSQL(pDataIN, out lo_data_out, out lo_error));
            return (object[])lo_data_out;
        }

        /// <summary>
        /// Options is always 0 and OwnerData is the shared field; pParams goes by ref as Params.
        /// </summary>
        private object[] Registros(string pStProveedor, int pInCuenta, string pStComando, object pParams, out int pInFilas)
        {
            return (object[])g_kactus.AS_GetRecords(pStProveedor, pInCuenta, out pInFilas, 0, pStComando, ref pParams, ref g_owner);
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioOElError()
        {
            object lo_data_out;
            string lo_error;
            Assert.Equal(1, Login("", out lo_data_out, out lo_error));
            Assert.Equal("Usuario o clave vacios", lo_error);
            Assert.Equal(0, Login("clave", out lo_data_out, out lo_error));
            Assert.Equal(new object[] { "ana" }, lo_data_out);
        }

        [Fact]
        public void BuscarFechaServidor_DaElRelojDelServidor()
        {
            Login();
            // Server and test share one machine, so the server clock should fall within a minute
            // of the local one.
            Assert.InRange(g_kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Generic_LlevaUsuarioEmpresaYDatos()
        {
            Login();
            g_kactus.AsignaEmpresa(new object[] { "EMP01" });
            object lo_data_out;
            Assert.Equal(0, g_kactus.Generic(new object[] { "a", 7 }, out lo_data_out));
            Assert.Equal(new object[] { "ana", "EMP01", "a", 7 }, lo_data_out);
            // The test expects DBNull input to arrive after user and company as a single empty
            // string.
            g_kactus.Generic(DBNull.Value, out lo_data_out);
            Assert.Equal(new object[] { "ana", "EMP01", "" }, lo_data_out);
        }

        [Fact]
        public void EjecutarSQL_CreaInsertaLeeYDevuelveErrores()
        {
            Login();
            Sql("CREATE TABLE t_sql(a, b)");
            // A statement without result columns yields one element, the affected-row count: two
            // inserted rows give { 2 }.
            Assert.Equal(new object[] { 2 }, Sql("INSERT INTO t_sql VALUES (@p1, @p2), (@p3, @p4)", 1, "uno", 2, "dos"));
            // SQLite hands integers back as long, hence 1L and 2L.
            Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 2L, "dos" } }, Sql("SELECT * FROM t_sql ORDER BY a"));

            object lo_data_out;
            string lo_error;
            Assert.Equal(1, g_kactus.EjecutarSQL(new object[] { "SELECT * FROM t_no_existe" }, out lo_data_out, out lo_error));
            Assert.Contains("no such table: t_no_existe", lo_error);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DaLasRutasONull()
        {
            Login();
            Sql("INSERT INTO programas VALUES (@p1, @p2), (@p3, @p4)", "KNm101", "/nm/KNm101", "KNm102", "/nm/KNm102");
            object lo_data_out;
            g_kactus.BuscarPathProgramaArreglo(new object[] { "KNm101", "KNm102", "KNm199" }, "", "U", "ana", out lo_data_out);
            Assert.Equal(new object[] { "/nm/KNm101", "/nm/KNm102", null }, lo_data_out);
        }

        [Fact]
        public void ActualizarSalidas_RegistraProgramaYUsuario()
        {
            Login();
            g_kactus.ActualizarSalidas("KNm201");
            Assert.Equal(new object[] { new object[] { "KNm201", "ana" } }, Sql("SELECT programa, usuario FROM salidas WHERE programa = @p1", "KNm201"));
        }

        [Fact]
        public void GenerarRMT_DevuelveLoQueCalculaElServidor()
        {
            Login();
            Assert.Equal(3, g_kactus.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void AS_ApplyUpdates_GuardaFilasYCuentaErrores()
        {
            Login();
            Sql("CREATE TABLE t_delta(id PRIMARY KEY, nombre)");
            int lin_errores;
            object lo_delta = new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } };
            // With no failed rows the server returns null, which the test expects the caller to
            // see as DBNull.Value.
            Assert.Equal(DBNull.Value, g_kactus.AS_ApplyUpdates("t_delta", lo_delta, 0, out lin_errores, ref g_owner));
            Assert.Equal(0, lin_errores);

            // Id 1 already exists, so the first row breaks the primary key and is reported while
            // row 3 is still inserted: 1 error and 3 rows in the table.
            lo_delta = new object[] { new object[] { 1, "otra vez" }, new object[] { 3, "tres" } };
            object[] lo_mensajes = (object[])g_kactus.AS_ApplyUpdates("t_delta", lo_delta, 0, out lin_errores, ref g_owner);
            Assert.Equal(1, lin_errores);
            Assert.Contains("UNIQUE", (string)lo_mensajes[0]);
            Assert.Equal(3, Sql("SELECT * FROM t_delta").Length);
        }

        [Fact]
        public void AS_Proveedor_LeeEjecutaYDescribe()
        {
            Login();
            Sql("CREATE TABLE t_prov(id, nombre); INSERT INTO t_prov VALUES (1, 'uno'), (2, 'dos'), (3, 'tres')");
            Assert.Contains("t_prov", (object[])g_kactus.AS_GetProviderNames());

            int lin_filas;
            // Count 2 cuts the three rows to two and RecsOut reports 2; a count of -1 below keeps
            // every row the command matches, ids 2 and 3.
            Assert.Equal(2, Registros("t_prov", 2, "", DBNull.Value, out lin_filas).Length);
            Assert.Equal(2, lin_filas);
            object[] lo_filas = Registros("t_prov", -1, "SELECT * FROM t_prov WHERE id > @p1", new object[] { 1 }, out lin_filas);
            Assert.Equal(new object[] { new object[] { 2L, "dos" }, new object[] { 3L, "tres" } }, lo_filas);

            object lo_params = new object[] { "DOS", 2 };
            g_kactus.AS_Execute("t_prov", "UPDATE t_prov SET nombre = @p1 WHERE id = @p2", ref lo_params, ref g_owner);
            // The row is looked up by the table's first column, id, so key 2 returns the updated
            // row and key 9 returns null.
            Assert.Equal(new object[] { 2L, "DOS" }, g_kactus.AS_RowRequest("t_prov", new object[] { 2 }, 0, ref g_owner));
            Assert.Null(g_kactus.AS_RowRequest("t_prov", new object[] { 9 }, 0, ref g_owner));
            Assert.Equal(new object[] { "id", "nombre" }, g_kactus.AS_GetParams("t_prov", ref g_owner));
            // DBNull data is expected to arrive as one empty string after the provider name.
            Assert.Equal(new object[] { "t_prov", "" }, g_kactus.AS_DataRequest("t_prov", DBNull.Value));
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMException()
        {
            Login();
            int lin_filas;
            // A missing table makes the server throw; the fault carries the SQLite message because
            // the host includes exception details, and the client is expected to raise it as
            // COMException.
            COMException lo_error = Assert.Throws<COMException>(() => Registros("t_ninguna", -1, "", DBNull.Value, out lin_filas));
            Assert.Contains("no such table: t_ninguna", lo_error.Message);
        }

        [Fact]
        public void ServidorReiniciado_ReconectaEIngresaDeNuevo()
        {
            Login();
            int lin_filas;
            // Closing and reopening the host on the same port drops the session; the next call is
            // expected to reconnect.
            g_host.Close();
            g_host = AppServerWcf.Abrir(g_puerto);
            Registros("programas", -1, "", DBNull.Value, out lin_filas);

            g_host.Close();
            g_host = AppServerWcf.Abrir(g_puerto);
            Assert.Equal(new object[] { 1L }, Sql("SELECT 1")[0]);
            object lo_data_out;
            // A fresh per-session server instance starts with no user, so "ana" in first place
            // shows the client logged in again after reconnecting.
            g_kactus.Generic(new object[] { "x" }, out lo_data_out);
            Assert.Equal("ana", ((object[])lo_data_out)[0]);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Login();
            g_kactus.Dispose();
            // After Dispose any call is expected to fail with COMException.
            Assert.Throws<COMException>(() => g_kactus.BuscarFechaServidor());
        }
    }
}
