/*
 * A parameterless request in the read-status context with command byte 0x2C. ReplyKCGetStatus
 * carries the same context and byte and returns a request type and an order string.
 */
using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Interfaces;

namespace Jalvefen.Windows.Konfort.Contracts
{
    public class KCGetStatus : KonfortCommand
    {
        public static ContextType CONTEXT = ContextType.CTXT_READ_STATUS;
        public static byte COMMANDID = 0x2C;
        public static AbstractCommands ABSTRACTCOMMAND = AbstractCommands.GETSTATUS;

        public KCGetStatus()
        {
            m_Context = CONTEXT;
            m_CommandID = COMMANDID;
            AbstractCommand = ABSTRACTCOMMAND;
        }
    }
}
