// Stand-in for the remote app server: a plain host of IDrdocWcfService that lets the bridge's code
// run here. It keeps no data; every answer is computed from the call's own input.
using System;
using System.Linq;
using System.ServiceModel;
using DrdocBridge.ServiceReference;

namespace AppServer
{
	/// <summary>
	/// One instance per session, so a host that is opened again has forgotten its logins.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
	public class DrdocWcfService : IDrdocWcfService
	{
		private string usuario;

		static void Main(string[] args)
		{
			ServiceHost host = Abrir(args[0]);
			Console.WriteLine("Escuchando en " + host.Description.Endpoints[0].Address + "; Enter termina");
			Console.ReadLine();
			host.Close();
		}

		/// <summary>
		/// Hosts the service at the address that ServiceWrapper builds for host 127.0.0.1.
		/// </summary>
		public static ServiceHost Abrir(string puerto)
		{
			ServiceHost host = new ServiceHost(typeof(DrdocWcfService));
			host.AddServiceEndpoint(typeof(IDrdocWcfService), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + puerto + "/IDrdocWcfService");
			host.Open();
			return host;
		}

		/// <summary>
		/// Strings are quoted so that an empty one shows, and arrays are listed in braces.
		/// </summary>
		private static string Texto(object valor)
		{
			if (valor is object[] arreglo)
			{
				return "{" + string.Join(", ", arreglo.Select(Texto)) + "}";
			}
			if (valor is byte[] bytes)
			{
				return BitConverter.ToString(bytes);
			}
			return valor is string ? "\"" + valor + "\"" : valor?.ToString() ?? "null";
		}

		/// <summary>
		/// Prints the call and refuses it while the session has not logged in. The call's
		/// arguments as text are the answer of the AS_* calls.
		/// </summary>
		private string Atender(string operacion, params object[] argumentos)
		{
			string texto = Texto(argumentos);
			Console.WriteLine(operacion + texto);
			if (usuario == null)
			{
				throw new FaultException(operacion + ": la sesión no ha iniciado");
			}
			return texto;
		}

		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			Console.WriteLine("ProgramLogin" + Texto(pDataIN));
			pDataOUT = null;
			pStError = "";
			if (string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
			{
				pStError = "Usuario o clave vacíos";
				return 1;
			}
			usuario = (string)pDataIN[0];
			pDataOUT = new object[] { usuario };
			return 0;
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			Atender("Generic", pDataIN);
			pDataOUT = pDataIN;
			return pDataIN.Length;
		}

		public DateTime BuscarFechaServidor()
		{
			Atender("BuscarFechaServidor");
			return DateTime.Now;
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			Atender("ActualizarSalidas", pStCodProg);
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			Atender("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
			pDataOUT = pArrPrograma.Select(programa => (object)(pStTipUsua + "/" + pStCodUsua + "/" + programa + "?" + pStParams)).ToArray();
		}

		public int GenerarRMT(object[] pDataIN)
		{
			Atender("GenerarRMT", pDataIN);
			return pDataIN.Length;
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			Atender("AsignaEmpresa", pDataIN);
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			Atender("EjecutarSQL", pDataIN);
			pDataOUT = null;
			pStError = "";
			if (string.IsNullOrEmpty(pDataIN[0] as string))
			{
				pStError = "Sentencia vacía";
				return 1;
			}
			pDataOUT = new object[] { pDataIN[0] };
			return 0;
		}

		/// <summary>
		/// There are no providers here: the answer is the session's user, so that it shows which
		/// login it came from.
		/// </summary>
		public object AS_GetProviderNames()
		{
			Atender("AS_GetProviderNames");
			return usuario;
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			return OwnerData = Atender("AS_GetParams", ProviderName, OwnerData);
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			RecsOut = Count;
			return OwnerData = Atender("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			return Atender("AS_DataRequest", ProviderName, Data);
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			return OwnerData = Atender("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			Params = OwnerData = Atender("AS_Execute", ProviderName, CommandText, Params, OwnerData);
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			OwnerData = Atender("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
			ErrorCount = 0;
			return null;
		}
	}
}
