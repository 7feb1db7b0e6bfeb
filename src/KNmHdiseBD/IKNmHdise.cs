/*
 * Declares the COM-visible operations a client calls on this component, under a fixed interface
 * GUID. Arguments are plain objects, which the implementation casts to object arrays before
 * forwarding them. Set_Appserver selects the server connection that later calls use.
 */
namespace KNmHdiseBD
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true), Guid("1873DD35-8354-4726-97A6-A3C69AE4FF14")]
    public interface IKNmHdise
    {
        void ActualizarSalidas(string pStCodProg);
        void AsignaEmpresa(object pDataIN);
        DateTime BuscarFechaServidor();
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int GenerarRMT(object pDataIN);
        int Generic(object pDataIN, out object pDataOUT);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        void Set_Appserver(string valueA, string valueB);
    }
}
