/*
 * Abstract base for a channel that connects, disconnects and sends KonfortCommand objects, leaving
 * the transport to subclasses. Subclasses report back by calling the protected On methods, which
 * forward to the events: replies together with their AbstractCommands tag, connection,
 * disconnection and connection errors.
 */
using Jalvefen.Windows.Konfort.Contracts.Enums;

namespace Jalvefen.Windows.Konfort.Contracts
{
    public abstract class KonfortChannelClient
    {
        public delegate void ChannelDebugInfoHandler(object sender, string Msg);

        public delegate void ChannelErrorConnectionHandler(object sender, string errorMsg);

        public delegate void ChannelConnectedHandler(object sender);

        public delegate void ChannelDisConnectedHandler(object sender);

        /// <summary>
        /// The tag lets subscribers pick the reply type from the command's AbstractCommand without
        /// type checks.
        /// </summary>
        public delegate void ReplyReceivedEventHandler(object sender, KonfortCommand reply, AbstractCommands commandType);

        public event ReplyReceivedEventHandler ReplyReceived;

        public event ChannelConnectedHandler ChannelConnected;

        public event ChannelDisConnectedHandler ChannelDisconnected;

        public event ChannelErrorConnectionHandler ChannelErrorConnection;

        public abstract void Connect();

        public abstract void Disconnect();

        public abstract void SendCommand(KonfortCommand aCommand);

        /// <summary>
        /// A byte field that subclasses share, set to 0xFF both here and in the constructor before
        /// any connection.
        /// </summary>
        protected byte m_IdConn = 0xFF;

        public KonfortChannelClient()
        {
            m_IdConn = 0xFF; // not valid 
        }

        /// <summary>
        /// The null check returns early when nobody has subscribed, because invoking a null event
        /// would throw NullReferenceException.
        /// </summary>
        protected void OnReplyReceived(object sender, KonfortCommand reply, AbstractCommands commandType)
        {
            if (ReplyReceived == null)
            {
                return;
            }

            ReplyReceived(sender, reply, commandType);
        }

        /// <summary>
        /// The same guard as OnReplyReceived. The sender is passed through unchanged, so a subclass
        /// can name itself or another object.
        /// </summary>
        protected void OnChannelConnected(object sender)
        {
            if (ChannelConnected == null)
            {
                return;
            }
            ChannelConnected(sender);
        }

        protected void OnChannelDisConnected(object sender)
        {
            if (ChannelDisconnected == null)
            {
                return;
            }

            ChannelDisconnected(sender);
        }

        /// <summary>
        /// The error text is passed as given, so subscribers get whatever message the subclass
        /// built.
        /// </summary>
        protected void OnChannelErrorConnection(object sender, string errorMsg)
        {
            if (ChannelErrorConnection == null)
            {
                return;
            }
            ChannelErrorConnection(sender, errorMsg);
        }
    }
}
