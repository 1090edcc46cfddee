/*
 * Exposes a WCF service to COM clients through a proxy object that forwards each call over a
 * channel taken from a ServiceWrapper. The proxy also converts loosely typed COM arguments
 * (DBNull, single values, variant arrays) into the object[] shapes the contract expects.
 * Set_Appserver must run before any forwarded call, because it creates the channel and keeps its
 * two arguments. ProgramLogin keeps its input, so InicializaServer can later rebuild the channel
 * and log in again with the same data. Every method turns a FaultException into a COMException
 * carrying the service's text. On CommunicationException some methods reconnect and retry once,
 * while others raise a COMException; Dispose closes or aborts the channel according to its state.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace AppServerClient
{
    /// <summary>
    /// COM-visible interface with a fixed GUID, so COM clients bind to a stable interface ID.
    /// AppServerProxy implements each member by forwarding to the contract operation of the same
    /// name.
    /// </summary>
    [Guid("E876C1E8-025B-472D-B4AF-AA2531635CD1"), ComVisible(true)]
    public interface IAppServerFacade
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

    /// <summary>
    /// Registered under a fixed CLSID and ProgId, so late-bound clients can create it by name.
    /// AutoDual also generates a class interface for early-bound callers.
    /// </summary>
    [Guid("FD00350E-1487-46DB-B9BD-9FD92C299626"), ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmSapcnBD.KNmSapcn"), ComVisible(true)]
    public class AppServerProxy : IAppServerFacade, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the service; it stays null until Set_Appserver runs, and InicializaServer
        /// replaces it with a fresh one.
        /// </summary>
        private AppServerClient.ServiceReference.IAppServerContract com;
        /// <summary>
        /// Fixed user-facing text that the timeout and communication handlers append to the
        /// exception type name instead of the exception's own message.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// The last input passed to ProgramLogin, replayed by InicializaServer to log in again on a
        /// new channel; g_data_out and g_Txterror only receive the outputs of that replay.
        /// </summary>
        private Object g_data_in;
        private Object g_data_out;
        private String g_Txterror;
        /// <summary>
        /// Arguments of the last Set_Appserver call, kept so InicializaServer can build an
        /// equivalent channel without the caller supplying them again.
        /// </summary>
        private String g_valueA;
        private String g_valueB;
        public AppServerProxy()
        {
        }

        /// <summary>
        /// Rebuilds the session after a lost connection: it creates a new channel from the stored
        /// values, then repeats the stored login. Callers only retry their operation after this
        /// returns.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // A login result of 1 is treated as failure. ProgramLogin returns 0 on communication
            // or timeout errors, so those do not throw here, and the caller's retry goes ahead on
            // the new channel.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            };
        }


        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // The Channel of a ServiceWrapper built from the two values becomes the target of
            // every later forwarded call.
            this.com = new KactusDiscovery.ServiceWrapper<AppServerClient.ServiceReference.IAppServerContract>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// A faulted WCF channel cannot be closed gracefully, since Close would throw, so it is
        /// aborted instead; otherwise Close ends the session normally. If no channel was ever
        /// created, nothing is done.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((System.ServiceModel.IClientChannel)com).Abort();
                else
                    ((System.ServiceModel.IClientChannel)com).Close();
            }
        }
        /// <summary>
        /// Forwards an update batch to the service. On a communication failure it reconnects and
        /// resends the same batch once; on a timeout it reconnects so the next call has a live
        /// session, but still reports the error.
        /// </summary>
        public Object AS_ApplyUpdates(String ProviderName, Object Delta, Int32 MaxErrors, out Int32 ErrorCount, ref Object OwnerData)
        {
            Object Result;
            try
            {
                Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out  ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM callers receive as a null
                // variant rather than an empty one.
                if (Result == null)
                    return DBNull.Value;
                return Result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The retry runs inside the catch block, so if it fails too, that exception
                // reaches the caller as the raw WCF exception rather than a COMException.
                Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out  ErrorCount, ref OwnerData);
                if (Result == null)
                    return DBNull.Value;
                return Result;
            }
            catch (System.TimeoutException TimeoutEx)
            {
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments before the call. A null CommandText becomes "", and Params
        /// is always passed as an array. For example, Params = 5 becomes {5}, DBNull becomes {""},
        /// and an object[] passes through as is. Both communication failures and timeouts reconnect
        /// and retry once.
        /// </summary>
        public Object AS_GetRecords(String ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options, String CommandText, ref Object Params, ref Object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            if ((Params is System.DBNull)) { Params = ""; }
            Object[] Lst;
            if (Params is Object[] && !(Params is System.DBNull)) { Lst = (Object[])Params; }
            else
            {
                Lst = new Object[1];
                Lst[0] = Params;
            }
            Object Result;
            try
            {
                Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Lst, ref OwnerData);
                // On success Params is always reset to "". Values the service writes back into Lst
                // through the ref parameter are not copied back to the caller.
                Params = "";
                return Result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Lst, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Lst, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// DBNull Data becomes {""}. Any other value must already be an object[]; the cast runs
        /// before the try, so a wrong type throws InvalidCastException straight to the caller.
        /// </summary>
        public Object AS_DataRequest(String ProviderName, Object Data)
        {
            Object[] Lst;
            if (!(Data is System.DBNull)) Lst = (Object[])Data;
            else { Lst = new Object[1]; Lst[0] = ""; }
            try
            {
                return com.AS_DataRequest(ProviderName, Lst);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and repeats the request once. A timeout, by contrast, is reported
                // without reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Lst);
            }
            catch (System.TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);

            }
        }

        /// <summary>
        /// Takes no arguments, so the retry after reconnecting simply repeats the same call.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }


        public Object AS_GetParams(String ProviderName, ref Object OwnerData)
        {
            try
            {
                // OwnerData is passed by reference, so whatever the service writes into it reaches
                // the COM caller, including on the retry path.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_RowRequest(String ProviderName, Object Row, Int32 RequestType, ref Object OwnerData)
        {
            try
            {
                // Row is forwarded as given, with no DBNull or array normalization, unlike
                // AS_GetRecords and AS_DataRequest.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, communication failures here are not retried. They are
        /// reported at once as a COMException with the WCF message.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Stores the input first, so InicializaServer can replay it later, even if the call below
        /// fails. A non-array input makes the cast throw, which the general handler reports as a
        /// COMException.
        /// </summary>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] lstDatos = (object[])p_data_in;
                object[] lstSalidaCOMI;
                int LiResultado = com.ProgramLogin(lstDatos, out lstSalidaCOMI, out p_txtError);
                p_data_out = lstSalidaCOMI;
                return LiResultado;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Communication and timeout failures do not throw. They return 0 with the error
                // text in p_txtError and a boxed 0, not an array, in p_data_out, so callers must
                // check p_txtError as well as the result.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException TimeoutEx)
            {
                p_data_out = 0;
                p_txtError = TimeoutEx.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as {""}; any other input must be an object[], and that cast runs
        /// before the try. Connection problems are not retried; they become COMExceptions carrying
        /// the fixed message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] lstPar;
            if (pDataIN is System.DBNull) { lstPar = new object[1]; lstPar[0] = ""; }
            else lstPar = (object[])pDataIN;
            try
            {
                object[] lstSalidaCOMI;
                int LiResultado = com.Generic(lstPar, out lstSalidaCOMI);
                pDataOUT = lstSalidaCOMI;
                return LiResultado;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // From this method onward, error text joins the exception type name and the
                // message with two spaces. The AS_ methods and Generic concatenate them directly.
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Connection failures are not retried here and are reported as COMExceptions.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The program array must be an object[]; this cast runs inside the try, so a wrong
                // type is reported as a COMException with the InvalidCastException type name.
                object[] lstPar = (object[])pArrPrograma;
                object[] lstSalidaCOMI;
                com.BuscarPathProgramaArreglo(lstPar, pStParams, pStTipUsua, pStCodUsua, out lstSalidaCOMI);
                pDataOUT = lstSalidaCOMI;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged; no value is treated as an error on this
        /// side.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] lstPar = (object[])pDataIN;
                int LiResultado = com.GenerarRMT(lstPar);
                return LiResultado;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The input must be an object[]. A failed cast or service error surfaces as a
                // COMException, since this method has no return value to report through.
                object[] lstPar = (object[])pDataIN;
                com.AsignaEmpresa(lstPar);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards a SQL request with the same array conversion as the other methods. On a
        /// communication failure it reconnects, rebuilds the arguments and runs the request a
        /// second time. On a timeout it reconnects but does not rerun, because the caller cannot
        /// tell whether the first attempt reached the server.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] lstPar = (object[])pDataIN;
                object[] lstSalidaCOMI;
                int LiResultado = com.EjecutarSQL(lstPar, out lstSalidaCOMI, out pStError);
                pDataOUT = lstSalidaCOMI;
                return LiResultado;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The array and output variables are declared again here because the ones from the
                // try block are out of scope in the catch.
                object[] lstPar = (object[])pDataIN;
                object[] lstSalidaCOMI;
                int LiResultado = com.EjecutarSQL(lstPar, out lstSalidaCOMI, out pStError);
                pDataOUT = lstSalidaCOMI;
                return LiResultado;
            }
            catch (System.TimeoutException TimeoutEx)
            {
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
    }
}
