using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Interfaces;

namespace Jalvefen.Windows.Konfort.Contracts
{
    /// <summary>
    /// The reply to KCGetStatus, in the read-status context with byte 0x2C. Alongside the result it
    /// carries a KonfortRequestType and an order identifier kept as a string.
    /// </summary>
    public class ReplyKCGetStatus : KonfortReply
    {
        public static ContextType CONTEXT = ContextType.CTXT_READ_STATUS;
        public static byte COMMANDID = 0x2C;
        public static AbstractCommands ABSTRACTCOMMAND = AbstractCommands.REPLYGETSTATUS;
        public KonfortRequestType KonfortRequestType { get; private set; }
        public string ID_order { get; private set; }

        /// <summary>
        /// Both payload values are stored without checks and can only be read afterwards, because
        /// their setters are private.
        /// </summary>
        public ReplyKCGetStatus(byte result, KonfortRequestType konfortRequestType, string id_order) : base(result)
        {
            ID_order = id_order;
            KonfortRequestType = konfortRequestType;
            m_Context = CONTEXT;
            m_CommandID = COMMANDID;
            AbstractCommand = ABSTRACTCOMMAND;
        }
    }
}
