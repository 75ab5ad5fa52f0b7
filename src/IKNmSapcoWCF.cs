using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KNmSapcoBD.ServiceReference
{
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[ServiceContract(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmSapcoWCF", SessionMode=SessionMode.Required)]
	public interface IKNmSapcoWCF
	{
		[OperationContract(Action="http://kactus/IKNmSapcoWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmSapcoWCF/AS_ApplyUpdatesResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
		
		[OperationContract(Action="http://kactus/IKNmSapcoWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmSapcoWCF/AS_GetRecordsResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
		
		[OperationContract(Action="http://kactus/IKNmSapcoWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmSapcoWCF/AS_DataRequestResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_DataRequest(string ProviderName, object[] Data);
		
		[OperationContract(Action="http://kactus/IKNmSapcoWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmSapcoWCF/AS_GetProviderNamesResponse")]
		object AS_GetProviderNames();
		
		[OperationContract(Action="http://kactus/IKNmSapcoWCF/AS_GetParams", ReplyAction="http://kactus/IKNmSapcoWCF/AS_GetParamsResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_GetParams(string ProviderName, ref object OwnerData);
		
		[OperationContract(Action="http://kactus/IKNmSapcoWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmSapcoWCF/AS_RowRequestResponse")]
		[ServiceKnownType(typeof(object[]))]
		object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
		
		[OperationContract(Action="http://kactus/IKNmSapcoWCF/AS_Execute", ReplyAction="http://kactus/IKNmSapcoWCF/AS_ExecuteResponse")]
		[ServiceKnownType(typeof(object[]))]
		void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
		
		[OperationContract(Action="http://kactus/IKNmSapcoWCF/ProgramLogin", ReplyAction="http://kactus/IKNmSapcoWCF/ProgramLoginResponse")]
		[ServiceKnownType(typeof(object[]))]
		int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
		
		[OperationContract(Action="http://kactus/IKNmSapcoWCF/Generic", ReplyAction="http://kactus/IKNmSapcoWCF/GenericResponse")]
		[ServiceKnownType(typeof(object[]))]
		int Generic(object[] pDataIN, out object[] pDataOUT);
		
		[OperationContract(Action="http://kactus/IKNmSapcoWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmSapcoWCF/BuscarFechaServidorResponse")]
		System.DateTime BuscarFechaServidor();
		
		[OperationContract(Action="http://kactus/IKNmSapcoWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmSapcoWCF/ActualizarSalidasResponse")]
		void ActualizarSalidas(string pStCodProg);
		
		[OperationContract(Action="http://kactus/IKNmSapcoWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmSapcoWCF/BuscarPathProgramaArregloR" +
			"esponse")]
		[ServiceKnownType(typeof(object[]))]
		void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
		
		[OperationContract(Action="http://kactus/IKNmSapcoWCF/GenerarRMT", ReplyAction="http://kactus/IKNmSapcoWCF/GenerarRMTResponse")]
		[ServiceKnownType(typeof(object[]))]
		int GenerarRMT(object[] pDataIN);
		
		[OperationContract(Action="http://kactus/IKNmSapcoWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmSapcoWCF/AsignaEmpresaResponse")]
		[ServiceKnownType(typeof(object[]))]
		void AsignaEmpresa(object[] pDataIN);
		
		[OperationContract(Action="http://kactus/IKNmSapcoWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmSapcoWCF/EjecutarSQLResponse")]
		[ServiceKnownType(typeof(object[]))]
		int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
