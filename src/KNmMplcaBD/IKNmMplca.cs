/*
 * COM-visible contract, fixed by its GUID, for the non-provider operations KNmMplca offers COM
 * clients: choosing the server endpoint, logging in, and forwarding generic, server-date,
 * program-path, report, company and SQL requests to the remote service.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmMplcaBD
{
    [ComVisible(true)]
    [Guid("906A5E8F-DDD1-4CA3-9F05-B280A55EE3D0")]
    public interface IKNmMplca 
    {
        void Set_Appserver(string pStHost, string pStPuerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,
                out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
