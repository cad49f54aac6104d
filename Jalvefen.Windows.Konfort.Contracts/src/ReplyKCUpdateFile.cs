using Jalvefen.Windows.Konfort.Contracts.Enums;

namespace Jalvefen.Windows.Konfort.Contracts
{
    /// <summary>
    /// The reply to KCUpdateFile, in the write-status context with byte 0x16. It echoes the
    /// WFILE_UPDATE_ID together with the result.
    /// </summary>
    public class ReplyKCUpdateFile : KonfortReply
    {
        public static ContextType CONTEXT = ContextType.CTXT_WRITE_STATUS;
        public static byte COMMANDID = 0x16;
        public static AbstractCommands ABSTRACTCOMMAND = AbstractCommands.REPLYUPDATEFILE;
        public WFILE_UPDATE_ID FileID { get; private set; }

        /// <summary>
        /// The file ID comes before the result here, the reverse of the other replies, so the
        /// arguments must be passed in this order.
        /// </summary>
        public ReplyKCUpdateFile(WFILE_UPDATE_ID fileID, byte result): base(result)
        {
            m_Context = CONTEXT;
            m_CommandID = COMMANDID;
            FileID = fileID;
            AbstractCommand = ABSTRACTCOMMAND;
        }
    }
}
