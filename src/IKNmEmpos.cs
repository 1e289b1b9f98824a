/*
 * Declares the COM-visible contract that COM clients call on KNmEmpos: a call that sets the
 * server, a login, and other operations. Their inputs and outputs travel as untyped variants that
 * the implementation casts to object arrays before calling the service.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmEmposBD
{
    [Guid("5F4C46BA-9B86-465B-87BD-7364022A007E")]
    [ComVisible(true)]
    public interface IKNmEmpos
    {
        void Set_Appserver(string pStServidor, string pStPuerto);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN,out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
}
