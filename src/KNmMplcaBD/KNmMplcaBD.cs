/*
 * Adapts a session-based WCF service for COM clients. KNmMplca implements IKNmMplca and
 * Midas.IAppServer by passing each call to the channel held in com, and turns COM-style arguments
 * such as DBNull or single values into the object[] shapes the contract expects. Callers must call
 * Set_Appserver first to create the channel, then ProgramLogin, whose input is kept for
 * reconnecting. Failures caught around a forwarded call are rethrown as COMException, except where
 * ProgramLogin returns 0 and where a method reconnects through InicializaServer and repeats the
 * call once. Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmMplcaBD.ServiceReference;
using KactusDiscovery;

namespace KNmMplcaBD
{
    /// <summary>
    /// AutoDual exposes the class members to early- and late-bound COM clients, and the ProgId lets
    /// them create the object by name; the GUIDs fix its COM identity, so changing them gives the
    /// class a new identity.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("B43C9A34-AC38-407C-A79C-AA2086FBFBC7")]
    [ProgId("KNmMplcaBD.KNmMplca")]
    public class KNmMplca : IKNmMplca, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the remote service, null until Set_Appserver runs; a call forwarded before
        /// that fails with a NullReferenceException, which the catch-all clauses turn into a
        /// COMException.
        /// </summary>
        private IAppServerWcf com = null;
        /// <summary>
        /// Text sent to COM callers when a timeout or connection failure is not retried; it says
        /// the inactivity time was exceeded and asks the user to log in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Host, port and login input stored by Set_Appserver and ProgramLogin, so InicializaServer
        /// can rebuild the session without the caller; g_data_out and g_Txterror only receive the
        /// results of that reconnect login.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        private string g_host;
        private string g_puerto;

        public KNmMplca()
        {
        }

        /// <summary>
        /// Reconnects after a channel failure by building a new channel from the stored host and
        /// port and then replaying the last login. The contract requires a session, so the new
        /// channel needs its own login before other calls. A login result of 1 aborts with the
        /// server's error text; the connection-failure branches of ProgramLogin return 0, so they
        /// do not abort here and the caller's retry still runs.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) throw new System.Runtime.InteropServices.COMException(g_Txterror);

        }

        /// <summary>
        /// Stores the endpoint for later reconnects and replaces com with a new channel taken from
        /// ServiceWrapper.
        /// </summary>
        public void Set_Appserver(string pStHost, string pStPuerto)
        {
            g_host = pStHost;
            g_puerto = pStPuerto;
            com = new ServiceWrapper<KNmMplcaBD.ServiceReference.IAppServerWcf>(pStHost, pStPuerto).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region AppServer_Methods
        /// <summary>
        /// Catch order for the retrying methods: FaultException, a server-side error, is caught
        /// before its base CommunicationException so it is reported, not retried; a
        /// CommunicationException or TimeoutException leads to InicializaServer and one repeat of
        /// the call. An exception thrown inside those catch blocks is not caught by the sibling
        /// clauses, so a failed retry reaches the COM caller unwrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) 
        {
            try
            {
                object lo_return = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value so the COM caller receives a null variant.
                if (lo_return == null) return DBNull.Value;
                return lo_return;
            } 
            catch(FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException )
            {
                InicializaServer();
                object lo_return = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lo_return == null) return DBNull.Value;
                return lo_return;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object lo_return = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lo_return == null) return DBNull.Value;
                return lo_return;
            }
            catch (Exception ex)
            {
                // Unexpected errors carry the exception type name followed directly by its message
                // with no separator, so an InvalidCastException reads as its full type name run
                // straight into the message text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The contract takes an array, so the COM arguments are normalized first: a null
            // CommandText becomes empty, DBNull Params becomes an empty string, and any non-array
            // value is wrapped in a one-element array. Example: Params = DBNull gives Params_loc =
            // {""}, Params = 7 gives {7}, and an object[] is passed unchanged.
            if (CommandText == null) CommandText = "";
            if ((Params is System.DBNull))
                Params = "";
            object[] Params_loc;
            if ((Params is object[] && !(Params is System.DBNull)))
                Params_loc = (object[])Params;
            else
            {
                Params_loc = new object[1];
                Params_loc[0] = Params;
            }
            try
            {
                object lo_return;
                lo_return = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_loc, ref OwnerData);
                // The caller's Params is set to an empty string, so it does not receive whatever
                // the server wrote back through the ref array.
                Params = "";
                return lo_return;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException )
            {
                InicializaServer();
                object lo_return;
                lo_return = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_loc, ref OwnerData);
                Params = "";
                return lo_return;
            }
            catch (TimeoutException )
            {
                InicializaServer();
                object lo_return;
                lo_return = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_loc, ref OwnerData);
                Params = "";
                return lo_return;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Non-DBNull Data must already be an object[]; the cast runs before the try, so
            // another type escapes as InvalidCastException and not as COMException. DBNull becomes
            // the one-element array {""}.
            object[] DataParam;
            if (!(Data is System.DBNull))
                DataParam = (object[])Data;
            else
            {
                DataParam = new object[1];
                DataParam[0] = "";
            }
            try
            {
                return  com.AS_DataRequest(ProviderName, DataParam);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException )
            {
                InicializaServer();
                return  com.AS_DataRequest(ProviderName, DataParam);
            }
            catch (TimeoutException ex)
            {
                // A timeout is not retried here, unlike in AS_ApplyUpdates; the caller gets the
                // exception type name followed by the inactivity text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Like AS_DataRequest, AS_GetParams and AS_RowRequest, this reconnects only on
        /// CommunicationException; timeouts are reported at once with the inactivity text.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException )
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException )
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName+Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is forwarded as given; unlike Data in AS_DataRequest it is not normalized to an
        /// array.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData) ;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException )
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// No reconnect here: communication failures and timeouts are both reported at once, the
        /// timeout with the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion


        /// <summary>
        /// Logs in on the current channel. The input is stored before the call so InicializaServer
        /// can replay it even when this call fails. It must be an object[]; another type ends in
        /// the catch-all as a COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                System.Object[] lo_data_out;
                int lin_rtn = com.ProgramLogin((System.Object[])p_data_in, out lo_data_out, out p_txtError);
                p_data_out = lo_data_out;

                return lin_rtn;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // On a connection failure or timeout the result is 0, with a boxed 0 in p_data_out
                // and the exception text in p_txtError, so the caller gets no exception;
                // InicializaServer treats only 1 as failure.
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
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            System.Object[] lo_data_in;
            // Same DBNull handling as AS_DataRequest: DBNull becomes {""}, and any other value
            // must be an object[], cast before the try.
            if (pDataIN is System.DBNull)
            {
                lo_data_in = new System.Object[1];
                lo_data_in[0] = "";
            }
            else
                lo_data_in = (System.Object[])pDataIN;
            try
            {
                System.Object[] lo_data_out;
                int lin_rtn = com.Generic(lo_data_in, out lo_data_out);
                pDataOUT = lo_data_out;

                return lin_rtn;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No reconnect; connection failures and timeouts both report the inactivity text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException( ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time. Like the methods after it, except EjecutarSQL, it
        /// never reconnects and reports connection failures and timeouts as the type name, two
        /// spaces and the inactivity text.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +  "  " + Message);
            }
            catch (TimeoutException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,
                out object pDataOUT)
        {
            try
            {
                System.Object[] lo_data_out;
                // The object[] cast is inside the try, so a wrong argument type reaches the caller
                // as a COMException naming InvalidCastException; GenerarRMT and AsignaEmpresa
                // behave the same.
                this.com.BuscarPathProgramaArreglo((System.Object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out lo_data_out);
                pDataOUT = lo_data_out;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((System.Object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Passes the input array to the server and returns nothing; failures are wrapped in the
        /// same way as GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((System.Object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Reconnects after a connection failure or timeout, like AS_ApplyUpdates. The repeat casts
        /// the same pDataIN again, and any failure in it propagates unwrapped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                System.Object[] lo_data_out;
                int lin_rtn = com.EjecutarSQL((System.Object[])pDataIN, out lo_data_out, out pStError);
                pDataOUT = lo_data_out;

                return lin_rtn;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                System.Object[] lo_data_out;
                int lin_rtn = com.EjecutarSQL((System.Object[])pDataIN, out lo_data_out, out pStError);
                pDataOUT = lo_data_out;

                return lin_rtn;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                System.Object[] lo_data_out;
                int lin_rtn = com.EjecutarSQL((System.Object[])pDataIN, out lo_data_out, out pStError);
                pDataOUT = lo_data_out;

                return lin_rtn;

            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        /// <summary>
        /// A faulted channel is aborted because closing a faulted WCF channel throws; a channel in
        /// any other state is closed normally. The casts assume the object from ServiceWrapper's
        /// Channel also implements IClientChannel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)this.com).Abort();
                }
                else
                {
                    ((IClientChannel)this.com).Close();
                }
        }
    }
}
