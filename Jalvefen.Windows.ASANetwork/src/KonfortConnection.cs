/*
 * Turns an event-driven channel client into a blocking connection with one command in flight at a
 * time. Open, Close and Send each start a channel operation and then block on a
 * ManualResetEventSlim until one of the channel event handlers sets it. State is read and written
 * under a lock on the channel client. It moves from INITIALIZED to CONNECTING and CONNECTED, and
 * then to NOT_CONNECTED, FAULTED or DISCONNECTED on errors, timeouts or disconnection. Send and
 * the reply handler share replyReceived. A channel fault during a Send sets the same event as a
 * reply, so the waiting Send wakes up and sees the changed state.
 */
using System;
using System.Threading;
using NLog;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.ASANetwork.Delegates;
using Jalvefen.Windows.ASANetwork.Enums;
using Jalvefen.Windows.ASANetwork.Exceptions;
using Jalvefen.Windows.ASANetwork.Interfaces;

namespace Jalvefen.Windows.ASANetwork
{
    public class KonfortConnection : IKonfortConnection
    {
        #region Fields

        /// <summary>
        /// Also the lock object for State, so State reads and writes stay atomic with respect to
        /// each other.
        /// </summary>
        private readonly KonfortChannelClient konfortChannelClient;
        /// <summary>
        /// Set by ChannelConnected and reset in Open's finally, so each Open waits for a fresh
        /// signal.
        /// </summary>
        private readonly ManualResetEventSlim connectionWaitHandle = new ManualResetEventSlim();
        /// <summary>
        /// Set by ChannelDisconnected; Close waits on it and then resets it.
        /// </summary>
        private readonly ManualResetEventSlim disconnectionWaitHandle = new ManualResetEventSlim();
        /// <summary>
        /// Set by a reply or by a fault while connected. Send also locks on this object so that
        /// concurrent sends run one at a time.
        /// </summary>
        private readonly ManualResetEventSlim sendCommandResetEvent = new ManualResetEventSlim();

        private readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Open converts this to 3000 ms for its wait.
        /// </summary>
        private readonly TimeSpan connectionTimeOut = TimeSpan.FromSeconds(3);

        /// <summary>
        /// Written by the reply handler and read by Send after its wait. It is null when the
        /// incoming command is not a KonfortReply.
        /// </summary>
        private KonfortReply replyReceived;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Handlers are attached before any Connect call, so no channel event can be raised before
        /// they are in place.
        /// </summary>
        public KonfortConnection(KonfortChannelClient konfortChannelClient)
        {
            this.konfortChannelClient = konfortChannelClient;
            this.konfortChannelClient.ChannelConnected += KonfortChannelClient_ChannelConnected;
            this.konfortChannelClient.ChannelDisconnected += KonfortChannelClient_ChannelDisconnected;
            this.konfortChannelClient.ChannelErrorConnection += KonfortChannelClient_ChannelErrorConnection;
            this.konfortChannelClient.ReplyReceived += KonfortChannelClient_ReplyReceived;
            State = KonfortConnectionState.INITIALIZED;
        }

        #endregion Constructors

        #region Events

        public event KonfortConnectionClosedEventHandler ConnectionClosed;
        public event KonfortConnectionErrorEventHandler ConnectionError;

        #endregion Events

        #region Properties

        private KonfortConnectionState state;

        public KonfortConnectionState State
        {
            get
            {
                lock (konfortChannelClient)
                {
                    return state;
                }
            }
            private set
            {
                lock (konfortChannelClient)
                {
                    state = value;
                }
            }
        }

        #endregion Properties

        #region Event handlers

        private void KonfortChannelClient_ChannelErrorConnection(object sender, string errorMsg)
        {
            // Errors after a fault are ignored, so ConnectionError is raised once per fault.
            if (State == KonfortConnectionState.FAULTED) return;

            if (State == KonfortConnectionState.CONNECTING)
            {
                logger?.Error($"Connecting to konfort failed(ERR: {errorMsg}.");
                // connectionWaitHandle is not set here, so a pending Open keeps waiting until its
                // 3 second timeout and returns false. Its finally leaves NOT_CONNECTED unchanged.
                State = KonfortConnectionState.NOT_CONNECTED;
                ConnectionError?.Invoke();
                return;
            }

            if (State == KonfortConnectionState.CONNECTED)
            {
                logger?.Debug($"Channel connection faulted(ERR: {errorMsg}.");
                State = KonfortConnectionState.FAULTED;
                ConnectionError?.Invoke();
                // Wakes a Send blocked on its reply; that Send then sees FAULTED and throws.
                sendCommandResetEvent.Set();
                return;
            }

            // An error in any other state (for example a late one after Open timed out and set
            // DISCONNECTED) is only logged: the channel's event thread must not throw.
            logger?.Error($"Unexpected channel connection error with Konfort connection in state '{State}'. Details: {errorMsg}");
        }

        private void KonfortChannelClient_ChannelConnected(object sender)
        {
            logger?.Debug("Channel connection completed.");

            State = KonfortConnectionState.CONNECTED;
            // The state is updated before the signal, so Open's caller sees CONNECTED as soon as
            // Open returns true.
            connectionWaitHandle.Set();
        }

        private void KonfortChannelClient_ReplyReceived(object sender, KonfortCommand reply, AbstractCommands commandType)
        {
            // Any reply, whatever its commandType, completes the wait of the current Send.
            replyReceived = reply as KonfortReply;
            sendCommandResetEvent.Set();
        }

        private void KonfortChannelClient_ChannelDisconnected(object sender)
        {
            logger?.Debug("Channel disconnection completed. Firing 'ConnectionClosed' event.");

            // The state changes and ConnectionClosed is raised before Close is released.
            State = KonfortConnectionState.DISCONNECTED;
            ConnectionClosed?.Invoke();
            disconnectionWaitHandle.Set();
        }

        #endregion Event handlers

        #region Methods

        /// <summary>
        /// Executes the channel connection.
        /// </summary>
        public bool Open()
        {
            bool connectionCompleted = false;
            try
            {
                // An already open connection returns true without reconnecting.
                if (State == KonfortConnectionState.CONNECTED) return true;

                logger?.Debug("Connecting to konfort device channel...");

                State = KonfortConnectionState.CONNECTING;
                konfortChannelClient.Connect();

                logger?.Trace("Waiting for connection completed...");

                // The assignment records the outcome for the finally block. Example: if no
                // ChannelConnected arrives within 3000 ms, Wait returns false and Open returns
                // false.
                return connectionCompleted = connectionWaitHandle.Wait((int)connectionTimeOut.TotalMilliseconds);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // A timeout leaves the state at CONNECTING, so it is moved to DISCONNECTED. The
                // reset stops a late connected signal from satisfying the next Open.
                if (!connectionCompleted && State == KonfortConnectionState.CONNECTING) State = KonfortConnectionState.DISCONNECTED;
                connectionWaitHandle.Reset();
            }
        }

        /// <summary>
        /// Executes the channel disconnection.
        /// </summary>
        public void Close()
        {
            try
            {
                // Close does nothing unless the state is CONNECTED, including when it is FAULTED.
                if (State != KonfortConnectionState.CONNECTED)
                {
                    logger?.Debug($"Konfort channel is not opened. Current channel state: '{State}'.");
                    return;
                }

                logger?.Debug("Disconnecting channel");
                konfortChannelClient.Disconnect();

                logger?.Trace("Waiting for disconnection completed...");
                // Waits with no timeout until the channel raises ChannelDisconnected.
                disconnectionWaitHandle.Wait();
                disconnectionWaitHandle.Reset();
            }
            catch (Exception e)
            {
                // Any failure, including one from Disconnect, is rethrown wrapped, with the state
                // at that moment in the message.
                throw new Exception($"An error has occurred while trying to close connection from the state '{State}'. See the inner exception for details.", e);
            }
        }

        /// <summary>
        /// Sends the command to the connected konfort
        /// </summary>
        /// <param name="command">Command to send</param>
        public KonfortReply Send(KonfortCommand command)
        {
            // The state is checked before taking the lock, so a fault between the check and the
            // send is reported when the reply wait ends.
            if (State != KonfortConnectionState.CONNECTED) throw new SendCommandException((int)command.m_CommandID, State);

            try
            {
                lock (sendCommandResetEvent)
                {
                    // A reply or signal left over from before this command is dropped.
                    sendCommandResetEvent.Reset();
                    replyReceived = null;
                    konfortChannelClient.SendCommand(command);
                    // No reply within 10 seconds, or a channel fault while waiting, fails the send.
                    if (!sendCommandResetEvent.Wait(10000))
                        throw new TimeoutException($"No reply to command '{command.m_CommandID}' within 10 seconds.");
                    // Tells a wake caused by a fault apart from a real reply.
                    sendCommandResetEvent.Reset();
                    if (State != KonfortConnectionState.CONNECTED)
                        throw new SendCommandException((int)command.m_CommandID, State);

                    // May be null if the reply could not be cast to KonfortReply.
                    return replyReceived;
                }
            }
            catch (Exception e)
            {
                // Every exception is wrapped again in a SendCommandException that keeps the
                // original as inner exception. This includes the timeout and the state exception
                // thrown inside the lock.
                throw new SendCommandException((int)command.m_CommandID, State, e);
            }
        }

        #endregion Methods
    }
}
