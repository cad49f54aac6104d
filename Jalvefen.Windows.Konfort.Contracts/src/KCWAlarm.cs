using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Interfaces;

namespace Jalvefen.Windows.Konfort.Contracts
{
    /// <summary>
    /// A write-status command with byte 0x14. The ALARM_TYPE passed in is fixed at construction,
    /// and ReplyKCWAlarm answers with the same context and byte.
    /// </summary>
    public class KCWAlarm : KonfortCommand
    {
        public static ContextType CONTEXT = ContextType.CTXT_WRITE_STATUS;
        public static byte COMMANDID = 0x14;
        public static AbstractCommands ABSTRACTCOMMAND = AbstractCommands.WALARM;
        public ALARM_TYPE MessageType { get; private set; }

        public KCWAlarm(ALARM_TYPE messageType)
        {
            MessageType = messageType;
            m_Context = CONTEXT;
            m_CommandID = COMMANDID;
            AbstractCommand = ABSTRACTCOMMAND;
        }
    }
}
