/*
 * Exposes a remote application service to COM clients. Each call is forwarded over a WCF channel
 * to IKNmSapcoWCF, and every failure comes back as a COMException. Set_Appserver must run first to
 * create the channel, and ProgramLogin then records the login payload. When some calls hit a
 * communication or timeout error, InicializaServer uses that saved state to rebuild the channel,
 * log in again, and repeat the call once. Other calls only translate the error. Dispose closes the
 * channel, or aborts it if it has faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmSapcoBD.ServiceReference;
using KactusDiscovery;

namespace KNmSapcoBD
{
    /// <summary>
    /// AutoDual generates a dual class interface, so COM clients can bind to these members both
    /// early and late. The ProgId lets them create the object by name.
    /// </summary>
    [ComVisible(true)]
    [Guid("5b7d6b90-9500-4c33-b09a-2aacee5539d7")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmSapcoBD.KNmSapco")]
    public class KNmSapco : IKNmSapco, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs. A call made before then fails inside its try block,
        /// and the general catch wraps the resulting exception.
        /// </summary>
        private IKNmSapcoWCF com;
        /// <summary>
        /// Set by ProgramLogin before the remote call, even if that login fails, so
        /// InicializaServer can replay the same login payload.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These two fields only receive the outputs of the re-login inside InicializaServer, which
        /// needs them for its out arguments.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The two Set_Appserver arguments, kept so InicializaServer can rebuild an identical
        /// channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Fixed user-facing text that replaces the exception message when a communication or
        /// timeout failure is reported instead of retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM activation by ProgId needs a public parameterless constructor, so the channel is
        /// created later by Set_Appserver.
        /// </summary>
        public KNmSapco()
        {
        }

        public void ActualizarSalidas(string pStCodProg) 
		{
            // In WCF, FaultException derives from CommunicationException, so its catch has to come
            // first. Otherwise a service-side fault would be reported as a connection loss.
            // TimeoutException is a separate type and needs its own catch.
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // For example, a timeout is reported as "System.TimeoutException", two spaces,
                // then Message. The original exception text is dropped.
                throw new COMException((ex.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException ex)
            {
                throw new COMException((ex.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw new COMException((ex.GetType().FullName + "  " + ex.Message));
            }
        }

        /// <summary>
        /// Retries once after reconnecting on both communication and timeout errors.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result would reach COM as an empty variant. DBNull.Value marshals as a
                // null variant instead.
                if (result == null)
                {
                    return DBNull.Value;
                }

                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel and logs in again. It throws a COMException if the new
                // login returns 1.
                InicializaServer();
                // This second call sits outside any try block, so an exception it raises reaches
                // the COM caller as is, not wrapped in a COMException.
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }

                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }

                return result;
            }
            catch (Exception ex)
            {
                // Here the type name and message are joined with no separator.
                throw new COMException((ex.GetType().FullName + ex.Message));
            }
        }

        /// <summary>
        /// Retries after a communication error, but not after a timeout.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Arr;
            // A DBNull argument becomes a one-element array holding an empty string. For example,
            // DBNull produces [""].
            if (!(Data is DBNull))
            {
                // This cast runs before the try block, so a non-array argument raises an
                // InvalidCastException that is not wrapped.
                Arr = (object[])Data;
            }
            else
            {
                Arr = new object[1];
                Arr[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, Arr);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Arr);
            }
            catch (TimeoutException ex)
            {
                throw new COMException((ex.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw new COMException((ex.GetType().FullName + ex.Message));
            }
        }

        /// <summary>
        /// Never reconnects. A communication error is reported with only its own message, and
        /// without the type name.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException((ex.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw new COMException((ex.GetType().FullName + ex.Message));
            }
        }

        /// <summary>
        /// Retries once after a communication error only. The retry's exceptions are not wrapped.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException((ex.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw new COMException((ex.GetType().FullName + ex.Message));
            }
        }

        /// <summary>
        /// Takes no arguments and follows the same retry-on-communication-error pattern as
        /// AS_GetParams.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException((ex.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw new COMException((ex.GetType().FullName + ex.Message));
            }
        }

        /// <summary>
        /// Retries once after reconnecting on both communication and timeout errors, using the same
        /// normalized arguments.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as "" instead.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // Turning DBNull into "" makes the next check wrap it, so DBNull ends up sent as [""].
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] Arr;
            // An array is passed through unchanged. Any scalar is wrapped, so 5 is sent as [5].
            if (Params is object[] && !(Params is DBNull))
            {
                Arr = (object[])Params;
            }
            else
            {
                Arr = new object[1];
                Arr[0] = Params;
            }

            try
            {
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Arr, ref OwnerData);
                // Values the service writes back into Arr are not copied to Params. On success,
                // Params returns to the caller as "".
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Arr, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Arr, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException((ex.GetType().FullName + ex.Message));
            }
        }

        /// <summary>
        /// Passes Row through without conversion, and retries only after a communication error.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException((ex.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw new COMException((ex.GetType().FullName + ex.Message));
            }
        }

        /// <summary>
        /// The cast is inside the try block, so a non-array argument comes back as a wrapped
        /// InvalidCastException.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException((ex.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException ex)
            {
                throw new COMException((ex.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw new COMException((ex.GetType().FullName + "  " + ex.Message));
            }
        }

        /// <summary>
        /// The out argument is only assigned on success. Every catch throws, so the caller never
        /// sees it unassigned.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out var _pDataOUT);
                pDataOUT = _pDataOUT;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException((ex.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException ex)
            {
                throw new COMException((ex.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw new COMException((ex.GetType().FullName + "  " + ex.Message));
            }
        }

        /// <summary>
        /// Has no reconnect path. Connection and timeout errors are reported with Message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException((ex.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException ex)
            {
                throw new COMException((ex.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw new COMException((ex.GetType().FullName + "  " + ex.Message));
            }
        }

        /// <summary>
        /// Reconnects and retries once on both communication and timeout errors. The cast to
        /// object[] is repeated on the retry.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] _pDataOUT;
            int result;
            try
            {
                result = com.EjecutarSQL((object[])pDataIN, out _pDataOUT, out pStError);
                // The object[] is widened to object so it marshals to COM as a variant array.
                pDataOUT = _pDataOUT;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                result = com.EjecutarSQL((object[])pDataIN, out _pDataOUT, out pStError);
                pDataOUT = _pDataOUT;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                result = com.EjecutarSQL((object[])pDataIN, out _pDataOUT, out pStError);
                pDataOUT = _pDataOUT;
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException((ex.GetType().FullName + "  " + ex.Message));
            }
        }

        /// <summary>
        /// Has no reconnect path. The input must be an object[], or the general catch wraps the
        /// cast failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException((ex.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException ex)
            {
                throw new COMException((ex.GetType().FullName + "  " + Message));
            }
            catch (Exception ex)
            {
                throw new COMException((ex.GetType().FullName + "  " + ex.Message));
            }
        }

        /// <summary>
        /// Has no reconnect path. A DBNull input is sent as [""], and any other value must already
        /// be an object[].
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] Arr;
            if (pDataIN is DBNull)
            {
                Arr = new object[1];
                Arr[0] = "";
            }
            else
            {
                Arr = (object[])pDataIN;
            }

            try
            {
                var result = com.Generic(Arr, out var _pDataOUT);
                pDataOUT = _pDataOUT;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException((ex.GetType().FullName + Message));
            }
            catch (TimeoutException ex)
            {
                throw new COMException((ex.GetType().FullName + Message));
            }
            catch (Exception ex)
            {
                throw new COMException((ex.GetType().FullName + ex.Message));
            }
        }

        /// <summary>
        /// Relies on Set_Appserver and ProgramLogin having both run at least once, since it replays
        /// their saved arguments.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // Only a return value of 1 counts as failure here. If the re-login hits a connection
            // or timeout error, ProgramLogin returns 0, so no exception is thrown and the caller
            // goes on to its retry.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Unlike the other methods, connection and timeout failures here do not throw. They return
        /// 0 and put the exception text in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                var result = com.ProgramLogin((object[])p_data_in, out var _p_data_out, out p_txtError);
                p_data_out = _p_data_out;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Sets p_data_out to a boxed 0, because out parameters must be assigned before
                // returning.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Calling this again replaces com with a new channel and does not close the previous one.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // Each call creates a new ServiceWrapper and keeps only its Channel.
            var Factory = new KactusDiscovery.ServiceWrapper<IKNmSapcoWCF>(valueA, valueB);
            com = Factory.Channel;
        }

        /// <summary>
        /// Does nothing if Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if(com != null)
            {
                var channel = (IClientChannel)com;
                // A WCF channel in the Faulted state throws if closed, so it must be aborted
                // instead.
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
    }
}
