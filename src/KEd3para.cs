/*
 * Implements a COM server object, with the Midas.IAppServer interface and IKEd3para, that passes
 * its calls on to a remote WCF service through one channel held in com. The caller first calls
 * Set_Appserver to build the channel from a host and port, then ProgramLogin, whose input is kept
 * so that InicializaServer can later rebuild the channel and log in again. Each wrapper converts
 * COM variants into the object[] shapes the WCF contract expects and turns WCF exceptions into
 * COMException. Some methods answer a dropped connection by reconnecting once and repeating the
 * call, while the rest report it with the fixed text in Message.
 */
using System;
using System.Collections.Generic;  // Para implementar lista dinamica
using System.ComponentModel;       // Para componentes
using System.Diagnostics;          // Para arrojar dialogos de mensaje y errores
using System.IO;                   // Para implementar archivos.
using System.Reflection;           // Para implementar assembly
using System.Runtime.InteropServices;  // Para exponer los componentes del assembly a COM, y poder ser invocados por los otros componentes
using System.Security.Cryptography;

using Microsoft.Win32;        // Para acceder al sistema operativo y sus librerias

using KactusDiscovery;        // Para Descubrimiento de Servicios WCF.
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
// Necesarias para el uso de WCF.
using Midas;                  // Para el comportamiento de un appserver.
namespace KEd3paraBD
{
	#region IKEd3para
	/// <summary>
	/// COM contract for the calls outside the MIDAS interface. COM clients identify it by this
	/// fixed GUID, so changing the GUID or the member order breaks clients compiled against it.
	/// Array arguments are typed object because COM hands them over as variants, and each
	/// implementation casts them to object[].
	/// </summary>
	[ComVisible(true)]
	[Guid("55C4CA12-9A6C-4FE0-B8A3-BE58C2569B62")]
    public interface IKEd3para
    {
        void Set_Appserver(String valueA, String valueB);
		
		int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
		
		int Generic(object pDataIN, out object pDataOUT);
		
		DateTime BuscarFechaServidor();
		
		void ActualizarSalidas(string pStCodProg);
		
		void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
		
		int GenerarRMT(object pDataIN);
		
		void AsignaEmpresa(object pDataIN);
		
		int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
	#endregion IKEd3para

	#region KEd3para
	/// <summary>
	/// AutoDual exposes the public members to both early-bound and late-bound COM clients, and the
	/// ProgId lets a client create the object by name.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("CE9BD52A-01E6-4772-B571-62AF3C232EC8")]
	[ProgId("KEd3paraBD.KEd3para")]
	[ComVisible(true)]
    public class KEd3para : Midas.IAppServer, IKEd3para, IDisposable
    {
        private KEd3paraBD.ServiceReference.IKEd3paraWCF com; // Channel of WCF:  Configuración definida en el archivo app.config.
        /// <summary>
        /// Suffix for the COMException raised on time-outs and lost connections. It is joined to
        /// the exception's type name with no separator in some methods and after two spaces in
        /// others, so the client sees this text instead of the WCF detail.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente"; //No tocar esto

        /// <summary>
        /// Login payload from the last ProgramLogin call, which InicializaServer replays after a
        /// reconnect. It stays null until ProgramLogin has run.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These only receive the outputs of the login replayed in InicializaServer.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Holds the error text from the replayed login, which becomes the COMException message
        /// when that login returns 1.
        /// </summary>
        private string g_Txterror;

        /// <summary>
        /// Host and port from the last Set_Appserver call, which InicializaServer reuses to rebuild
        /// the channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// COM needs a public parameterless constructor, and no channel exists yet. Set_Appserver
        /// must be called first; otherwise any call on com fails with NullReferenceException, which
        /// the handlers report as COMException.
        /// </summary>
        public KEd3para()
        {
        }

        /// <summary>
        /// Reconnects and logs in again: Set_Appserver aborts the current channel and builds a new
        /// one from the saved host and port, then ProgramLogin replays the saved payload. A result
        /// of 1 is raised as a COMException with the server's error text. ProgramLogin returns 0 on
        /// lost connections and time-outs, so those cases pass through here and the caller's
        /// repeated call meets the error instead.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // The login has to run after the channel is rebuilt, because the contract requires a
            // session and the new channel starts a new one.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }

        }

        /// <summary>
        /// Sends a MIDAS delta to the service. A lost connection leads to one reconnect and one
        /// resend, while a time-out reconnects but still reports the error.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // Appserver para registrar cambios a la base de datos.
                object retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop marshals as a null variant
                // instead of an empty one.
                return (retorno == null) ? DBNull.Value : retorno;

            }
            // Errores predefinidos.
            catch (FaultException e)
            {
                // FaultException is caught before CommunicationException because it derives from
                // it. In the opposite order, service faults would fall into the reconnect branch.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Any exception from the repeated call is not caught by this try's other handlers
                // and reaches the caller unconverted.
                InicializaServer();
                object retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (retorno == null) ? DBNull.Value : retorno;
            }
            catch (TimeoutException e)
            {
                // The server may have applied the delta already: reconnect, but do not send it again.
                InicializaServer();
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // Any other exception, such as one caused by a missing channel, keeps its type
                // name in front of its message.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Reads records for a provider. CommandText and Params arrive from COM in forms the
        /// contract does not take, so they are normalised first. Both a lost connection and a
        /// time-out then lead to one reconnect and one repeated call.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }

            if (Params is System.DBNull)
            {
                Params = "";
            }
            // The contract takes ref object[], so a non-array value is wrapped in a one-element
            // array. For example, Params = 5 goes out as {5}, and DBNull, turned into "" above,
            // goes out as {""}.
            object[] Params_In;
            if (Params is object[])
            {
                Params_In = (object[])Params;
            }
            else
            {
                Params_In = new object[1];
                Params_In[0] = Params;
            }
            try
            {
                // Appserver para obtener los datos de un query.
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_In, ref OwnerData);
                // Se vacían los parámetros, como en el appserver de MIDAS.
                Params = "";
                // Whatever the service wrote back into Params_In is not passed on to the caller.
                return retorno;
            }
            // Errores predefinidos.
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // The repeated call sends the same normalised CommandText and Params_In.
                InicializaServer();
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_In, ref OwnerData);
                // Se vacían los parámetros, como en el appserver de MIDAS.
                Params = "";
                return retorno;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates and EjecutarSQL, a time-out here is answered by
                // reconnecting and repeating the call.
                InicializaServer();
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_In, ref OwnerData);
                // Se vacían los parámetros, como en el appserver de MIDAS.
                Params = "";
                return retorno;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data must be an object[] or DBNull, and DBNull is sent as {""}. Any other type fails the
        /// cast before the try, so its InvalidCastException reaches the caller unconverted.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Data_In;
            if (!(Data is System.DBNull))
            {
                Data_In = (object[])Data;
            }
            else
            {
                Data_In = new object[1];
                Data_In[0] = "";
            }
            
            try
            {
                // Appserver para obtener los datos de una petición genérica.
                return com.AS_DataRequest(ProviderName, Data_In);
            }
            // Errores predefinidos.
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Data_In);
            }
            catch (TimeoutException e)
            {
                // A time-out is reported without reconnecting, so the next call still uses this
                // channel.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

		/// <summary>
		/// Only a lost connection is retried here; the time-out and other branches report the error
		/// at once.
		/// </summary>
		public object AS_GetProviderNames()
        {
            try
            {
                // Appservicio para obtener los proveedores de datos.
                return com.AS_GetProviderNames();
            }
            // Errores predefinidos.
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same error handling as AS_GetProviderNames, with OwnerData passed through by reference
        /// on both attempts.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // Appservice para obtener parámetros.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            // Errores predefinidos.
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        
        /// <summary>
        /// Row and RequestType go to the service unchanged; only a lost connection leads to a
        /// reconnect and a repeated call.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Appserver para obtener los datos de una fila específica.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
			// Errores predefinidos.
			catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
       
		/// <summary>
		/// This is the only MIDAS method that does not reconnect on a lost connection, and the
		/// CommunicationException message goes to the caller as is. Params and OwnerData are passed
		/// through unchanged, unlike in AS_GetRecords.
		/// </summary>
		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Appserver para ejecutar comandos determinados.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
			// Errores predefinidos.
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

	    #region INTERFACE IKEd3para
        /// <summary>
        /// valueA (host) and valueB (port) go unchanged to ServiceWrapper to build the channel. They are also
        /// kept for reconnection.
        /// </summary>
        public void Set_Appserver(String valueA, String valueB)
        {
            // Both values are saved before the channel is built, so InicializaServer can repeat
            // this call with them later.
            g_valueA = valueA;
            g_valueB = valueB;
            // The previous channel is released first; after a communication fault only Abort is safe.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The new channel starts without a login; InicializaServer follows this call with
            // ProgramLogin on it.
            com = new ServiceWrapper<KEd3paraBD.ServiceReference.IKEd3paraWCF>(valueA, valueB).Channel;
        }
		
        /*------- Implementación de la Interfaz para COM -------*/
		
		public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            // Logs in on the current channel and returns the service's code, which
            // InicializaServer treats as a failure when it is 1. The payload is saved before the
            // cast so a reconnect can replay it. It must be an object[]; anything else raises
            // InvalidCastException, which is reported as COMException with only its message.
            try
            {
                g_data_in = p_data_in;
                // Convierte a object[].
                object[] Data = (object[])p_data_in;
                object[] Data_out;
                int retorno = com.ProgramLogin(Data, out Data_out, out p_txtError);
                p_data_out = Data_out;
                return retorno;
            }
            // Errores predefinidos.
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                //Se debe retornar por medio de la funcion un 0 para que se mueva a las sgts funciones y realice la funcion InicializaServer().
                p_data_out = 0;
                // In this branch p_data_out is a boxed 0, not an array, and p_txtError carries the
                // exception text.
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                //Se debe retornar por medio de la funcion un 0 para que se mueva a las sgts funciones y realice la funcion InicializaServer().
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }
		
		/// <summary>
		/// Uses the same input rule as AS_DataRequest: DBNull becomes {""}, and a value that is not
		/// an array fails outside the try. No branch here reconnects; lost connections and
		/// time-outs become COMException built from the type name and Message.
		/// </summary>
		public int Generic(object pDataIN, out object pDataOUT)
		{
			object[] Data_In;
			if (pDataIN is System.DBNull)
            {
                Data_In = new object[1];
				Data_In[0] = "";
            }
            else
			{
				Data_In = (object[])pDataIN;
			}
            
            try
            {
                 // Convierte a object[].
                object[] Data_Out;
                int retorno = com.Generic(Data_In, out Data_Out);
                pDataOUT = Data_Out;
                return retorno;
            }
            // Errores predefinidos.
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
		}
		
		/// <summary>
		/// From here through AsignaEmpresa the wrappers never reconnect. Each failure except a
		/// service fault becomes a COMException with two spaces between the type name and the text.
		/// </summary>
		public DateTime BuscarFechaServidor()
		{
            try
            {
                return com.BuscarFechaServidor();
            }
            // Errores predefinidos.
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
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
            // Errores predefinidos.
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
		}
		
		/// <summary>
		/// The cast is inside the try, so a pArrPrograma that is not an array is reported as
		/// COMException. The returned object[] goes back to COM as the out variant.
		/// </summary>
		public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
		{
			try
            {
                object[] Data_In = (object[])pArrPrograma;
                object[] pData_OUT_COM;
                
                com.BuscarPathProgramaArreglo(Data_In, pStParams, pStTipUsua, pStCodUsua, out pData_OUT_COM);
                pDataOUT = pData_OUT_COM;
            }
            // Errores predefinidos.
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
		}

		#region WS ------------------------------------- 
        /*------- Implementación de la Interfaz para COM -------*/
		
		public int GenerarRMT(object pDataIN)
		{
			// Returns the service's integer result. As above, input that is not an object[] is
			// reported as COMException.
			try
            {
                object[] Data_In = (object[])pDataIN;
                
                return com.GenerarRMT(Data_In);
            }
            // Errores predefinidos.
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
		}
		
		public void AsignaEmpresa(object pDataIN)
		{
			// Passes the array payload to the service with no result. Its errors are handled the
			// same way as in GenerarRMT.
			try
            {
                object[] Data_In = (object[])pDataIN;
                
                com.AsignaEmpresa(Data_In);
            }
            // Errores predefinidos.
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
		}
		
		#endregion WS

		//** IDisposable **//
        public void Dispose()
        {
            // Calling Close on a faulted WCF channel throws, so a faulted channel is aborted
            // instead. com is not cleared, so later calls reach a closed or aborted channel.
            if (com != null)
            {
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

        /// <summary>
        /// Runs a statement through the service and returns its integer code, with the output in
        /// pDataOUT and pStError. A lost connection leads to one reconnect and one repeated call.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] Data_In = (object[])pDataIN;
                object[] pData_OUT_COM;
                int resultado=com.EjecutarSQL(Data_In, out pData_OUT_COM, out pStError);
                pDataOUT = pData_OUT_COM;
                return resultado;
            }
            // Errores predefinidos.
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The input is cast again here because Data_In from the try block is out of scope
                // in this handler.
                object[] Data_In = (object[])pDataIN;
                object[] pData_OUT_COM;
                int resultado = com.EjecutarSQL(Data_In, out pData_OUT_COM, out pStError);
                pDataOUT = pData_OUT_COM;
                return resultado;
            }
            catch (TimeoutException e)
            {
                // The server may have run the statement already: reconnect, but do not send it again.
                InicializaServer();
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #region Private Methods

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #endregion
        #endregion INTERFACE IKEd3para
	}
	#endregion KEd3para
}
