// What a Kactus client does through COM: mono Example.exe HOST PORT USER PASSWORD
using System;
using KNmMplcaBD;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Disposing the client at the end of the block closes its connection to the
            // application server.
            using (KNmMplca lo_kactus = new KNmMplca())
            {
                lo_kactus.Set_Appserver(args[0], args[1]);
                object lo_data_out;
                string lo_error;
                // ProgramLogin returns 1 on failure and puts the message in lo_error, so the
                // example exits with code 1 before any other call.
                if (lo_kactus.ProgramLogin(new object[] { args[2], args[3] }, out lo_data_out, out lo_error) == 1)
                {
                    Console.WriteLine(lo_error);
                    return 1;
                }
                Console.WriteLine("Fecha del servidor: " + lo_kactus.BuscarFechaServidor());

                int lin_errores;
                object lo_owner = null;
                // Each delta row is an object[] of column values in table column order, here a
                // program code followed by its path.
                object lo_delta = new object[] { new object[] { "KNm001", "/kactus/nm/KNm001" }, new object[] { "KNm002", "/kactus/nm/KNm002" } };
                lo_kactus.AS_ApplyUpdates("programas", lo_delta, 0, out lin_errores, ref lo_owner);

                int lin_filas;
                object lo_params = DBNull.Value;
                object lo_filas = lo_kactus.AS_GetRecords("programas", -1, out lin_filas, 0, "", ref lo_params, ref lo_owner);
                foreach (object[] lo_fila in (object[])lo_filas)
                    Console.WriteLine(string.Join(" ", lo_fila));

                // The first element is the SQL text and the rest bind in order to @p1, @p2; the
                // deleted-row count comes back as the first element of the out data.
                lo_kactus.EjecutarSQL(new object[] { "DELETE FROM programas WHERE codigo IN (@p1, @p2)", "KNm001", "KNm002" }, out lo_data_out, out lo_error);
                Console.WriteLine("Filas borradas: " + ((object[])lo_data_out)[0]);
            }
            return 0;
        }
    }
}
