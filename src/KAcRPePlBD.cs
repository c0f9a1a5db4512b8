/*
 * Exposes a COM-visible application server object whose methods forward each call to a WCF channel
 * held in com, turning service failures into COMException for COM clients. Set_Appserver must run
 * first: it records the server and service names and builds the channel. ProgramLogin stores its
 * input so that InicializaServer can rebuild the channel and send the same login again after a
 * connection failure. Some methods turn DBNull or single COM values into the object[] arrays the
 * WCF contract expects. On CommunicationException several methods reconnect and retry once, and a
 * few also retry on TimeoutException; Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using KAcRPePlBD.ServiceReference;
using KactusDiscovery;
using System.ServiceModel;

namespace KAcRPePlBD
{
    /// <summary>
    /// COM contract for the custom operations; the fixed Guid gives registered clients a fixed
    /// interface identity.
    /// </summary>
    [ComVisible(true)]
    [System.Runtime.InteropServices.Guid("AB5804BE-F9D1-44E2-8B57-89234DAFC0EB")]
    public interface IKAcRPePl
    {
        /// <summary>
        /// Must be called before any other member, since it creates the channel that every other
        /// call uses.
        /// </summary>
        void Set_Appserver(string pStServidor, string pStServicio);

        /// <summary>
        /// Returns the service result; on a connection failure or timeout it returns 0 with the
        /// exception text in p_txtError instead of throwing.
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

    /// <summary>
    /// COM class registered under the ProgId below; AutoDual exposes a dual class interface, so
    /// both late-bound and early-bound COM callers can reach the IKAcRPePl and Midas.IAppServer
    /// members.
    /// </summary>
    [ComVisible(true)]
    [System.Runtime.InteropServices.Guid("EE8A479B-5232-4506-81B0-B9A72D0020E0")]
    [System.Runtime.InteropServices.ProgId("KAcRPePlBD.KAcRPePl")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KAcRPePl : IKAcRPePl, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy created by Set_Appserver and null until then, so a call made before it
        /// fails with NullReferenceException, which the general catch blocks wrap in COMException.
        /// </summary>
        private IKAcRPePlWCF com = null;
        /// <summary>
        /// Last login input, kept so InicializaServer can send the same login again on a new
        /// channel.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint names remembered by Set_Appserver for reconnection.
        /// </summary>
        string g_Servidor;
        string g_Servicio;
        /// <summary>
        /// Text appended to the exception type name for timeouts, and for communication failures in
        /// methods that do not retry; for example, a timeout in AS_GetProviderNames gives
        /// System.TimeoutException followed directly by this text.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        public KAcRPePl()
        {

        }

        /// <summary>
        /// Rebuilds the channel and sends the stored login again; the contract requires a session,
        /// so a new channel starts a new session. It relies on values stored by earlier
        /// Set_Appserver and ProgramLogin calls.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Servicio);

            // A connection failure during this login makes ProgramLogin return 0, so nothing is
            // thrown here and the caller's retry then runs on the new channel.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string pStServidor, string pStServicio)
        {
            g_Servidor = pStServidor;
            g_Servicio = pStServicio;

            // The proxy comes from the wrapper's Channel; Dispose later casts it to
            // IClientChannel.
            com = new ServiceWrapper<IKAcRPePlWCF>(pStServidor, pStServicio).Channel;

        }

        /// <summary>
        /// Forwards a delta to the service; a null result becomes DBNull.Value, so the COM caller
        /// receives a database null.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object _data;

            try
            {

                _data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors,out ErrorCount, ref OwnerData);

                if (_data == null)
                {
                    return System.DBNull.Value;
                }

                return _data;

            }
            catch (FaultException ex)
            {

                // FaultException must be caught before CommunicationException, from which it
                // derives, so that service-side faults are reported without a reconnect.
                throw new COMException(ex.Message);

            }
            catch (CommunicationException ex)
            {
                // Reconnect and retry once; this second call is outside any try, so a repeated
                // failure reaches the caller as the raw WCF exception.
                InicializaServer();

                _data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors,out ErrorCount, ref OwnerData);

                if (_data == null)
                {
                    return System.DBNull.Value;
                }

                return _data;

            }
            catch (System.TimeoutException ex)
            {

                // Unlike most methods here, a timeout also leads to a reconnect and a retry.
                InicializaServer();

                _data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (_data == null)
                {
                    return System.DBNull.Value;
                }

                return _data;
            }
            catch (System.Exception ex)
            {

                // Any other error becomes a COMException whose text is the full type name directly
                // followed by the message, with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);

            }
        }

        /// <summary>
        /// Prepares COM arguments before forwarding: a null CommandText becomes an empty string,
        /// and Params is wrapped into the object[] the contract expects.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {


            if (CommandText == null)
                CommandText = "";


            // A DBNull Params becomes an empty string, which the next step wraps as the
            // one-element array { "" }.
            if (Params is System.DBNull)
                Params = "";

            object[] arrParams;

            // An array is passed on as it is; any other value, such as the number 5, becomes { 5
            // }.
            if (Params is object[] && !(Params is System.DBNull))
                arrParams = (object[])Params;
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }

            object _data;

            try
            {

                _data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);

                // The caller's Params is reset to an empty string after the call; any array the
                // service returns through arrParams is not handed back.
                Params = "";

                return _data;

            }
            catch (FaultException ex)
            {

                throw new COMException(ex.Message);

            }
            catch (CommunicationException ex)
            {

                InicializaServer();

                _data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);

                Params = "";

                return _data;
            }
            catch (System.TimeoutException ex)
            {

                InicializaServer();

                _data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);

                Params = "";

                return _data;

            }
            catch (System.Exception ex)
            {

                throw new COMException(ex.GetType().FullName + ex.Message);

            }

        }

        /// <summary>
        /// A DBNull Data becomes { "" }; any other value is cast to object[] before the try, so a
        /// non-array argument throws InvalidCastException unwrapped.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] _data;

            if ((Data is DBNull) == false)
                _data = (object[])Data;
            else
            {
                _data = new object[] { "" };
            }

            try
            {

                return com.AS_DataRequest(ProviderName, _data);

            }
            catch (FaultException ex)
            {

                throw new COMException(ex.Message);

            }
            catch (CommunicationException ex)
            {

                InicializaServer();

                // Retries once after reconnecting; timeouts are not retried in this method.
                return com.AS_DataRequest(ProviderName, _data);

            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + Message);

            }
            catch (System.Exception ex)
            {

                throw new COMException(ex.GetType().FullName + ex.Message);

            }


        }

        /// <summary>
        /// Same reconnect-once handling on CommunicationException; timeouts are reported with the
        /// inactivity message.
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
            catch (CommunicationException ex)
            {

                InicializaServer();

                return com.AS_GetProviderNames();

            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + Message);

            }
            catch (System.Exception ex)
            {

                throw new COMException(ex.GetType().FullName + ex.Message);

            }


        }

        /// <summary>
        /// OwnerData is passed by reference, so values set by the service flow back to the COM
        /// caller, on the retry as well.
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
            catch (CommunicationException ex)
            {

                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + Message);

            }
            catch (System.Exception ex)
            {

                throw new COMException(ex.GetType().FullName + ex.Message);

            }

        }

        /// <summary>
        /// Same policy as AS_GetParams: reconnect and retry on CommunicationException, no retry on
        /// timeout.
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
            catch (CommunicationException ex)
            {


                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + Message);

            }
            catch (System.Exception ex)
            {

                throw new COMException(ex.GetType().FullName + ex.Message);


            }

        }

        /// <summary>
        /// Never reconnects: communication failures and timeouts both become COMException.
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
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {

                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Stores the input in g_data_in before the cast, so a later InicializaServer sends exactly
        /// what the caller passed.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            object[] a_data_in;
            object[] a_data_out;
            int WI_Resultado;
            try
            {
                g_data_in = p_data_in;

                a_data_in = (object[])p_data_in;

                WI_Resultado = com.ProgramLogin(a_data_in, out a_data_out, out p_txtError);

                p_data_out = a_data_out;

                return WI_Resultado;

            }
            catch (FaultException ex)
            {

                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Connection failures and timeouts do not throw; p_data_out is set to 0 and the
                // result is 0, so the caller must read p_txtError.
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
            catch (System.Exception ex)
            {

                throw new COMException(ex.Message);
            }

        }

        /// <summary>
        /// A DBNull input becomes { "" }; other input is cast outside the try, so a non-array
        /// throws InvalidCastException unwrapped. No failure in this method leads to a reconnect.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] a_data_in;

            if (pDataIN is DBNull)
            {
                a_data_in = new object[] { "" };
            }
            else
            {
                a_data_in = (object[])pDataIN;
            }




            try
            {
                object[] a_data_out;

                int result = com.Generic(a_data_in, out a_data_out);

                pDataOUT = a_data_out;

                return result;

            }
            catch (FaultException ex)
            {

                throw new COMException(ex.Message);

            }
            catch (CommunicationException ex)
            {

                // The exception type name comes directly before the inactivity message, with no
                // separator.
                throw new COMException(ex.GetType().FullName + Message);

            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + Message);

            }
            catch (System.Exception ex)
            {

                throw new COMException(ex.GetType().FullName + ex.Message);

            }

        }

        /// <summary>
        /// Returns the server's date and time; every failure becomes COMException, with two spaces
        /// between the type name and the text.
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

                throw new COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (System.Exception ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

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

                throw new COMException(ex.Message);

            }
            catch (CommunicationException ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        /// <summary>
        /// The cast sits inside the try, so a non-array pArrPrograma becomes a COMException naming
        /// InvalidCastException; the result array is returned through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] a_data = (object[])pArrPrograma;

                object[] _data;

                com.BuscarPathProgramaArreglo(a_data, pStParams, pStTipUsua, pStCodUsua, out _data);

                pDataOUT = _data;
            }
            catch (FaultException ex)
            {

                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (System.Exception ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }

        }

        /// <summary>
        /// Same cast-inside-try and no-retry handling as BuscarPathProgramaArreglo; the service's
        /// integer result is returned unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] a_data = (object[])pDataIN;

                return com.GenerarRMT(a_data);
            }
            catch (FaultException ex)
            {

                throw new COMException(ex.Message);

            }
            catch (CommunicationException ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        /// <summary>
        /// Same handling as GenerarRMT, but nothing is returned to the caller.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] a_data = (object[])pDataIN;

                com.AsignaEmpresa(a_data);
            }
            catch (FaultException ex)
            {

                throw new COMException(ex.Message);

            }
            catch (CommunicationException ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (System.TimeoutException ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (System.Exception ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }

        }

        /// <summary>
        /// Sends the input array to the service and returns its status, output array and error
        /// text; connection failures and timeouts lead to a reconnect and one retry.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] a_data;
            object[] _data;
            int wi_result;
            try
            {
                a_data = (object[])pDataIN;

                wi_result = com.EjecutarSQL(a_data, out _data, out pStError);

                pDataOUT = _data;

                return wi_result;
            }
            catch (FaultException ex)
            {

                throw new COMException(ex.Message);

            }
            catch (CommunicationException ex)
            {

                InicializaServer();

                // pDataIN is cast again because, under C# rules, a_data is not definitely assigned
                // inside the catch block.
                a_data = (object[])pDataIN;

                wi_result = com.EjecutarSQL(a_data, out _data, out pStError);

                pDataOUT = _data;

                return wi_result;
            }
            catch (System.TimeoutException ex)
            {

                InicializaServer();

                a_data = (object[])pDataIN;

                wi_result = com.EjecutarSQL(a_data, out _data, out pStError);

                pDataOUT = _data;

                return wi_result;
            }
            catch (System.Exception ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Releases the channel only if Set_Appserver created one.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel must be aborted because Close on it throws; otherwise Close
                // ends the session normally.
                if (((IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
    }
}
