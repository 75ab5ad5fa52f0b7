// Example: the Kactus client's part. The client creates KNmSapco through COM (ProgId KNmSapcoBD.KNmSapco);
// here it is created directly and called as the client calls it, against the application server given in the arguments.
using System;
using KNmSapcoBD;

namespace Ejemplo
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Five arguments are needed: host:port, service, user, password and the SQL statement.
            // With fewer, the program prints usage and exits with code 2.
            if (args.Length < 5)
            {
                Console.Error.WriteLine("Uso: mono Ejemplo.exe host:puerto servicio usuario clave \"sentencia SQL\"");
                return 2;
            }
            var knm = new KNmSapco();
            try
            {
                knm.Set_Appserver(args[0], args[1]);
                var login = knm.ProgramLogin(new object[] { args[2], args[3] }, out var p_data_out, out var p_txtError);
                Console.WriteLine("ProgramLogin: " + login + "  p_data_out: " + Texto(p_data_out) + "  error: " + p_txtError);
                // A nonzero login result ends the run with exit code 1 before any call that
                // depends on a session.
                if (login != 0)
                {
                    return 1;
                }
                Console.WriteLine("BuscarFechaServidor: " + knm.BuscarFechaServidor());
                var resultado = knm.EjecutarSQL(new object[] { args[4] }, out var pDataOUT, out var pStError);
                Console.WriteLine("EjecutarSQL: " + resultado + "  pDataOUT: " + Texto(pDataOUT) + "  pStError: " + pStError);
                // ownerData goes by reference into AS_ApplyUpdates, and the same variable is then
                // handed to AS_GetRecords.
                object ownerData = null;
                knm.AS_ApplyUpdates("Ejemplo", new object[] { "registro 1", "registro 2" }, 0, out var errores, ref ownerData);
                // parametros starts as DBNull.Value and may come back changed, since it is passed
                // by ref.
                object parametros = DBNull.Value;
                // A Count of -1 asks for the records without a limit.
                var registros = knm.AS_GetRecords("Ejemplo", -1, out var recsOut, 0, null, ref parametros, ref ownerData);
                Console.WriteLine("AS_GetRecords: RecsOut " + recsOut + "  " + Texto(registros));
                knm.Dispose();
                return 0;
            }
            catch (Exception ex)
            {
                // Any exception, including a server failure during a call, is printed as its type
                // and message and gives exit code 1.
                Console.WriteLine(ex.GetType().FullName + ": " + ex.Message);
                return 1;
            }
        }

        private static string Texto(object valor)
        {
            // Arrays print as { a, b }, for example { ana } for p_data_out. Any other value goes
            // through Convert.ToString, so null prints as an empty string.
            return valor is object[] arreglo ? "{ " + string.Join(", ", arreglo) + " }" : Convert.ToString(valor);
        }
    }
}
