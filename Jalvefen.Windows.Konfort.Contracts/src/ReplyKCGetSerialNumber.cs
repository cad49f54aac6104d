using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Interfaces;

namespace Jalvefen.Windows.Konfort.Contracts
{
    /// <summary>
    /// The reply to KCGetSerialNumber, in the read-status context with byte 0x03. Besides the
    /// result it carries the serial number as a string.
    /// </summary>
    public class ReplyKCGetSerialNumber : KonfortReply
    {
        public static ContextType CONTEXT = ContextType.CTXT_READ_STATUS;
        public static byte COMMANDID = 0x03;
        public static AbstractCommands ABSTRACTCOMMAND = AbstractCommands.REPLYGETSERIALNUMBER;
        public string SerialNumber { get; private set; }

        public ReplyKCGetSerialNumber(byte result, string serialNumber) : base(result)
        {
            // The string is stored as received, whether null or empty, even when the result is
            // non-zero.
            SerialNumber = serialNumber;
            m_Context = CONTEXT;
            m_CommandID = COMMANDID;
            AbstractCommand = ABSTRACTCOMMAND;
        }
    }
}
