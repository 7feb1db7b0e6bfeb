// Plain stand-in for the application server, another program that is not here: it serves the
// IAppService contract on localhost and answers each call from its arguments and its session.
namespace AppServer
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Threading;
    using AppServerClient.ServiceReference;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppService : IAppService
    {
        private string user;
        private object[] company;
        private List<string> providerNames = new List<string>();

        /// <summary>
        /// Set by a test: EjecutarSQL and AS_ApplyUpdates count each run in Runs and then wait this
        /// long before they answer, as a slow database would.
        /// </summary>
        public static TimeSpan ReplyDelay;
        public static int Runs;

        public static void Main(string[] args)
        {
            using (ServiceHost host = Open(int.Parse(args[0])))
            {
                Console.WriteLine("Application server stand-in listening on port " + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>
        /// Opens the host at the address that KactusDiscovery.ServiceWrapper builds for localhost.
        /// </summary>
        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(AppService));
            host.AddServiceEndpoint(typeof(IAppService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/AppServer");
            KactusDiscovery.KnownTypesBehavior.Apply(host.Description.Endpoints[0].Contract);
            host.Open();
            return host;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = null;
                pStError = "Login refused: no user given";
                return 1;
            }
            this.user = (string)pDataIN[0];
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = pDataIN;
            pStError = "";
            Run();
            return pDataIN.Length;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[pArrPrograma.Length + 3];
            pArrPrograma.CopyTo(pDataOUT, 0);
            pDataOUT[pArrPrograma.Length] = pStParams;
            pDataOUT[pArrPrograma.Length + 1] = pStTipUsua;
            pDataOUT[pArrPrograma.Length + 2] = pStCodUsua;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            this.company = pDataIN;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            if (string.IsNullOrEmpty(pStCodProg))
            {
                throw new FaultException("No program code given to update the outputs of user " + this.user);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            this.Use(ProviderName);
            RecsOut = Count;
            object[] records = new object[Params.Length + 1];
            records[0] = CommandText;
            Params.CopyTo(records, 1);
            return records;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            this.Use(ProviderName);
            ErrorCount = 0;
            Run();
            return null;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            this.Use(ProviderName);
            return Data;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            this.Use(ProviderName);
            return Row;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            this.Use(ProviderName);
            return OwnerData;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            this.Use(ProviderName);
            Params = CommandText;
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", this.providerNames);
        }

        private static void Run()
        {
            Interlocked.Increment(ref Runs);
            Thread.Sleep(ReplyDelay);
        }

        private void Use(string providerName)
        {
            if (!this.providerNames.Contains(providerName))
            {
                this.providerNames.Add(providerName);
            }
        }
    }
}
