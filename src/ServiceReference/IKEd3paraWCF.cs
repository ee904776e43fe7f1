/*
 * Declares the WCF contract that the channel in KEd3para uses, with one operation for each wrapper
 * method, each bound to its own request and reply action. SessionMode.Required demands a binding
 * that keeps a session, so calls on one channel share a session and a rebuilt channel starts a new
 * one. That is why KEd3para logs in again after reconnecting. The GeneratedCode attribute marks
 * the interface as tool output, so edits are lost if it is regenerated.
 */
namespace KEd3paraBD.ServiceReference {
    
    
    /// <summary>
    /// ConfigurationName is the name client configuration uses for this contract. The namespace and
    /// action strings must match the service exactly, or calls are not dispatched.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKEd3paraWCF", SessionMode=global::System.ServiceModel.SessionMode.Required)]
    public interface IKEd3paraWCF {
        
        /// <summary>
        /// ServiceKnownType(object[]) lets the serializer carry arrays inside object-typed
        /// parameters. BuscarFechaServidor and ActualizarSalidas have no object parameters and go
        /// without it.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3paraWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKEd3paraWCF/AS_ApplyUpdatesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <summary>
        /// Params is ref object[] here, unlike the ref object in AS_Execute, so the wrapper must
        /// wrap a single value in an array before the call.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3paraWCF/AS_GetRecords", ReplyAction="http://kactus/IKEd3paraWCF/AS_GetRecordsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3paraWCF/AS_DataRequest", ReplyAction="http://kactus/IKEd3paraWCF/AS_DataRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3paraWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKEd3paraWCF/AS_GetProviderNamesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetProviderNames();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3paraWCF/AS_GetParams", ReplyAction="http://kactus/IKEd3paraWCF/AS_GetParamsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3paraWCF/AS_RowRequest", ReplyAction="http://kactus/IKEd3paraWCF/AS_RowRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3paraWCF/AS_Execute", ReplyAction="http://kactus/IKEd3paraWCF/AS_ExecuteResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <summary>
        /// Input and output are object[] here, while the COM side exposes them as object and casts
        /// them.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3paraWCF/ProgramLogin", ReplyAction="http://kactus/IKEd3paraWCF/ProgramLoginResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3paraWCF/Generic", ReplyAction="http://kactus/IKEd3paraWCF/GenericResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <summary>
        /// Returns a DateTime directly, so no known-type entry is needed.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3paraWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKEd3paraWCF/BuscarFechaServidorResponse")]
        global::System.DateTime BuscarFechaServidor();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3paraWCF/ActualizarSalidas", ReplyAction="http://kactus/IKEd3paraWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3paraWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKEd3paraWCF/BuscarPathProgramaArregloResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3paraWCF/GenerarRMT", ReplyAction="http://kactus/IKEd3paraWCF/GenerarRMTResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3paraWCF/AsignaEmpresa", ReplyAction="http://kactus/IKEd3paraWCF/AsignaEmpresaResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <summary>
        /// Besides its integer code, this operation returns an output array and an error string.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKEd3paraWCF/EjecutarSQL", ReplyAction="http://kactus/IKEd3paraWCF/EjecutarSQLResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
