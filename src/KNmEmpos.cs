/*
 * Exposes a COM-visible object that forwards each call from a COM client to a WCF service channel
 * held in com. Where the service contract needs object arrays, it converts the COM variants into
 * them, and it wraps caught failures in COMException. Set_Appserver must run first, because every
 * forwarding method dereferences com. ProgramLogin saves its input so that InicializaServer can
 * rebuild the channel for the saved server and port and log in again. On a communication error,
 * the read-style provider calls reconnect and retry once, AS_ApplyUpdates and EjecutarSQL
 * reconnect without retrying, and the remaining calls only report the error.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using KactusDiscovery;
using KNmEmposBD.ServiceReference;

namespace KNmEmposBD
{
    [ComVisible(true)]
    [Guid("B850A0FB-EA98-4EDA-BF6E-B048E5C8D700")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmEmposBD.KNmEmpos")]
    public class KNmEmpos : IKNmEmpos, IAppServer, IDisposable
    {

        /// <summary>
        /// Service channel. It is replaced wholesale by Set_Appserver, which aborts the old channel
        /// first, because on a reconnect that channel has failed and Close would throw.
        /// </summary>
        private IKNmEmposWCF com  ;
        /// <summary>
        /// Appended after the exception type name in place of the exception's own text when a
        /// communication or timeout error is reported; BuscarFechaServidor and the methods after it
        /// put two spaces between the two parts.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Last input passed to ProgramLogin, kept so that InicializaServer can repeat the login on
        /// a new channel; it stays null until ProgramLogin has run once.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// Receive the outputs of the login that InicializaServer repeats; when that login returns
        /// 0, the error text becomes the COMException message.
        /// </summary>
        private Object g_data_out;
        private String g_Txterror;

        /// <summary>
        /// Server and port from the last Set_Appserver call, reused by InicializaServer to build
        /// the replacement channel.
        /// </summary>
        private String g_servidor;
        private String g_puerto;

        /// <summary>
        /// Leaves com null, so Dispose does nothing until Set_Appserver has run.
        /// </summary>
        public KNmEmpos()
        {
         }

        #region Reconnect and TimeoutException helper

        /// <summary>
        /// Recreates the service channel in com and logs in again
        /// </summary>
        private void InicializaServer()
        {
            // Replaces com, so the retries in the catch blocks that call this method go to the new
            // channel rather than the failed one.
            Set_Appserver(g_servidor, g_puerto);

            // A login result of 0, which ProgramLogin also returns on a communication or timeout
            // error, is a failure and is raised with the error text. A successful login (1) lets
            // the caller go ahead and retry on the new channel.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 0)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            // Stored first, so that a later reconnect targets this endpoint.
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            // Skipped on the first call, when com is still null.
            if (com != null)
                ((System.ServiceModel.IClientChannel)com).Abort();
            // Set_Appserver and Dispose both cast this channel to IClientChannel, so it has to
            // implement that interface as well as IKNmEmposWCF.
            com = new ServiceWrapper<IKNmEmposWCF>(pStServidor, pStPuerto).Channel;
        }
        #endregion

        #region WCF and TimeoutException helper

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            // com is not cleared afterwards, so the object keeps the closed or aborted channel
            // after Dispose.
            if (com != null)
            {
                System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)com;
                // Only the Faulted state is aborted; a channel in any other state goes through
                // Close.
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
        #endregion
        #region IAppServer Members

        /// <summary>
        /// After a communication error or timeout this opens a fresh channel with a fresh login, but
        /// does not send the delta again, as the server may already have applied it. The failure
        /// goes to the caller as a COM error.
        /// FaultException is caught first because it derives from CommunicationException, and it
        /// should surface as a COM error rather than trigger a reconnect.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object lObj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller receives a null
                // variant rather than an empty reference.
                return lObj == null ? DBNull.Value : lObj;
           }
           catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException c)
            {
                // If the new login returns 0, InicializaServer throws its own COMException
                // carrying the login error, and that exception replaces the one on the next line.
                InicializaServer();
                throw new COMException(c.Message);
            }
            catch (System.TimeoutException xTo)
            {
                InicializaServer();
                throw new COMException(xTo.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // Any other exception, including a NullReferenceException when com is still null,
                // is wrapped with its type name in front of its message.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Fetches records after putting the COM arguments into the shape the contract expects;
        /// this is the only method here that also reconnects and retries once after a timeout.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null) CommandText = "";
            // DBNull becomes an empty string, which the next step wraps, so the service receives a
            // one-element array holding an empty string.
            if (Params is DBNull) Params = "";
            object[] lParams;
            
            // An array is passed through as is, and any other value is wrapped: Params = 5 gives
            // lParams = {5}, and a null Params gives {null}.
            if (Params is object[])
                lParams = (object[])Params;
            else
            {
                lParams = new object[1];
                lParams[0] = Params;
            }
            try
            {
                object lObj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData); 
                // Params is reset to an empty string instead of receiving lParams, so any values
                // the service writes back into the parameters never reach the COM caller.
                Params = "";
                return lObj;
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The retry runs inside the catch block, so an exception it raises is not caught
                // by the handlers below and reaches the caller unwrapped.
                object lObj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData); 
                Params = "";
                return lObj;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object lObj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData);
                Params = "";
                return lObj;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Forwards a data request; a communication error leads to a reconnect and one retry, while
        /// a timeout is only reported.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] lData;
            // The cast runs before the try, so a Data value that is neither DBNull nor an object
            // array escapes as an InvalidCastException rather than a COMException; DBNull is sent
            // as a one-element array holding an empty string.
            if (!(Data is System.DBNull))
                lData = (object[])Data;
            else
            {
                lData = new object[1];
                lData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, lData);
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, lData);
            }
            catch (System.TimeoutException xTo)
            {
                throw new COMException(xTo.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Retried once on a new channel after a communication error, and a timeout is reported
        /// without reconnecting; AS_GetParams and AS_RowRequest follow the same pattern.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException xTo)
            {
                throw new COMException(xTo.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException xTo)
            {
                throw new COMException(xTo.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is passed through without the DBNull or array conversion that AS_DataRequest
                // and AS_GetRecords apply.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); 
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); 
            }
            catch (System.TimeoutException xTo)
            {
                throw new COMException(xTo.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other provider calls, no error here triggers a reconnect, and a communication
        /// error is reported with only its own message, without the type name.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException c)
            {
                throw new COMException(c.Message);
            }
            catch (System.TimeoutException xTo)
            {
                throw new COMException(xTo.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        #region IKNmEmpos Members

        /// <summary>
        /// A communication error or timeout is not thrown but returned as 0, with p_data_out set to
        /// a boxed 0 and p_txtError holding the exception message; InicializaServer tests for
        /// exactly that 0.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so even input that fails the cast is what
                // InicializaServer later replays; when InicializaServer calls this method, it
                // passes g_data_in itself, so the saved value does not change.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException, which the last handler reports as
                // a COMException with the message only.
                object[] lpdataIN = (object[])p_data_in;
                object[] lpdataOUT;
                int lIntRsp = com.ProgramLogin(lpdataIN, out lpdataOUT, out p_txtError);
                p_data_out = lpdataOUT;
                return lIntRsp;        
            }
            catch (System.ServiceModel.FaultException f)
            {
                // A service fault during login is thrown rather than returned as 0, so it also
                // passes straight out of InicializaServer.
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException c)
            {
                // Out parameters must be assigned on every return path, so p_data_out gets a boxed
                // 0 instead of an array.
                p_data_out = 0;
                p_txtError = c.Message; 
                return 0;
            }
            catch (System.TimeoutException xTo)
            {
                p_data_out = 0;
                p_txtError = xTo.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// Forwards a generic call without ever reconnecting.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] lpdataIN;
            // The check and cast sit outside the try, so DBNull is sent as a one-element array
            // holding an empty string, and input that is neither DBNull nor an object array throws
            // InvalidCastException unwrapped.
            if (pDataIN is System.DBNull)
            {
                lpdataIN = new object[1];
                lpdataIN[0] = "";
            }
            else
                lpdataIN = (object[])pDataIN;

            try
            {
                object[] lpdataOUT;
                int lIntRsp = com.Generic(lpdataIN, out lpdataOUT);
                pDataOUT = lpdataOUT;
                return lIntRsp;
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's date unchanged; nothing here reconnects, and each error is raised
        /// with the exception type name and two spaces before the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException c)
            {
                throw new COMException(c.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Handles errors as BuscarFechaServidor does: communication and timeout errors carry
        /// Message instead of the exception text.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException c)
            {
                throw new COMException(c.GetType().FullName +"  "+ Message);
            }
            catch (System.TimeoutException t)
            {
                throw new COMException(t.GetType().FullName +"  "+ Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName +"  "+ e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array pArrPrograma becomes a COMException
                // that names InvalidCastException.
                object[] lData = (object[])pArrPrograma;
                object[] lpdataOUT;
                com.BuscarPathProgramaArreglo(lData, pStParams, pStTipUsua, pStCodUsua, out lpdataOUT);
                // The service's array is handed back through the out variant; the paths that leave
                // pDataOUT unassigned all throw.
                pDataOUT = lpdataOUT; 
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException c)
            {
                throw new COMException(c.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged; the input must be an object array, or
        /// the call fails as a COMException.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] lpdataIN = (object[])pDataIN;
                return com.GenerarRMT(lpdataIN);
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException c)
            {
                throw new COMException(c.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Unlike Generic, this method does not convert DBNull, so a DBNull input fails the
                // cast and is reported as a COMException.
                object[] lData = (object[])pDataIN;
                com.AsignaEmpresa(lData); 
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// Reconnects like AS_ApplyUpdates but does not send the statement again, as it may already
        /// have run before the channel failed. The failure goes to the caller as a COM error.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // An input that is not an object array is reported as a COMException without any
                // reconnect, because only communication and timeout errors reach InicializaServer.
                object[] lpDatIN = (object[])pDataIN;
                object[] lpDatOUT;
                int liRsp = com.EjecutarSQL(lpDatIN, out lpDatOUT, out pStError);
                pDataOUT = lpDatOUT;
                return liRsp;
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException c)
            {
                // A failed re-login inside InicializaServer throws first, so the caller then sees
                // the login error text instead of Message.
                InicializaServer();
                throw new COMException(c.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException t)
            {
                InicializaServer();
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion

    }
}
