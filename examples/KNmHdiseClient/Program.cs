/*
 * Exercises each member of KNmHdise once against a running application server and prints every
 * result to the console. Main points the client at the host and port given as the first two
 * arguments, then tries a login with no user and a real login, so the calls after it run in a
 * session that has a user. It then calls the business methods, reaches the AS_* data-provider
 * members through Midas.IAppServer, and finally disposes the client. Show turns object[] results
 * into a readable bracketed list.
 */
namespace KNmHdiseClient
{
    using System;
    using System.Runtime.InteropServices;
    using KNmHdiseBD;

    /// <summary>
    /// Plays the part of the COM client: creates KNmHdise, connects to the application server at
    /// the host and port given, logs in and makes each call once.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmHdise client = new KNmHdise();
            // args[0] is the host and args[1] the port, both passed as text; running with fewer
            // than two arguments throws IndexOutOfRangeException here.
            client.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            // An empty first element is the case the server refuses, so this line prints the
            // nonzero code and the error text rather than data.
            int result = client.ProgramLogin(new object[] { "", "secret" }, out dataOut, out error);
            Console.WriteLine("ProgramLogin (no user): " + result + " " + error);
            result = client.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + result + " " + Show(dataOut));
            result = client.EjecutarSQL(new object[] { "SELECT 1", "SELECT 2" }, out dataOut, out error);
            Console.WriteLine("EjecutarSQL: " + result + " " + Show(dataOut) + " error '" + error + "'");
            result = client.Generic(new object[] { "op", 7 }, out dataOut);
            Console.WriteLine("Generic: " + result + " " + Show(dataOut));
            client.AsignaEmpresa(new object[] { "01", "Empresa uno" });
            Console.WriteLine("AsignaEmpresa: done");
            Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());
            // The out array holds what the server answers for these program codes together with
            // the parameter, user-type and user-code strings.
            client.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "params", "A", "ana", out dataOut);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Show(dataOut));
            Console.WriteLine("GenerarRMT: " + client.GenerarRMT(new object[] { "2026", "12", "rmt" }));
            // Catching COMException here lets Main go on to the provider calls when the server
            // rejects the empty program code.
            try
            {
                client.ActualizarSalidas("");
            }
            catch (COMException exception)
            {
                Console.WriteLine("ActualizarSalidas (no code): COM error " + exception.Message);
            }
            // The AS_* members are called through the interface type, so the client is assigned to
            // a Midas.IAppServer variable first.
            Midas.IAppServer provider = client;
            // Params and OwnerData are ref object in the interface, so the arrays are held in
            // object variables that the calls may replace.
            object parameters = new object[] { "p1", "p2" };
            object ownerData = "owner";
            int recsOut;
            object records = provider.AS_GetRecords("dspEmpleados", 25, out recsOut, 0, "SELECT * FROM empleados", ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + recsOut + " " + Show(records));
            int errorCount;
            object applied = provider.AS_ApplyUpdates("dspEmpleados", new object[] { "delta1", "delta2" }, -1, out errorCount, ref ownerData);
            // DBNull is printed by name because Convert.ToString(DBNull.Value) gives an empty
            // string, which would look like no answer.
            Console.WriteLine("AS_ApplyUpdates: " + (applied is DBNull ? "DBNull" : Show(applied)) + " errors " + errorCount);
            Console.WriteLine("AS_DataRequest: " + Show(provider.AS_DataRequest("dspCargos", new object[] { "d1", "d2" })));
            Console.WriteLine("AS_RowRequest: " + Show(provider.AS_RowRequest("dspCargos", new object[] { "r1", "r2" }, 1, ref ownerData)));
            Console.WriteLine("AS_GetParams: " + Show(provider.AS_GetParams("dspCargos", ref ownerData)));
            // parameters is reset because AS_GetRecords may have replaced it through its ref
            // argument.
            parameters = new object[] { "x", "y" };
            provider.AS_Execute("dspCargos", "UPDATE cargos SET activo = 1", ref parameters, ref ownerData);
            // AS_Execute answers only through the ref argument, so that argument is what gets
            // printed.
            Console.WriteLine("AS_Execute: " + Show(parameters));
            Console.WriteLine("AS_GetProviderNames: " + Show(provider.AS_GetProviderNames()));
            // Dispose comes last; the tests expect any call after it to fail with COMException.
            client.Dispose();
        }

        private static string Show(object value)
        {
            // Only object[] is expanded: { "a", 7 } prints as "[a, 7]", a nested array prints as
            // its type name, and null prints as an empty string.
            object[] items = value as object[];
            return items == null ? Convert.ToString(value) : "[" + string.Join(", ", items) + "]";
        }
    }
}
