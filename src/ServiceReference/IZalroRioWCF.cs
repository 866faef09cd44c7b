namespace RenleTec.ServiceReference
{
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;
    using System.ServiceModel.Dispatcher;
    using System.ServiceModel.Description;
    using System.ServiceModel.Channels;
    using System.Xml.Serialization;

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), ServiceContract(ConfigurationName="ServiceReference.IZalroRioWCF", SessionMode=SessionMode.Required, Namespace="http://kactus")]
    public interface IZalroRioWCF
    {
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IZalroRioWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IZalroRioWCF/AS_ApplyUpdatesResponse")]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IZalroRioWCF/AS_GetRecords", ReplyAction="http://kactus/IZalroRioWCF/AS_GetRecordsResponse")]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IZalroRioWCF/AS_DataRequest", ReplyAction="http://kactus/IZalroRioWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);
        [OperationContract(Action="http://kactus/IZalroRioWCF/AS_GetProviderNames", ReplyAction="http://kactus/IZalroRioWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IZalroRioWCF/AS_GetParams", ReplyAction="http://kactus/IZalroRioWCF/AS_GetParamsResponse")]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IZalroRioWCF/AS_RowRequest", ReplyAction="http://kactus/IZalroRioWCF/AS_RowRequestResponse")]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IZalroRioWCF/AS_Execute", ReplyAction="http://kactus/IZalroRioWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IZalroRioWCF/ProgramLogin", ReplyAction="http://kactus/IZalroRioWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IZalroRioWCF/Generic", ReplyAction="http://kactus/IZalroRioWCF/GenericResponse")]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        [OperationContract(Action="http://kactus/IZalroRioWCF/BuscarFechaServidor", ReplyAction="http://kactus/IZalroRioWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();
        [OperationContract(Action="http://kactus/IZalroRioWCF/ActualizarSalidas", ReplyAction="http://kactus/IZalroRioWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IZalroRioWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IZalroRioWCF/BuscarPathProgramaArregloResponse")]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IZalroRioWCF/GenerarRMT", ReplyAction="http://kactus/IZalroRioWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IZalroRioWCF/AsignaEmpresa", ReplyAction="http://kactus/IZalroRioWCF/AsignaEmpresaResponse")]
        void AsignaEmpresa(object[] pDataIN);
        [ServiceKnownType(typeof(object[])), OperationContract(Action="http://kactus/IZalroRioWCF/EjecutarSQL", ReplyAction="http://kactus/IZalroRioWCF/EjecutarSQLResponse")]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
