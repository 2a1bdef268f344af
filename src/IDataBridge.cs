namespace KBiHmodaBD
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Interfaz para los procedimientos que se ejecutan por demanda
    /// </summary>
    [ComVisible(true)]
    [Guid("9C855747-2AFF-4B79-8BA7-805A7710E5A1")]
    public interface IDataBridge
    {
        #region Se ejecutan por demanda 

        /// <summary>
        /// Must be called first: it builds the service channel, and the values are kept so the
        /// bridge can reconnect on its own.
        /// </summary>
        void Set_Appserver(string host, string port);
		
		/// <summary>
		/// Call after Set_Appserver. Its input is kept and replayed each time the bridge
		/// reconnects.
		/// </summary>
		int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
		
		int Generic(object pDataIN, out object pDataOUT);
		
		DateTime BuscarFechaServidor();
		
		void ActualizarSalidas(string pStCodProg);
		
		void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
		
		int GenerarRMT(object pDataIN);
		
		void AsignaEmpresa(object pDataIN);

		int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
		
		#endregion

    }
}
