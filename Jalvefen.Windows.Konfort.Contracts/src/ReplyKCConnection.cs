using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Interfaces;

namespace Jalvefen.Windows.Konfort.Contracts
{
    /// <summary>
    /// The reply to a connection request, in the service context with byte 0x00. Besides the result
    /// it carries a connection ID byte.
    /// </summary>
    public class ReplyKCConnection : KonfortReply
    {
        public static ContextType CONTEXT = ContextType.CTXT_SERVICE;
        public static byte COMMANDID = 0x00;
        public static AbstractCommands ABSTRACTCOMMAND = AbstractCommands.REPLYCONNECTION;
        public byte IDConn { get; private set; }

        /// <summary>
        /// IDConn is stored whatever the result, so callers should check ResultOk before using it.
        /// </summary>
        public ReplyKCConnection(byte result, byte idConn) : base(result)
        {
            m_Context = CONTEXT;
            m_CommandID = COMMANDID;
            IDConn = idConn;
            AbstractCommand = ABSTRACTCOMMAND;
        }
    }
}
