/*
 * Exposes a WCF service to COM clients. Each public method unpacks loosely typed COM arguments
 * into the object arrays that the service contract expects, forwards the call over the channel
 * held in com, and turns failures into COMException. Set_Appserver must run first to build the
 * channel. ProgramLogin stores its input so that InicializaServer can later rebuild the channel
 * and log in again with the same data. On communication or timeout errors, some methods reconnect
 * and repeat the call once, some reconnect without repeating it, and the rest only report the
 * inactivity message; Dispose then closes or aborts the channel depending on its state.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;


namespace KactusComInterop
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("4C5900C9-F1E3-4060-B527-278F0E438538")]
    [ProgId("KNmHccsfBD.KNmHccsf")]
    public class KactusComBridge : IKactusComBridge, Midas.IAppServer, IDisposable
    {
        #region Funciones WS

        #region Implementacion IAppServer

        /// <summary>
        /// Reconnects on communication or timeout errors but does not send the update again, as the
        /// server may already have applied the Delta. The failure reaches the client as a
        /// COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object retVal = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is turned into DBNull.Value, so the COM caller receives a null
                // variant instead of an empty one.
                if (retVal == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return retVal;
                }
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // ahead of it, or service-side faults would trigger a reconnect. Every method in
                // this class keeps the same order.
                COMException cExcep = new COMException(ex.Message);
                throw cExcep;
            }
            catch (CommunicationException ex)
            {
                // If the replayed login fails, InicializaServer throws its own COMException
                // carrying the login error text, and that exception leaves this catch clause in
                // place of the inactivity message below.
                InicializaServer();
                // The message is the exception's full type name followed directly by
                // MensajeInactividad, with no separator: System.TimeoutException runs straight
                // into the inactivity text.
                COMException cExcep = new COMException(ex.GetType().FullName + MensajeInactividad);
                throw cExcep;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                COMException cExcep = new COMException(ex.GetType().FullName + MensajeInactividad);
                throw cExcep;
            }
            catch (Exception excep)
            {
                // Any other error becomes a COMException whose text is the type name joined to the
                // message. This includes the NullReferenceException raised when com is still null
                // because Set_Appserver was never called.
                COMException cExcep = new COMException(excep.GetType().FullName + excep.Message);
                throw cExcep;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string. A DBNull Params also becomes an empty
            // string, which the next step wraps into a one-element array.
            if (CommandText == null)
                CommandText = "";

            if (Params is System.DBNull)
                Params = "";

            object[] arrParams;

            // An object array passes through unchanged, and any single value is wrapped. So Params
            // = 5 is sent as { 5 }, and DBNull is sent as { "" }.
            if (Params is object[])
                arrParams = (object[])Params;
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }

            try
            {
                object vlObject = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // On success, the caller's Params always comes back as an empty string; whatever
                // the service writes into arrParams is not handed back.
                Params = "";
                return vlObject;
            }
            catch (FaultException ex)
            {
                COMException cExcep = new COMException(ex.Message);
                throw cExcep;
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the read once with the same arguments. An exception from
                // this second attempt is thrown inside the catch clause, so it reaches the caller
                // as its own type instead of as a COMException.
                InicializaServer();
                object vlObject = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return vlObject;
            }
            catch (TimeoutException)
            {
                // A timeout gets the same single reconnect and retry as a communication error,
                // with the same unwrapped second failure.
                InicializaServer();
                object vlObject = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return vlObject;
            }
            catch (Exception excep)
            {
                COMException cExcep = new COMException(excep.GetType().FullName + excep.Message);
                throw cExcep;
            }
        }


        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrParams;
            // The cast sits before the try. A Data value that is neither DBNull nor an object
            // array therefore reaches the caller as InvalidCastException, not as COMException.
            if (!(Data is System.DBNull))
                arrParams = (object[])Data;
            else
            {
                arrParams = new object[1];
                arrParams[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, arrParams);
            }
            catch (FaultException ex)
            {
                COMException cExcep = new COMException(ex.Message);
                throw cExcep;
            }
            catch (CommunicationException)
            {
                // Only communication errors reconnect and repeat the request here. A timeout,
                // handled next, just reports the inactivity message without rebuilding the
                // channel.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrParams);
            }
            catch (TimeoutException excep)
            {
                COMException cExcep = new COMException(excep.GetType().FullName + MensajeInactividad);
                throw cExcep;
            }
            catch (Exception excep)
            {
                COMException cExcep = new COMException(excep.GetType().FullName + excep.Message);
                throw cExcep;
            }
        }


        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                COMException cExcep = new COMException(ex.Message);
                throw cExcep;
            }
            catch (CommunicationException)
            {
                // Same single reconnect and retry as AS_DataRequest. A failure of the retry
                // escapes unwrapped, and a timeout is reported without reconnecting.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException excep)
            {
                COMException cExcep = new COMException(excep.GetType().FullName + MensajeInactividad);
                throw cExcep;
            }
            catch (Exception excep)
            {
                COMException cExcep = new COMException(excep.GetType().FullName + excep.Message);
                throw cExcep;
            }
        }


        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                COMException cExcep = new COMException(ex.Message);
                throw cExcep;
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats with the same OwnerData reference. A failure of this
                // retry leaves the catch clause unwrapped.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException excep)
            {
                COMException cExcep = new COMException(excep.GetType().FullName + MensajeInactividad);
                throw cExcep;
            }
            catch (Exception excep)
            {
                COMException cExcep = new COMException(excep.GetType().FullName + excep.Message);
                throw cExcep;
            }
        }


        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                COMException cExcep = new COMException(ex.Message);
                throw cExcep;
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the row request once; timeouts below only report the
                // inactivity message.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException excep)
            {
                COMException cExcep = new COMException(excep.GetType().FullName + MensajeInactividad);
                throw cExcep;
            }
            catch (Exception excep)
            {
                COMException cExcep = new COMException(excep.GetType().FullName + excep.Message);
                throw cExcep;
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Unlike the other provider calls, AS_Execute never reconnects. A communication
                // error is passed on with its own message alone, and a timeout with the inactivity
                // message.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                COMException cExcep = new COMException(ex.Message);
                throw cExcep;
            }
            catch (CommunicationException ex)
            {
                COMException cExcep = new COMException(ex.Message);
                throw cExcep;
            }
            catch (TimeoutException excep)
            {
                COMException cExcep = new COMException(excep.GetType().FullName + MensajeInactividad);
                throw cExcep;
            }
            catch (Exception excep)
            {
                COMException cExcep = new COMException(excep.GetType().FullName + excep.Message);
                throw cExcep;
            }
        }

        #endregion Implementacion IAppServer

        #endregion Funciones WS

        /// <summary>
        /// Service channel used by every call. It is null until Set_Appserver runs and is replaced
        /// by each later call to it, including the ones InicializaServer makes.
        /// </summary>
        private KactusComInterop.ServiceReference.IKactusWcfService com;

        /// <summary>
        /// g_data_in keeps the last login input so InicializaServer can replay it. g_data_out only
        /// receives the output of those replayed logins.
        /// </summary>
        private object g_data_in, g_data_out;
        /// <summary>
        /// Receives the error text of a replayed login; InicializaServer puts it into the
        /// COMException it throws.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// The first of the two arguments last given to Set_Appserver, kept so that a reconnect
        /// builds the channel with the same values.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Text appended to the exception type name when a call fails because the connection was
        /// lost or timed out; it asks the user to sign in again.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";



        /// <summary>
        /// The constructor leaves com null. Set_Appserver must therefore be called before any
        /// service method, and ProgramLogin before a reconnect can replay a login.
        /// </summary>
        public KactusComBridge()
        {
        }
        /// <summary>
        /// Rebuilds the channel from the stored Set_Appserver values and replays the last login.
        /// Only a result of exactly 1 counts as failure, which matches the code ProgramLogin
        /// returns on communication and timeout errors; any other value is accepted. A COMException
        /// thrown here propagates out of whichever catch clause called it.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                COMException cExcep = new COMException(g_Txterror);
                throw cExcep;
            }
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // Assigning a new channel here is what reconnects: every later call, and every retry
            // after InicializaServer, goes through this object.
            com = new ServiceWrapper<KactusComInterop.ServiceReference.IKactusWcfService>(valueA,valueB).Channel;
        }

        private void OnChannelFaulted(object _sender, EventArgs _e)
        {
        }


        #region Implementacion ILogin

        /// <summary>
        /// The input is saved before the call, even if the login fails, so reconnects replay the
        /// most recent attempt. On communication or timeout errors this returns the failure code 1
        /// with the exception message, which InicializaServer raises as a COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // A p_data_in that is not an object array fails this cast and drops to the last
                // catch clause. That clause reports only the message, without the type name.
                object[] arrArgs = (object[])p_data_in;
                object[] _p_data_out;
                int retVal = com.ProgramLogin(arrArgs, out _p_data_out, out p_txtError);
                p_data_out = _p_data_out;

                return retVal;
            }
            catch (FaultException ex)
            {
                COMException cExcep = new COMException(ex.Message);
                throw cExcep;
            }
            catch (CommunicationException ex)
            {
                // p_data_out is set to a boxed 0 instead of an array, so callers must check the
                // return code before reading it.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception excep)
            {
                COMException cExcep = new COMException(excep.Message);
                throw cExcep;
            }
        }

        #endregion Implementacion ILogin

        #region Funciones


        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrArgsIN;
            // DBNull input is sent as the one-element array { "" }. Any other value must be an
            // object array, because this cast sits outside the try and an InvalidCastException
            // would reach the caller unwrapped.
            if (pDataIN is System.DBNull)
            {
                arrArgsIN = new object[1];
                arrArgsIN[0] = "";
            }
            else
            {
                arrArgsIN = (object[])pDataIN;
            }
            try
            {
                object[] _pDataOUT;
                int retVal = com.Generic(arrArgsIN, out _pDataOUT);
                pDataOUT = _pDataOUT;
                return retVal;
            }
            catch (FaultException ex)
            {
                COMException cExcep = new COMException(ex.Message);
                throw cExcep;
            }
            catch (CommunicationException ex)
            {
                // Generic never reconnects. Communication errors and timeouts both report the
                // inactivity message joined directly to the type name.
                COMException cExcep = new COMException(ex.GetType().FullName+MensajeInactividad);
                throw cExcep;
            }
            catch (TimeoutException ex)
            {
                COMException cExcep = new COMException(ex.GetType().FullName + MensajeInactividad);
                throw cExcep;
            }
            catch (Exception excep)
            {
                COMException cExcep = new COMException(excep.GetType().FullName + excep.Message);
                throw cExcep;
            }
        }


        public DateTime BuscarFechaServidor()
        {

            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                COMException cExcep = new COMException(ex.Message);
                throw cExcep;
            }
            catch (CommunicationException ex)
            {
                // From here on, messages put two spaces between the type name and the text. None
                // of these methods reconnect except EjecutarSQL.
                COMException cExcep = new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
                throw cExcep;
            }
            catch (TimeoutException ex)
            {
                COMException cExcep = new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
                throw cExcep;
            }
            catch (Exception excep)
            {
                COMException cExcep = new COMException(excep.GetType().FullName + "  " + excep.Message);
                throw cExcep;
            }

        }


        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {

                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                COMException cExcep = new COMException(ex.Message);
                throw cExcep;
            }
            catch (CommunicationException ex)
            {
                COMException cExcep = new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
                throw cExcep;
            }
            catch (TimeoutException ex)
            {
                COMException cExcep = new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
                throw cExcep;
            }
            catch (Exception excep)
            {
                COMException cExcep = new COMException(excep.GetType().FullName + "  " + excep.Message);
                throw cExcep;
            }
        }


        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {

            try
            {
                // The cast is inside the try, so input that is not an object array becomes a
                // COMException whose text begins with System.InvalidCastException.
                object[] arrPrograma = (object[])pArrPrograma;

                object[] _pDataOUT;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua,out _pDataOUT);
                // pDataOUT receives the array the service filled in; the method itself returns
                // nothing.
                pDataOUT = _pDataOUT;
            }
            catch (FaultException ex)
            {
                COMException cExcep = new COMException(ex.Message);
                throw cExcep;
            }
            catch (CommunicationException ex)
            {
                COMException cExcep = new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
                throw cExcep;
            }
            catch (TimeoutException ex)
            {
                COMException cExcep = new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
                throw cExcep;
            }
            catch (Exception excep)
            {
                COMException cExcep = new COMException(excep.GetType().FullName + "  " + excep.Message);
                throw cExcep;
            }
        }


        public int GenerarRMT(object pDataIN)
        {

            try
            {
                // As in BuscarPathProgramaArreglo, a failed cast is reported as a COMException
                // naming InvalidCastException.
                object[] arrArgsIN = (object[])pDataIN;


                // Returns the service's integer result unchanged; the bridge attaches no meaning
                // to it.
                return com.GenerarRMT(arrArgsIN);
            }
            catch (FaultException ex)
            {
                COMException cExcep = new COMException(ex.Message);
                throw cExcep;
            }
            catch (CommunicationException ex)
            {
                COMException cExcep = new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
                throw cExcep;
            }
            catch (TimeoutException ex)
            {
                COMException cExcep = new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
                throw cExcep;
            }
            catch (Exception excep)
            {
                COMException cExcep = new COMException(excep.GetType().FullName + "  " + excep.Message);
                throw cExcep;
            }
        }


        public void AsignaEmpresa(object pDataIN)
        {

            try
            {
                // Input must be an object array, and a failed cast is reported like any other
                // local error.
                object[] arrArgsIN = (object[])pDataIN;

                com.AsignaEmpresa(arrArgsIN);

            }
            catch (FaultException ex)
            {
                COMException cExcep = new COMException(ex.Message);
                throw cExcep;
            }
            catch (CommunicationException ex)
            {
                COMException cExcep = new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
                throw cExcep;
            }
            catch (TimeoutException ex)
            {
                COMException cExcep = new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
                throw cExcep;
            }
            catch (Exception excep)
            {
                COMException cExcep = new COMException(excep.GetType().FullName + "  " + excep.Message);
                throw cExcep;
            }
        }

        /// <summary>
        /// Reconnects on communication or timeout errors but does not run the SQL again, as the
        /// first attempt may have reached the server before the connection was lost.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {

            try
            {
                // A non-array input is caught here as an InvalidCastException and reported as a
                // COMException with the two-space separator.
                object[] arrArgsIN = (object[])pDataIN;
                object[] _pDataOUT;
                // pStError is filled by the service only on a successful call. On any error an
                // exception is thrown instead, so no error text comes back through this parameter.
                int retVal = com.EjecutarSQL(arrArgsIN, out _pDataOUT, out pStError);
                pDataOUT = _pDataOUT;
                return retVal;

            }
            catch (FaultException ex)
            {
                COMException cExcep = new COMException(ex.Message);
                throw cExcep;
            }
            catch (CommunicationException ex)
            {
                // When the replayed login fails, its COMException carries the login error text and
                // replaces the inactivity message built on the next line.
                InicializaServer();
                COMException cExcep = new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
                throw cExcep;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                COMException cExcep = new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
                throw cExcep;
            }
            catch (Exception excep)
            {
                COMException cExcep = new COMException(excep.GetType().FullName + "  " + excep.Message);
                throw cExcep;
            }
        }



        #endregion Funciones

        public void Dispose()
        {
            // Nothing is released when Set_Appserver was never called and com is still null.
            if (com != null)
            {

                // A faulted channel is aborted because Close on a faulted WCF channel throws. A
                // healthy channel is closed gracefully, so the session ends normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {

                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }

            }

        }
    }
}
