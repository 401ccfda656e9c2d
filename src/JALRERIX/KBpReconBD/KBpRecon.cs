/*
 * Exposes a COM-visible adapter that implements Midas.IAppServer and IKBpRecon by forwarding every
 * call to a sessionful WCF channel held in com. Set_Appserver must run first: it records host and
 * port and builds the channel, and com stays null until then. ProgramLogin remembers its input so
 * that InicializaServer can rebuild the channel and replay the login. Several methods do this once
 * after a CommunicationException and then repeat the call. COM variants are reshaped into the
 * object arrays the service contract expects, and WCF exceptions are rethrown as COMException.
 * Dispose closes the channel, or aborts it if faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Timers;
using KactusDiscovery;

namespace KBpReconBD
{
    #region Interfaz
    /// <summary>
    /// COM interface for the operations beyond Midas.IAppServer; every member is forwarded
    /// one-to-one to the WCF contract of the same name.
    /// </summary>
    [ComVisible(true)]
    [Guid("CB7A22A2-A1CD-4DED-896A-5899EDCB973F")]
    public interface IKBpRecon
    {
        /// <summary>
        /// Must be called before any other member, because it is the only place the channel is
        /// created.
        /// </summary>
        void Set_Appserver(string host, string port);
        /// <summary>
        /// Returns 1 with p_txtError filled when the service cannot be reached; other failures
        /// surface as COMException.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    #endregion Interfaz

    /// <summary>
    /// Single COM object per client session: the WCF contract requires a session, so all calls on
    /// one instance share one channel and its server-side state.
    /// </summary>
    [ComVisible(true)]
    [Guid("5423E3FC-0D60-4CD4-8A71-30964005590A")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KBpReconBD.KBpRecon")]
    public class KBpRecon : Midas.IAppServer, IKBpRecon, IDisposable
    {
        /// <summary>
        /// Text appended to the exception type name when a call times out or, in several methods,
        /// when communication fails, telling the user to log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs; replaced whenever InicializaServer reconnects.
        /// </summary>
        ServiceReference.IKBpReconWCF com;
        /// <summary>
        /// Last input passed to ProgramLogin, replayed by InicializaServer after a reconnect.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the replayed login's outputs; only g_Txterror is read, to build the exception
        /// text when the replay fails.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Kept so InicializaServer can rebuild the channel with the same endpoint after a
        /// communication failure.
        /// </summary>
        string g_host;
        string g_port;

        public KBpRecon() { }      
        /// <summary>
        /// Reconnects by creating a fresh channel and logging in again with the saved input. A
        /// login result of 1 becomes a COMException carrying the server's error text, so the
        /// caller's retry never runs on an unauthenticated channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);

        }

        /// <summary>
        /// A null result from the service is returned as DBNull.Value so the COM caller always
        /// receives a variant rather than a null reference.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object lobject = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lobject == null)
                    return DBNull.Value;

                return lobject;

            }
            catch (FaultException err)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // ahead of the CommunicationException one, or server faults would trigger a
                // reconnect and retry.
                throw new COMException(err.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the call exactly once; the repeat is outside the try, so
                // a second failure is not translated.
                InicializaServer();
                object lobject = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lobject == null)
                    return DBNull.Value;

                return lobject;
            }
            catch (TimeoutException err)
            {
                // No separator is inserted, so the text reads as "System.TimeoutException"
                // followed directly by Message.
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        /// <summary>
        /// Normalizes COM inputs before calling the service. A null CommandText becomes "". Params
        /// DBNull becomes "" and is then wrapped as {""}, a scalar such as 5 becomes {5}, and an
        /// object[] passes through unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            if (Params is DBNull)
                Params = "";

            object[] lParams;
            if (Params is object[])
                lParams = (object[])Params;
            else
            {
                lParams = new object[1];
                lParams[0] = Params;
            }

            try
            {
                object lobject = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData);
                // Params is reset to "" after the call, so any values the service writes back into
                // lParams are not returned to the COM caller.
                Params = "";
                return lobject;
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object lobject = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData);
                Params = "";
                return lobject;
            }
            catch (TimeoutException)
            {
                // Unlike the other methods, a timeout here also triggers a reconnect and one retry
                // instead of the session-expired error.
                InicializaServer();
                object lobject = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData);
                Params = "";
                return lobject;
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] DataRequest;
            // Any non-DBNull Data must already be an object[]; the cast runs before the try, so a
            // wrong type reaches the caller as InvalidCastException.
            if (!(Data is DBNull))
                DataRequest = (object[])Data;
            else
            {
                DataRequest = new object[1];
                DataRequest[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, DataRequest);
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, DataRequest);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        /// <summary>
        /// Takes no arguments, so there is nothing to reshape; only the exception translation and
        /// one retry after reconnect apply.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference, so values the service writes into it reach the COM
        /// caller, including after a retry.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, a communication failure here is reported as a COMException
        /// with no reconnect or retry.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new COMException(err.Message);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        /// <summary>
        /// The input is stored before the call, so even a failed login becomes the one
        /// InicializaServer replays. p_data_in must be an object[]; the cast is inside the try, so
        /// a wrong type becomes a COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] p_data_out2;
                int result = com.ProgramLogin((object[])p_data_in, out p_data_out2, out p_txtError);
                p_data_out = p_data_out2;
                return result;
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                // Communication and timeout failures are reported through the return code rather
                // than thrown, which lets InicializaServer turn them into its own COMException
                // with this text.
                p_data_out = 0;
                p_txtError = err.Message;
                return 1;
            }
            catch (TimeoutException err)
            {
                p_data_out = 0;
                p_txtError = err.Message;
                return 1;
            }
            catch (Exception err)
            {
                throw new COMException(err.Message);
            }
        }

        /// <summary>
        /// A DBNull input is sent as {""}; any other input must be an object[]. Communication
        /// failures give the session-expired text and do not reconnect.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataIN2;
            if (pDataIN is DBNull)
            {
                pDataIN2 = new object[1];
                pDataIN2[0] = "";
            }
            else
                pDataIN2 = (object[])pDataIN;

            try
            {
                object[] pDataOUT2;
                int result = com.Generic(pDataIN2, out pDataOUT2);
                pDataOUT = pDataOUT2;
                return result;
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        /// <summary>
        /// From here on, the type name and message are joined with two spaces, for example
        /// "System.TimeoutException  " followed by Message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Communication failures are reported, not retried, so the caller must log in
                // again to rebuild the session.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        /// <summary>
        /// The cast of pArrPrograma is inside the try, so a non-array argument is rethrown as
        /// COMException prefixed with InvalidCastException's type name.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOUT2;


                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUT2);
                
                pDataOUT=pDataOUT2;
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " +err.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged; pDataIN must be an object[] for the cast
        /// to succeed.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " +err.Message);
            }
        }
        
        /// <summary>
        /// Same translation as GenerarRMT; no reconnect, so an expired session surfaces as the
        /// session-expired message.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }
        
        /// <summary>
        /// The only custom operation that reconnects and retries once after a
        /// CommunicationException; the input cast is repeated on the retry.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataOUT2;
                int result = com.EjecutarSQL((object[])pDataIN, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;
                return result;
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] pDataOUT2;
                int result = com.EjecutarSQL((object[])pDataIN, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;
                return result;
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        } 

        /// <summary>
        /// Stores the endpoint for later reconnects and replaces com with a new channel built by
        /// ServiceWrapper for that host and port.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            com = new ServiceWrapper<ServiceReference.IKBpReconWCF>(host,port).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closing a faulted WCF channel throws, so a faulted channel is aborted instead; otherwise
        /// Close ends the session gracefully.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // The channel object is cast to IClientChannel to read its state, which WCF client
                // channels implement.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
