/*
 * Declares the COM-visible contract for the bridge: server setup, login, a generic call, the
 * server date, program lookups and SQL execution. Most parameters are loose objects, which the
 * implementation casts to object arrays before forwarding them to the service.
 */
using System;
using System.Runtime.InteropServices;
namespace KactusComInterop
{
    [ComVisible(true)]
    [Guid("EFAFE1E5-28B1-4C32-A78F-549A84658223")]
    public interface IKactusComBridge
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
