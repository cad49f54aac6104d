using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Interfaces;

namespace Jalvefen.Windows.Konfort.Contracts
{
    /// <summary>
    /// The reply to KCWAlarm, in the write-status context with byte 0x14. Its only payload is the
    /// inherited result byte.
    /// </summary>
    public class ReplyKCWAlarm : KonfortReply
    {
        public static ContextType CONTEXT = ContextType.CTXT_WRITE_STATUS;
        public static byte COMMANDID = 0x14;
        public static AbstractCommands ABSTRACTCOMMAND = AbstractCommands.REPLYWALARM;

        /// <summary>
        /// It passes the result to the base, which sets ResultOk, and then replaces the base
        /// defaults with this class's statics.
        /// </summary>
        public ReplyKCWAlarm(byte result) : base(result)
        {
            m_Context = CONTEXT;
            m_CommandID = COMMANDID;
            AbstractCommand = ABSTRACTCOMMAND;
        }
    }
}
