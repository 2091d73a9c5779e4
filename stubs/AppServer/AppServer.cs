// Stand-in for the Kactus application server, which can't be had here: hosts IAppServerWcf over net.tcp,
// one instance per session, on one in-memory SQLite database that lives as long as the process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using KactusDiscovery;
using KNmMplcaBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServerWcf : IAppServerWcf
    {
        private static readonly SqliteConnection g_conexion = Crear();
        private string g_usuario;
        private string g_empresa;

        public static void Main(string[] args)
        {
            Abrir(int.Parse(args[0]));
            Console.WriteLine("Kactus app server stand-in listening on net.tcp://127.0.0.1:" + args[0] + "/KNmMplcaWCF");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        public static ServiceHost Abrir(int pInPuerto)
        {
            ServiceHost lo_host = new ServiceHost(typeof(AppServerWcf));
            lo_host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            ServiceEndpoint lo_punto = lo_host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.Transport),
                "net.tcp://127.0.0.1:" + pInPuerto + "/KNmMplcaWCF");
            SerializadorArreglos.Aplicar(lo_punto.Contract);
            lo_host.Open();
            return lo_host;
        }

        private static SqliteConnection Crear()
        {
            SqliteConnection lo_conexion = new SqliteConnection("Data Source=:memory:");
            lo_conexion.Open();
            new SqliteCommand("CREATE TABLE programas(codigo, path); CREATE TABLE salidas(programa, usuario, fecha)", lo_conexion).ExecuteNonQuery();
            return lo_conexion;
        }

        // Ejecuta pStSql con @p1, @p2 ... = pParametros; devuelve las filas (cada una object[]) y los nombres de columna.
        private static object[] Ejecutar(string pStSql, IList<object> pParametros, out int pInAfectadas, out object[] pColumnas)
        {
            lock (g_conexion)
            {
                using (SqliteCommand lo_comando = new SqliteCommand(pStSql, g_conexion))
                {
                    for (int lin_i = 0; pParametros != null && lin_i < pParametros.Count; lin_i++)
                        lo_comando.Parameters.AddWithValue("@p" + (lin_i + 1), pParametros[lin_i]);
                    using (SqliteDataReader lo_lector = lo_comando.ExecuteReader())
                    {
                        pColumnas = new object[lo_lector.FieldCount];
                        for (int lin_i = 0; lin_i < pColumnas.Length; lin_i++)
                            pColumnas[lin_i] = lo_lector.GetName(lin_i);
                        List<object> lo_filas = new List<object>();
                        while (lo_lector.Read())
                        {
                            object[] lo_fila = new object[lo_lector.FieldCount];
                            lo_lector.GetValues(lo_fila);
                            lo_filas.Add(Array.ConvertAll(lo_fila, v => v is DBNull ? null : v));
                        }
                        pInAfectadas = lo_lector.RecordsAffected;
                        return lo_filas.ToArray();
                    }
                }
            }
        }

        private static object[] Consultar(string pStSql, params object[] pParametros)
        {
            int lin_afectadas;
            object[] lo_columnas;
            return Ejecutar(pStSql, pParametros, out lin_afectadas, out lo_columnas);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = null;
            if (string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave vacios";
                return 1;
            }
            g_usuario = (string)pDataIN[0];
            pDataOUT = new object[] { g_usuario };
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            g_empresa = (string)pDataIN[0];
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { g_usuario, g_empresa }.Concat(pDataIN).ToArray();
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = null;
            try
            {
                int lin_afectadas;
                object[] lo_columnas;
                pDataOUT = Ejecutar((string)pDataIN[0], pDataIN.Skip(1).ToArray(), out lin_afectadas, out lo_columnas);
                if (lo_columnas.Length == 0)
                    pDataOUT = new object[] { lin_afectadas };
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = null;
                pStError = ex.Message;
                return 1;
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Array.ConvertAll(pArrPrograma, c =>
            {
                object[] lo_filas = Consultar("SELECT path FROM programas WHERE codigo = @p1", c);
                return lo_filas.Length == 0 ? null : ((object[])lo_filas[0])[0];
            });
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Consultar("INSERT INTO salidas VALUES (@p1, @p2, @p3)", pStCodProg, g_usuario, DateTime.Now);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public object AS_GetProviderNames()
        {
            return Array.ConvertAll(Consultar("SELECT name FROM sqlite_master WHERE type = 'table'"), f => ((object[])f)[0]);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] lo_filas = CommandText != "" ? Consultar(CommandText, Params) : Consultar("SELECT * FROM [" + ProviderName + "]");
            if (Count >= 0 && Count < lo_filas.Length)
                Array.Resize(ref lo_filas, Count);
            RecsOut = lo_filas.Length;
            return lo_filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> lo_errores = new List<object>();
            foreach (object[] lo_fila in (object[])Delta)
            {
                try
                {
                    string[] lo_marcas = new string[lo_fila.Length];
                    for (int lin_i = 0; lin_i < lo_marcas.Length; lin_i++)
                        lo_marcas[lin_i] = "@p" + (lin_i + 1);
                    Consultar("INSERT INTO [" + ProviderName + "] VALUES (" + string.Join(", ", lo_marcas) + ")", lo_fila);
                }
                catch (SqliteException ex)
                {
                    lo_errores.Add(ex.Message);
                }
            }
            ErrorCount = lo_errores.Count;
            return ErrorCount == 0 ? null : lo_errores.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Consultar(CommandText, Params as object[]);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            int lin_afectadas;
            object[] lo_columnas;
            Ejecutar("SELECT * FROM [" + ProviderName + "] LIMIT 0", null, out lin_afectadas, out lo_columnas);
            return lo_columnas;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object[] lo_columnas = (object[])AS_GetParams(ProviderName, ref OwnerData);
            object[] lo_filas = Consultar("SELECT * FROM [" + ProviderName + "] WHERE [" + lo_columnas[0] + "] = @p1", ((object[])Row)[0]);
            return lo_filas.Length == 0 ? null : lo_filas[0];
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return new object[] { ProviderName }.Concat(Data).ToArray();
        }
    }
}
