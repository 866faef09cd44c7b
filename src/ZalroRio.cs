/*
 * Exposes a remote service to COM callers by forwarding each call over a WCF channel. Each method
 * converts COM variants such as DBNull or a boxed object into the object arrays the service
 * contract expects, and turns failures into COMException. Set_Appserver has to run first, since it
 * records host and port and builds the channel. ProgramLogin saves its input, so some methods can
 * recover from a CommunicationException, and a few from a TimeoutException, by calling
 * InicializaServer, which rebuilds the channel and replays that login before the call is retried
 * once. Dispose closes or aborts the channel depending on its state.
 */
namespace RenleTec
{
    using System;
    using System.ServiceModel;
    using KactusDiscovery;
    using System.Runtime.InteropServices;


    /// <summary>
    /// AutoDual exposes the class's own public members to COM through a dual interface, and the
    /// ProgId lets late-bound clients create it by name. The Guid fixes its COM class identity, so
    /// changing it breaks existing registrations.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("0A36A359-7B34-4981-A644-CCE3B423D45F"), ProgId("RenleTec.ZalroRio")]
    public class ZalroRio : IAppServerClient, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, and replaced by a fresh channel on every reconnect; every
        /// call goes through whichever instance is current.
        /// </summary>
        private ServiceReference.IZalroRioWCF channel;
        /// <summary>
        /// Shown to the caller in place of the real exception message when a timeout or a
        /// communication failure is not retried.
        /// </summary>
        private string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Input of the last ProgramLogin call, kept so InicializaServer can replay the same login
        /// on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the output and error text of a replayed login; g_Txterror becomes the
        /// COMException message when that replay returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port last passed to Set_Appserver, reused when the channel is rebuilt.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// A null result from the service is returned as DBNull.Value, which COM receives as a null
        /// variant rather than an empty reference. Both communication failures and timeouts lead to
        /// one reconnect and retry.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = this.channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (FaultException exception)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // above that one; otherwise errors reported by the service would trigger a
                // reconnect instead of reaching the caller.
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and replays the login, then calls once more; anything the retry
                // throws is not caught here and reaches the caller without being wrapped in
                // COMException.
                this.InicializaServer();
                object result = this.channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (TimeoutException)
            {
                // TimeoutException is not a CommunicationException, so it needs its own handler to
                // get the same retry.
                this.InicializaServer();
                object result = this.channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (Exception exception)
            {
                // The type name is joined to the message with no separator, for example an
                // InvalidCastException yields "System.InvalidCastException" immediately followed
                // by its message text.
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command becomes an empty string before it is sent.
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            // The contract needs an array: an object[] is passed as is, DBNull (already turned
            // into "") becomes { "" }, and a single value such as 5 becomes { 5 }. Because this
            // runs before the try, every kind of input gets through this step.
            object[] paramArray = (Params is object[]) ? ((object[]) Params) : new object[] { Params };
            try
            {
                object result = this.channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramArray, ref OwnerData);
                // The caller's Params is reset to an empty string after every successful call; any
                // values the server wrote back to paramArray are not returned.
                Params = "";
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                // Retries with the same paramArray and OwnerData after reconnecting; as on the
                // first attempt, Params is cleared afterwards.
                object result = this.channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramArray, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                object result = this.channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramArray, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // DBNull becomes the one-element array { "" }. Any other value must already be an
            // object[]; a different type raises InvalidCastException here, outside the try, so it
            // reaches the caller unwrapped.
            object[] dataIN = !(Data is DBNull) ? ((object[]) Data) : new object[] { "" };
            try
            {
                return this.channel.AS_DataRequest(ProviderName, dataIN);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                // Only communication failures are retried here; a timeout is reported instead.
                return this.channel.AS_DataRequest(ProviderName, dataIN);
            }
            catch (TimeoutException exception)
            {
                // Timeouts are not retried; the caller sees the type name followed directly by
                // InactivityMessage.
                throw new COMException(exception.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as AS_DataRequest: one retry after a communication failure, and
        /// a timeout reported with InactivityMessage.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return this.channel.AS_GetProviderNames();
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.channel.AS_GetProviderNames();
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// OwnerData goes to the service by reference, so whatever the server writes back replaces
        /// the caller's value; retry and timeout handling match AS_GetProviderNames.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Same handling as AS_GetParams; Row is sent as received, with no DBNull or array
        /// conversion.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, nothing is retried here: a communication failure is
        /// reported with its own message, and a timeout with InactivityMessage.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.channel.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Login errors from the service come back through p_txtError and the return value. A
        /// communication failure or timeout is reported the same way instead of being thrown, while
        /// faults and other exceptions still become COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast and the call, so it is kept even when the login fails, and
                // InicializaServer will replay exactly this input.
                g_data_in = p_data_in;
                // A non-array input fails here and is caught by the last handler, which reports
                // only the message, without the type name.
                object[] dataIN = (object[])p_data_in;
                object[] dataOUT;
                int result = channel.ProgramLogin(dataIN, out dataOUT, out p_txtError);
                p_data_out = dataOUT;
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                // p_data_out gets a boxed 0 rather than an array, and the method returns 0.
                p_data_out = 0;
                p_txtError = exception.Message;
                return 0;
            }
            catch (TimeoutException exception)
            {
                p_data_out = 0;
                p_txtError = exception.Message;
                return 0;
            }

            catch (Exception exception)
            {
                throw new COMException(exception.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            // DBNull becomes { "" }; other values are cast outside the try, so a non-array input
            // surfaces as an InvalidCastException, not a COMException.
            object[] dataIN = !(pDataIN is DBNull) ? ((object[])pDataIN) : new object[] { "" };
            try
            {
                object[] dataOUT;
                int result = channel.Generic(dataIN, out dataOUT);
                pDataOUT = dataOUT;
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                // No retry here; both communication failures and timeouts are reported with
                // InactivityMessage.
                throw new COMException(exception.GetType().FullName + this.InactivityMessage);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// No retry: communication failures and timeouts report InactivityMessage, and other errors
        /// their own message, each after the type name and two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return channel.BuscarFechaServidor();
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// Same error handling as BuscarFechaServidor, with no retry.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                channel.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a non-array argument comes back as a
                // COMException naming InvalidCastException.
                object[] arrPrograma = (object[])pArrPrograma;

                object[] dataOUT;
                channel.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOUT);
                pDataOUT = dataOUT;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Same handling as BuscarPathProgramaArreglo: the cast is inside the try and
                // nothing is retried.
                object[] dataIN = (object[])pDataIN;
                return channel.GenerarRMT(dataIN);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }

        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The same cast-inside-try and no-retry handling applies here.
                object[] dataIN = (object[])pDataIN;
                channel.AsignaEmpresa(dataIN);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// Communication failures and timeouts both trigger a reconnect and one retry, as in
        /// AS_ApplyUpdates; errors in the retry propagate unwrapped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dataIN = (object[])pDataIN;
                object[] dataOUT;

                int result = channel.EjecutarSQL(dataIN, out dataOUT, out pStError);
                pDataOUT = dataOUT;
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();

                // dataIN from the try block is out of scope here, so the input is cast again for
                // the retry.
                object[] dataIN = (object[])pDataIN;
                object[] dataOUT;

                int result = channel.EjecutarSQL(dataIN, out dataOUT, out pStError);

                pDataOUT = dataOUT;
                return result;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();

                object[] dataIN = (object[])pDataIN;
                object[] dataOUT;

                int result = channel.EjecutarSQL(dataIN, out dataOUT, out pStError);

                pDataOUT = dataOUT;
                return result;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }


        /// <summary>
        /// Set_Appserver with the saved host and port aborts the old channel and builds a new one,
        /// then the saved login is replayed. A result of 1 throws with the server's error text,
        /// which stops the caller before its retry.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(this.g_host, this.g_port);
            // A replay that itself fails to communicate makes ProgramLogin return 0 instead of
            // throwing, so the caller goes on to retry on the new channel.
            if (this.ProgramLogin(this.g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(this.g_Txterror);
            }
        }

        /// <summary>
        /// Must be called before any other member, since the channel stays null until then. The host
        /// (valueA) and port (valueB) are kept so a reconnect can rebuild the same channel. The
        /// channel it replaces is aborted, since after a dropped connection it can't be closed cleanly.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            this.g_host = valueA;
            this.g_port = valueB;
            if (this.channel != null)
            {
                ((IClientChannel)this.channel).Abort();
            }
            this.channel = new ServiceWrapper<ServiceReference.IZalroRioWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Close on a faulted channel throws, so a faulted one is aborted and any other is closed
        /// normally. Nothing happens when Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if (this.channel != null)
            {
                if (((IClientChannel)this.channel).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)this.channel).Abort();
                }
                else
                {
                    ((IClientChannel)this.channel).Close();
                }
            }
        }
    }
}
