namespace KBiHmodaBD
{
    using System;
    using System.Runtime.InteropServices;
    using Midas;
    /// <summary>
    /// Implementando la Clase como Interfaz
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("58B5FB55-3A11-4F64-8520-A5457D5BD2A8")]
    [ProgId("KBiHmodaBD.KBiHmoda")]
    public class KBiHmoda : IDataBridge, IAppServer, IDisposable
    {
        /// <summary>
        /// Set only by Set_Appserver; every call below goes through this channel, so Set_Appserver
        /// must run before any other member or the call fails with a null reference wrapped as a
        /// COMException.
        /// </summary>
        private ServiceReference.IKBiHmodaWCF com;            
        /// <summary>
        /// Kept from the last ProgramLogin call so InicializaServer can log in again with the same
        /// data after a reconnect.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Together with g_port, the arguments last passed to Set_Appserver, replayed by
        /// InicializaServer to build a new channel.
        /// </summary>
        private string g_host;
        private string g_port;

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object oResult;

            try
            {
                oResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result goes back to the COM caller as DBNull.Value, so the client gets an
                // empty variant rather than nothing.
                if (oResult == null)
                    return DBNull.Value;
                else
                    return oResult;
            }
            catch (System.ServiceModel.FaultException es)
            {
                // A fault raised by the service is passed on with its own text only, and there is
                // no retry because the server answered.
                throw new COMException(es.Message);
            }
            catch (System.ServiceModel.CommunicationException es)
            {
                // The connection dropped: rebuild the channel and log in again, but do not send the
                // delta again, because the first call may have reached the server and been applied.
                InicializaServer();

                throw new COMException(es.Message);
            }
            catch (TimeoutException es)
            {
                // Timeouts get the same reconnect, without sending the delta again.
                InicializaServer();

                throw new COMException(es.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                // The exception type name comes first with no separator, so the client can tell
                // transport or cast errors from service faults.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object oResult;

            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            // DBNull from the client becomes an empty string, which the next step wraps in a
            // one-element array.
            if (Params is DBNull)
                Params = "";

            object[] aParams;
            // The service takes object[] only, so a single value is wrapped as a one-element
            // array. For example, 5 becomes { 5 }.
            if (Params is object[] && !(Params is DBNull))
                aParams = (object[])Params;
            else
            {
                aParams = new object[1];
                aParams[0] = Params;
            }
            
            try
            {
                oResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                // The client's Params is always reset to an empty string after a successful call;
                // whatever the service returned through aParams is not handed back.
                Params = "";
                return oResult;
            }
            catch (System.ServiceModel.FaultException es)
            {
                throw new COMException(es.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The retry sends aParams again, and the failed call may already have changed it
                // through ref.
                InicializaServer();

                oResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = "";
                return oResult;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                oResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = "";
                return oResult;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] aData;

            // Any value other than DBNull must already be object[]; anything else throws
            // InvalidCastException here, before the try block, so it is not turned into a
            // COMException.
            if (!(Data is DBNull))
                aData = (object[])Data;
            else
            {
                aData = new object[1];
                aData[0] = "";
            }


            try
            {
                return com.AS_DataRequest(ProviderName, aData);
            }
            catch (System.ServiceModel.FaultException es)
            {
                throw new COMException(es.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                return com.AS_DataRequest(ProviderName, aData);
            }
            catch (TimeoutException es)
            {
                // Unlike AS_GetRecords, a timeout here is not retried; the caller gets the type
                // name followed by InactivityMessage.
                throw new COMException(es.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException es)
            {
                throw new COMException(es.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (TimeoutException es)
            {
                throw new COMException(es.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException es)
            {
                throw new COMException(es.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException es)
            {
                throw new COMException(es.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException es)
            {
                throw new COMException(es.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException es)
            {
                throw new COMException(es.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Execute is never retried: a dropped connection or a timeout goes straight back
                // to the caller as a COMException.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException es)
            {
                throw new COMException(es.Message);
            }
            catch (System.ServiceModel.CommunicationException es)
            {
                throw new COMException(es.Message);
            }
            catch (TimeoutException es)
            {
                throw new COMException(es.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Message shown to the user when a timeout or dropped connection is reported without a
        /// retry.
        /// </summary>
        private string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KBiHmoda() { }

        #region Inicializador del Servidor     
        /// <summary>
        /// Both steps repeat the caller's earlier setup, so Set_Appserver and ProgramLogin must
        /// each have run at least once before a retry can work.
        /// </summary>
        private void InicializaServer()
        {   
            Set_Appserver(g_host, g_port);

            // A result of 1 counts as a failed login and is raised with the service's error text.
            // A communication error inside ProgramLogin returns 0, so the retry still goes ahead.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror); 
            } 
           
        }
        #endregion

        #region Inicializador del Channel
        /// <summary>
        /// The endpoint values are kept before the channel is built, so a later reconnect uses the
        /// same ones. Each call aborts the previous channel before replacing com.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            if (com != null)
                ((System.ServiceModel.IClientChannel)com).Abort();

            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKBiHmodaWCF>(host, port).Channel;
            ((System.ServiceModel.IClientChannel)com).Faulted += OnChannelFaulted;

        }
        private void OnChannelFaulted(object sender, EventArgs e) { }
        #endregion

        #region Dispose
        public void Dispose()
        {            
            if (com != null)
            {
                // A faulted WCF channel must be aborted, because Close on it throws; a channel in
                // any other state is closed normally.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)com).Close();
                }
            }
        }
        #endregion 

        #region Se ejecutan por demanda
		
		public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The login data is saved before the cast, so a later reconnect replays it. Input
                // that is not object[] ends in the general catch below as a COMException.
                g_data_in = p_data_in;
                object[] i_arrParams = (object[])p_data_in;
                object[] arrOutParams;
                int intResult = com.ProgramLogin(i_arrParams, out arrOutParams, out p_txtError);
               
                p_data_out = arrOutParams;
                return intResult;
            }
            catch (System.ServiceModel.FaultException es)
            {
                throw new COMException(es.Message);
            }
            catch (System.ServiceModel.CommunicationException es)
            {
                // Transport failures do not throw here. They return 0 with the message in
                // p_txtError, so callers must check p_txtError as well as the result.
                p_data_out = 0;
                p_txtError = es.Message;
                return 0;
            }
            catch (TimeoutException es)
            {
                p_data_out = 0;
                p_txtError = es.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        } 
		
		
		public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] i_arrParams;
            // DBNull is sent as { "" }, because the service needs an array.
            if (pDataIN is DBNull)
            {
                i_arrParams = new object[1];
                i_arrParams[0] = "";
            }
            else
                i_arrParams = (object[])pDataIN;

            try
            {

                object[] arrOutParams;
                int intResult = com.Generic(i_arrParams, out arrOutParams);

                pDataOUT = arrOutParams;
                return intResult;
            }
            catch (System.ServiceModel.FaultException es)
            {
                throw new COMException(es.Message);
            }
            catch (System.ServiceModel.CommunicationException es)
            {
                // Generic is never retried; a lost connection is reported as the inactivity
                // message.
                throw new COMException(es.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException es)
            {
                throw new COMException(es.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        } 

		
		public DateTime BuscarFechaServidor()
        {
            try
            {

                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException es)
            {
                throw new COMException(es.Message);
            }
            catch (System.ServiceModel.CommunicationException es)
            {
                throw new COMException(es.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException es)
            {
                throw new COMException(es.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        } 

		
		public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }            
            catch (System.ServiceModel.FaultException es)
            {
                throw new COMException(es.Message);
            }
            catch (System.ServiceModel.CommunicationException es)
            {
                throw new COMException(es.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException es)
            {
                throw new COMException(es.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        } 

		
		public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] i_arrPrograma = (object[])pArrPrograma;
                              
                object[] arrOutParams;
                com.BuscarPathProgramaArreglo(i_arrPrograma, pStParams, pStTipUsua, pStCodUsua, out arrOutParams);
                                
                pDataOUT = arrOutParams;
            }
            catch (System.ServiceModel.FaultException es)
            {
                throw new COMException(es.Message);
            }
            catch (System.ServiceModel.CommunicationException es)
            {
                throw new COMException(es.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException es)
            {
                throw new COMException(es.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        } 

		
		public int GenerarRMT(object pDataIN)
        {
            try
            {
                // A cast failure on a value that is not object[] is caught below and reported with
                // its type name.
                object[] i_arrParams = (object[])pDataIN;             

                return com.GenerarRMT(i_arrParams);
            }
            catch (System.ServiceModel.FaultException es)
            {
                throw new COMException(es.Message);
            }
            catch (System.ServiceModel.CommunicationException es)
            {
                throw new COMException(es.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException es)
            {
                throw new COMException(es.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        } 

		
		public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] i_arrParams = (object[])pDataIN;
                com.AsignaEmpresa(i_arrParams);

            }
            catch (System.ServiceModel.FaultException es)
            {
                throw new COMException(es.Message);
            }
            catch (System.ServiceModel.CommunicationException es)
            {
                throw new COMException(es.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException es)
            {
                throw new COMException(es.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

            public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] i_arrParams = (object[])pDataIN;

                object[] arrOutParams;
                int intResult = com.EjecutarSQL(i_arrParams, out arrOutParams, out pStError);

                pDataOUT = arrOutParams;
                return intResult;
            }
            catch (System.ServiceModel.FaultException es)
            {
                throw new COMException(es.Message);
            }
            catch (System.ServiceModel.CommunicationException es)
            {
                // The channel is rebuilt and the login replayed, but the statement is not run again,
                // because the first call may have reached the server and changed data.
                InicializaServer();

                throw new COMException(es.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException es)
            {
                InicializaServer();

                throw new COMException(es.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        } 

		#endregion
		
    }
}
