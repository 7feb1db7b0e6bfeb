/*
 * Exposes a remote service to COM clients: each public method forwards its arguments to a channel
 * proxy and turns failures into COMException. Along the way it adapts COM-style values such as
 * DBNull and untyped objects into the object arrays the contract expects. Set_Appserver must run
 * first to create the channel, and ProgramLogin must run next because it records the payload that
 * InicializaServer later replays. On a communication failure several operations call
 * InicializaServer, which rebuilds the channel with the saved connection values and logs in again,
 * and then retry once. Server fault messages pass through unchanged, while most other failures
 * carry the exception's type name.
 */
namespace KNmHdiseBD
{
    using System;
    using System.Runtime.InteropServices;
    using ServiceModel = System.ServiceModel;

    /// <summary>
    /// AutoDual plus the fixed GUID and ProgId let COM clients create the object by ProgId and call
    /// it either late-bound or through the generated dual interface. One instance serves both the
    /// provider calls of IAppServer and the operations of IKNmHdise over a single shared channel.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("9BAFB9F2-3DFB-47B4-8769-E4A79C079387"), ProgId("KNmHdiseBD.KNmHdise")]
    public class KNmHdise : IKNmHdise, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The current proxy stays null until Set_Appserver runs. A call made before then throws
        /// NullReferenceException, which most methods report as a COMException whose text begins
        /// with that type name.
        /// </summary>
        private AppServerClient.ServiceReference.IAppService com;
        /// <summary>
        /// The payload of the last login, stored by ProgramLogin and replayed by InicializaServer
        /// on every reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// The output data of replayed logins. It is never returned to a caller.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// The error text of the last replayed login. It becomes the COMException message when that
        /// login returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// The connection values from the last Set_Appserver call, kept so that a reconnect targets
        /// the same server.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Text appended to the exception type name for timeouts, and in several methods also for
        /// communication failures, in place of the exception's own message.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Retries once after a communication failure. A second failure raises a raw CLR exception
        /// instead of a COMException, and ErrorCount and OwnerData come from the retried call. After
        /// a timeout the server may already have applied the delta, so the channel is rebuilt and
        /// the timeout is raised as a COMException instead of sending the delta again.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced by DBNull.Value, which COM interop hands back as a
                // null variant rather than an empty one.
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (ServiceModel.FaultException exception)
            {
                // The fault's message is passed through unchanged, so text produced on the server
                // reaches the COM caller as is.
                throw new COMException(exception.Message);
            }
            catch (ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (TimeoutException exception)
            {
                this.InicializaServer();
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                // Any other failure, such as an InvalidCastException, becomes a COMException whose
                // text is the type name followed directly by the message, with no separator.
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] dataArray;
            // A DBNull argument, which is what a null variant from COM arrives as, is replaced by
            // a one-element array holding an empty string, because the contract takes object[].
            // For example, Data = DBNull sends [""].
            if (!(Data is DBNull))
            {
                dataArray = (object[]) Data;
            }
            else
            {
                dataArray = new object[1];
                dataArray[0] = "";
            }
            try
            {
                return this.com.AS_DataRequest(ProviderName, dataArray);
            }
            catch (ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (ServiceModel.CommunicationException)
            {
                // Rebuilds the channel and logs in again before one retry. If this retry fails,
                // its exception leaves the method as it is, and so does a COMException thrown by
                // InicializaServer.
                this.InicializaServer();
                return this.com.AS_DataRequest(ProviderName, dataArray);
            }
            catch (TimeoutException exception)
            {
                // A timeout here does not rebuild the channel, so the next call still goes through
                // the same proxy.
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (ServiceModel.CommunicationException exception)
            {
                // A communication failure is reported with the exception's own message, and the
                // channel is not rebuilt.
                throw new COMException(exception.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (ServiceModel.CommunicationException)
            {
                // The same single reconnect-and-retry as AS_DataRequest. OwnerData is passed by
                // ref again, so the retry sends whatever value the failed call left in it.
                this.InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (ServiceModel.CommunicationException)
            {
                // Reconnects and retries the provider list once, just like the other read
                // operations.
                this.InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] prms;
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // A DBNull Params is first replaced by "". The next test then wraps it, so the server
            // receives [""].
            if (Params is DBNull)
            {
                Params = "";
            }
            // An array is passed as is; any other value is wrapped in a one-element array, so
            // Params = 5 sends [5].
            if ((Params is object[]) && !(Params is DBNull))
            {
                prms = (object[]) Params;
            }
            else
            {
                prms = new object[1];
                prms[0] = Params;
            }
            try
            {
                object records = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prms, ref OwnerData);
                // Params is reset to "" after each successful call, so the caller never gets back
                // the array the server returned by ref. RecsOut and OwnerData are still handed
                // back.
                Params = "";
                return records;
            }
            catch (ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                object records = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prms, ref OwnerData);
                Params = "";
                return records;
            }
            catch (TimeoutException)
            {
                // A timeout here also rebuilds the channel and repeats the fetch once, the same as
                // a communication failure. Other operations either throw on a timeout or only
                // rebuild the channel.
                this.InicializaServer();
                object records = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prms, ref OwnerData);
                Params = "";
                return records;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (ServiceModel.CommunicationException)
            {
                // One reconnect and retry, with the same Row and RequestType as the first attempt.
                this.InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (ServiceModel.CommunicationException exception)
            {
                // There is no reconnect here. Both communication and timeout failures produce the
                // type name, two spaces and the Message text, for example
                // "System.TimeoutException" then two spaces then that text.
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The cast happens inside the try, so a non-array argument reaches the last
                // handler and is reported as "System.InvalidCastException" followed by two spaces
                // and its message.
                this.com.AsignaEmpresa((object[]) pDataIN);
            }
            catch (ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (ServiceModel.CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Failures are translated just as in ActualizarSalidas, and the channel is not
                // rebuilt.
                return this.com.BuscarFechaServidor();
            }
            catch (ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (ServiceModel.CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] dataOut;
                // The result goes through a typed local because an out object[] argument cannot
                // bind to an out object parameter. It is then handed back as the COM out value.
                this.com.BuscarPathProgramaArreglo((object[]) pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                pDataOUT = dataOut;
            }
            catch (ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (ServiceModel.CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// Retries once after a communication failure. After a timeout the server may already have
        /// run the statements, so the channel is rebuilt and the timeout is raised as a COMException
        /// instead of sending them again. pDataIN is cast again in each path, so a non-array
        /// argument still surfaces as a COM error only through the generic handler on the first
        /// attempt.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] dataOut;
            try
            {
                int result = this.com.EjecutarSQL((object[]) pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (ServiceModel.CommunicationException)
            {
                // If the repeated login inside InicializaServer fails, its COMException carries
                // the login's error text and the statements are not sent a second time.
                this.InicializaServer();
                int result = this.com.EjecutarSQL((object[]) pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (TimeoutException exception)
            {
                this.InicializaServer();
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // No retry here; a non-array pDataIN is reported through the last handler as an
                // InvalidCastException.
                return this.com.GenerarRMT((object[]) pDataIN);
            }
            catch (ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (ServiceModel.CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataIn;
            // A DBNull argument becomes [""], as in AS_DataRequest. Failures are not retried, and
            // their type name is joined to the text with no separator.
            if (pDataIN is DBNull)
            {
                dataIn = new object[1];
                dataIn[0] = "";
            }
            else
            {
                dataIn = (object[]) pDataIN;
            }
            try
            {
                object[] dataOut;
                int result = this.com.Generic(dataIn, out dataOut);
                pDataOUT = dataOut;
                return result;
            }
            catch (ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (ServiceModel.CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        private void InicializaServer()
        {
            // Aborts the current proxy and builds a new one from the saved connection values.
            this.Set_Appserver(this.g_valueA, this.g_valueB);
            // Replays the saved login, treating a return of 1 as failure. For example, if the
            // replayed login times out, ProgramLogin returns 1 with the timeout message, this
            // throws a COMException with that text, and the caller's retry never runs.
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
            {
                throw new COMException(this.g_Txterror);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The payload is stored before the call so that later reconnects can repeat the login.
        /// Communication and timeout failures do not throw. They return 1, the failed-login value,
        /// set the output data to 0, and set the error text to the exception message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                this.g_data_in = p_data_in;
                object[] dataOut;
                int result = this.com.ProgramLogin((object[]) p_data_in, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return result;
            }
            catch (ServiceModel.FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (ServiceModel.CommunicationException exception)
            {
                p_data_out = 0;
                p_txtError = exception.Message;
                return 1;
            }
            catch (TimeoutException exception)
            {
                p_data_out = 0;
                p_txtError = exception.Message;
                return 1;
            }
            catch (Exception exception)
            {
                // Unexpected errors here carry only the message, without the type name that the
                // other operations prepend.
                throw new COMException(exception.Message);
            }
        }

        /// <summary>
        /// Each call creates a new channel and aborts the previous one, which may be faulted.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            if (this.com != null)
            {
                ((ServiceModel.IClientChannel)this.com).Abort();
            }
            this.g_valueA = valueA;
            this.g_valueB = valueB;
            // Abort and Dispose both cast this proxy to IClientChannel, so the Channel it comes
            // from must implement that interface. Every method uses this new proxy from now on.
            this.com = new KactusDiscovery.ServiceWrapper<AppServerClient.ServiceReference.IAppService>(valueA, valueB).Channel;
        }
        #region IDisposable Members
        public void Dispose()
        {
            // There is nothing to release if Set_Appserver never ran.
            if (this.com != null)
            {
                // A faulted channel is aborted because calling Close on a faulted WCF channel
                // throws. Any other state is closed normally, which ends the session gracefully.
                if (((ServiceModel.IClientChannel)this.com).State == ServiceModel.CommunicationState.Faulted)
                    ((ServiceModel.IClientChannel)this.com).Abort();
                else
                    ((ServiceModel.IClientChannel)this.com).Close();
            }
        }
        #endregion
    }
}
