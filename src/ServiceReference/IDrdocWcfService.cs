using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace DrdocBridge.ServiceReference
{
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmDrdocWCF", SessionMode = SessionMode.Required)]
	public interface IDrdocWcfService
	{
		[OperationContract(Action = "http://kactus/IKNmDrdocWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmDrdocWCF/AS_ApplyUpdatesResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

		[ServiceKnownType(typeof(object[]))]
		[OperationContract(Action = "http://kactus/IKNmDrdocWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmDrdocWCF/AS_GetRecordsResponse")]
		object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

		[ServiceKnownType(typeof(object[]))]
		[OperationContract(Action = "http://kactus/IKNmDrdocWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmDrdocWCF/AS_DataRequestResponse")]
		object AS_DataRequest(string ProviderName, object[] Data);

		[OperationContract(Action = "http://kactus/IKNmDrdocWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmDrdocWCF/AS_GetProviderNamesResponse")]
		object AS_GetProviderNames();

		[OperationContract(Action = "http://kactus/IKNmDrdocWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmDrdocWCF/AS_GetParamsResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_GetParams(string ProviderName, ref object OwnerData);

		[OperationContract(Action = "http://kactus/IKNmDrdocWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmDrdocWCF/AS_RowRequestResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

		[OperationContract(Action = "http://kactus/IKNmDrdocWCF/AS_Execute", ReplyAction = "http://kactus/IKNmDrdocWCF/AS_ExecuteResponse")]
		[ServiceKnownType(typeof(object[]))]
		void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

		[OperationContract(Action = "http://kactus/IKNmDrdocWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmDrdocWCF/ProgramLoginResponse")]
		[ServiceKnownType(typeof(object[]))]
		int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

		[OperationContract(Action = "http://kactus/IKNmDrdocWCF/Generic", ReplyAction = "http://kactus/IKNmDrdocWCF/GenericResponse")]
		[ServiceKnownType(typeof(object[]))]
		int Generic(object[] pDataIN, out object[] pDataOUT);

		[OperationContract(Action = "http://kactus/IKNmDrdocWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmDrdocWCF/BuscarFechaServidorResponse")]
		DateTime BuscarFechaServidor();

		[OperationContract(Action = "http://kactus/IKNmDrdocWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmDrdocWCF/ActualizarSalidasResponse")]
		void ActualizarSalidas(string pStCodProg);

		[OperationContract(Action = "http://kactus/IKNmDrdocWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmDrdocWCF/BuscarPathProgramaArregloResponse")]
		[ServiceKnownType(typeof(object[]))]
		void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

		[ServiceKnownType(typeof(object[]))]
		[OperationContract(Action = "http://kactus/IKNmDrdocWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmDrdocWCF/GenerarRMTResponse")]
		int GenerarRMT(object[] pDataIN);

		[OperationContract(Action = "http://kactus/IKNmDrdocWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmDrdocWCF/AsignaEmpresaResponse")]
		[ServiceKnownType(typeof(object[]))]
		void AsignaEmpresa(object[] pDataIN);

		[ServiceKnownType(typeof(object[]))]
		[OperationContract(Action = "http://kactus/IKNmDrdocWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmDrdocWCF/EjecutarSQLResponse")]
		int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
	}
}
