namespace AppServerClient.ServiceReference
{
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), ServiceContract(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmHdiseWCF", SessionMode=SessionMode.Required)]
    public interface IAppService
    {
        [OperationContract(Action="http://kactus/IKNmHdiseWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmHdiseWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        [OperationContract(Action="http://kactus/IKNmHdiseWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmHdiseWCF/AS_ApplyUpdatesResponse"), ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKNmHdiseWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmHdiseWCF/AS_DataRequestResponse"), ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        [OperationContract(Action="http://kactus/IKNmHdiseWCF/AS_Execute", ReplyAction="http://kactus/IKNmHdiseWCF/AS_ExecuteResponse"), ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKNmHdiseWCF/AS_GetParams", ReplyAction="http://kactus/IKNmHdiseWCF/AS_GetParamsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKNmHdiseWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmHdiseWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        [OperationContract(Action="http://kactus/IKNmHdiseWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmHdiseWCF/AS_GetRecordsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKNmHdiseWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmHdiseWCF/AS_RowRequestResponse"), ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKNmHdiseWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmHdiseWCF/AsignaEmpresaResponse"), ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        [OperationContract(Action="http://kactus/IKNmHdiseWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmHdiseWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();
        [OperationContract(Action="http://kactus/IKNmHdiseWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmHdiseWCF/BuscarPathProgramaArregloResponse"), ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        [OperationContract(Action="http://kactus/IKNmHdiseWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmHdiseWCF/EjecutarSQLResponse"), ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
        [OperationContract(Action="http://kactus/IKNmHdiseWCF/GenerarRMT", ReplyAction="http://kactus/IKNmHdiseWCF/GenerarRMTResponse"), ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        [OperationContract(Action="http://kactus/IKNmHdiseWCF/Generic", ReplyAction="http://kactus/IKNmHdiseWCF/GenericResponse"), ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        [OperationContract(Action="http://kactus/IKNmHdiseWCF/ProgramLogin", ReplyAction="http://kactus/IKNmHdiseWCF/ProgramLoginResponse"), ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
