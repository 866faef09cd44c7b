/*
 * Defines the COM-visible contract that ZalroRio implements. Parameters are loose object values so
 * COM callers can pass variants, and the implementation casts them to object arrays before calling
 * the remote service.
 */
namespace RenleTec
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true), Guid("AE376757-D7AA-4F85-9B38-DB413CAF0CA8")]
    public interface IAppServerClient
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
}
