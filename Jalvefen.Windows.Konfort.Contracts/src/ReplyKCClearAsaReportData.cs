using Jalvefen.Windows.Konfort.Contracts.Enums;

namespace Jalvefen.Windows.Konfort.Contracts
{
    /// <summary>
    /// The reply to KCClearAsaReportData: the same write-status context and byte 0x15, with only
    /// the inherited result byte as payload.
    /// </summary>
    public class ReplyKCClearAsaReportData : KonfortReply
    {
        public static ContextType CONTEXT = ContextType.CTXT_WRITE_STATUS;
        public static byte COMMANDID = 0x15;
        public static AbstractCommands ABSTRACTCOMMAND = AbstractCommands.REPLYCLEARASAREPORTDATA;

        /// <summary>
        /// The base stores the result first, and then this sets the tag so that subscribers can
        /// tell it apart.
        /// </summary>
        public ReplyKCClearAsaReportData(byte result) : base(result)
        {
            m_Context = CONTEXT;
            m_CommandID = COMMANDID;
            AbstractCommand = ABSTRACTCOMMAND;
        }
    }
}
