/*
 * Exposes a COM-visible gateway that forwards each call to a WCF service channel held in one
 * field. It adapts COM variants to the object arrays the service expects and turns failures into
 * COMException, so COM callers see an error. Set_Appserver must run first to build the channel
 * from two strings. ProgramLogin stores its input so that InicializaServer can rebuild the channel
 * and log in again. On a communication or timeout failure, some methods reconnect and retry once,
 * others rethrow with a fixed inactivity message, and ProgramLogin reports the failure through its
 * out parameters instead.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using DrdocBridge.ServiceReference;
using Midas;

namespace DrdocBridge
{
	/// <summary>
	/// COM interface with a fixed GUID, listing the operations this gateway adds to the IAppServer
	/// members the class also implements.
	/// </summary>
	[ComVisible(true)]
	[Guid("002B7298-6F85-461A-9A87-0EF14AF3351D")]
	public interface IDrdocGateway
	{
		void Set_Appserver(string valueA, string valueB);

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
	/// Registered under a ProgId and exposed with an AutoDual class interface, so COM clients can
	/// call it both late-bound and early-bound.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("A9F78050-31A3-4F40-B548-ACD3FC4BBA32")]
	[ProgId("KNmDrdocBD.KNmDrdoc")]
	public class DrdocClient : IDrdocGateway, IAppServer, IDisposable
	{
		/// <summary>
		/// Service channel; it stays null until Set_Appserver runs, so any earlier call fails with
		/// NullReferenceException, which the general handlers wrap in a COMException.
		/// </summary>
		private IDrdocWcfService com;

		/// <summary>
		/// Last login input, replayed by InicializaServer when the channel has to be rebuilt.
		/// </summary>
		private object g_data_in;

		/// <summary>
		/// Output and error text of the replayed login; only the error text is read back, to raise
		/// it.
		/// </summary>
		private object g_data_out;

		private string g_Txterror;

		/// <summary>
		/// Arguments of the last Set_Appserver call, kept so that a reconnect targets the same
		/// service.
		/// </summary>
		private string g_valueA;

		private string g_valueB;

		/// <summary>
		/// Appended to the exception type name when a call is not retried after a timeout or a
		/// broken connection.
		/// </summary>
		private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

		/// <summary>
		/// Forwards an update; a null result becomes DBNull.Value so that COM receives a null
		/// variant.
		/// </summary>
		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			try
			{
				return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				// Rebuilds the channel, logs in again and retries once; an exception from the
				// retry leaves this catch without being wrapped by the handlers below.
				InicializaServer();
				return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
			}
			catch (TimeoutException)
			{
				InicializaServer();
				return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
			}
			catch (Exception ex2)
			{
				throw new COMException(ex2.GetType().FullName + ex2.Message);
			}
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
		{
			// The service takes an object array, so Params is normalised: DBNull becomes {""}, a
			// scalar such as 5 becomes {5}, and an existing array is passed through.
			if (CommandText == null)
			{
				CommandText = "";
			}
			if (Params is DBNull)
			{
				Params = "";
			}
			object[] array;
			if (Params is object[])
			{
				array = (object[])Params;
			}
			else
			{
				array = new object[1];
				array[0] = Params;
			}
			try
			{
				object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref array, ref OwnerData);
				// The caller gets an empty string back in Params, not the array the service may
				// have updated.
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
				object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref array, ref OwnerData);
				Params = "";
				return result;
			}
			catch (TimeoutException)
			{
				InicializaServer();
				object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref array, ref OwnerData);
				Params = "";
				return result;
			}
			catch (Exception ex2)
			{
				throw new COMException(ex2.GetType().FullName + ex2.Message);
			}
		}

		public object AS_DataRequest(string ProviderName, object Data)
		{
			object[] array;
			// Any non-DBNull Data must already be an object array; this cast sits outside the try,
			// so an InvalidCastException reaches the caller unwrapped.
			if (!(Data is DBNull))
			{
				array = (object[])Data;
			}
			else
			{
				array = new object[1];
				array[0] = "";
			}
			try
			{
				return com.AS_DataRequest(ProviderName, array);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_DataRequest(ProviderName, array);
			}
			catch (TimeoutException ex2)
			{
				// Unlike a broken connection, a timeout here is not retried.
				throw new COMException(ex2.GetType().FullName + Message);
			}
			catch (Exception ex3)
			{
				throw new COMException(ex3.GetType().FullName + ex3.Message);
			}
		}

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
			catch (TimeoutException ex2)
			{
				throw new COMException(ex2.GetType().FullName + Message);
			}
			catch (Exception ex3)
			{
				throw new COMException(ex3.GetType().FullName + ex3.Message);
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
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (TimeoutException ex2)
			{
				throw new COMException(ex2.GetType().FullName + Message);
			}
			catch (Exception ex3)
			{
				throw new COMException(ex3.GetType().FullName + ex3.Message);
			}
		}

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
			catch (TimeoutException ex2)
			{
				throw new COMException(ex2.GetType().FullName + Message);
			}
			catch (Exception ex3)
			{
				throw new COMException(ex3.GetType().FullName + ex3.Message);
			}
		}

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
			catch (CommunicationException ex2)
			{
				// No reconnect in this method; a communication failure is rethrown with its own
				// message.
				throw new COMException(ex2.Message);
			}
			catch (TimeoutException ex3)
			{
				throw new COMException(ex3.GetType().FullName + Message);
			}
			catch (Exception ex4)
			{
				throw new COMException(ex4.GetType().FullName + ex4.Message);
			}
		}

		public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
		{
			try
			{
				// Stored before the call, so the input is kept for later reconnects even if this
				// login fails.
				g_data_in = p_data_in;
				int result = com.ProgramLogin((object[])p_data_in, out var pDataOUT, out p_txtError);
				p_data_out = pDataOUT;
				return result;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex2)
			{
				// A communication or timeout failure is not thrown: the method returns 0, with the
				// boxed integer 0 as output and the exception message as the error text.
				p_data_out = 0;
				p_txtError = ex2.Message;
				return 0;
			}
			catch (TimeoutException ex3)
			{
				p_data_out = 0;
				p_txtError = ex3.Message;
				return 0;
			}
			catch (Exception ex4)
			{
				throw new COMException(ex4.Message);
			}
		}

		public int Generic(object pDataIN, out object pDataOUT)
		{
			object[] arrDataIN;
			// A DBNull input is sent as the one-element array {""}; any other value must already
			// be an object array.
			if (pDataIN is DBNull)
			{
				arrDataIN = new object[1];
				arrDataIN[0] = "";
			}
			else
			{
				arrDataIN = (object[])pDataIN;
			}
			try
			{
				int result = com.Generic(arrDataIN, out var arrDataOUT);
				pDataOUT = arrDataOUT;
				return result;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex2)
			{
				throw new COMException(ex2.GetType().FullName + Message);
			}
			catch (TimeoutException ex3)
			{
				throw new COMException(ex3.GetType().FullName + Message);
			}
			catch (Exception ex4)
			{
				throw new COMException(ex4.GetType().FullName + ex4.Message);
			}
		}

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
			catch (CommunicationException ex2)
			{
				// Type name and message are joined with two spaces, whereas the AS_ methods
				// concatenate them directly.
				throw new COMException(ex2.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException ex3)
			{
				throw new COMException(ex3.GetType().FullName + "  " + Message);
			}
			catch (Exception ex4)
			{
				throw new COMException(ex4.GetType().FullName + "  " + ex4.Message);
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
			catch (CommunicationException ex2)
			{
				throw new COMException(ex2.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException ex3)
			{
				throw new COMException(ex3.GetType().FullName + "  " + Message);
			}
			catch (Exception ex4)
			{
				throw new COMException(ex4.GetType().FullName + "  " + ex4.Message);
			}
		}

		public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
		{
			try
			{
				com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out var arrDataOUT);
				pDataOUT = arrDataOUT;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex2)
			{
				throw new COMException(ex2.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException ex3)
			{
				throw new COMException(ex3.GetType().FullName + "  " + Message);
			}
			catch (Exception ex4)
			{
				throw new COMException(ex4.GetType().FullName + "  " + ex4.Message);
			}
		}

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
			catch (CommunicationException ex2)
			{
				throw new COMException(ex2.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException ex3)
			{
				throw new COMException(ex3.GetType().FullName + "  " + Message);
			}
			catch (Exception ex4)
			{
				throw new COMException(ex4.GetType().FullName + "  " + ex4.Message);
			}
		}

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
			catch (CommunicationException ex2)
			{
				throw new COMException(ex2.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException ex3)
			{
				throw new COMException(ex3.GetType().FullName + "  " + Message);
			}
			catch (Exception ex4)
			{
				throw new COMException(ex4.GetType().FullName + "  " + ex4.Message);
			}
		}

		public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
		{
			try
			{
				// If the cast of pDataIN fails, the general handler wraps the error; the retry
				// branches below repeat the same cast.
				int result = com.EjecutarSQL((object[])pDataIN, out var arrDataOUT, out pStError);
				pDataOUT = arrDataOUT;
				return result;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				// Reconnects and replays the query once; this can run a statement a second time if
				// the first attempt reached the server before the connection failed.
				InicializaServer();
				int result = com.EjecutarSQL((object[])pDataIN, out var arrDataOUT, out pStError);
				pDataOUT = arrDataOUT;
				return result;
			}
			catch (TimeoutException)
			{
				InicializaServer();
				int result = com.EjecutarSQL((object[])pDataIN, out var arrDataOUT, out pStError);
				pDataOUT = arrDataOUT;
				return result;
			}
			catch (Exception ex4)
			{
				throw new COMException(ex4.GetType().FullName + "  " + ex4.Message);
			}
		}

		public DrdocClient()
		{
		}

		/// <summary>
		/// Reconnects with the saved arguments, then replays the saved login through ProgramLogin.
		/// The login is stored again, but its value does not change. Only a result of 1 raises an
		/// error: a connection failure during the replay returns 0 and is not raised here.
		/// </summary>
		private void InicializaServer()
		{
			Set_Appserver(g_valueA, g_valueB);
			if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
			{
				throw new COMException(g_Txterror);
			}
		}

		/// <summary>
		/// The arguments are stored first, so that InicializaServer can reuse them to rebuild the
		/// channel.
		/// </summary>
		public void Set_Appserver(string valueA, string valueB)
		{
			g_valueA = valueA;
			g_valueB = valueB;
			// The channel being replaced is released, so a reconnect or a new address leaves none open.
			((IClientChannel)com)?.Abort();
			// A new channel is taken from a ServiceWrapper built from the same two strings.
			com = new ServiceWrapper<IDrdocWcfService>(valueA, valueB).Channel;
		}

		/// <summary>
		/// Does not clear the field, so any later call uses the closed channel and fails.
		/// </summary>
		public void Dispose()
		{
			if (com != null)
			{
				// A faulted WCF channel throws when closed, so it is aborted instead; a healthy
				// channel is closed gracefully.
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
