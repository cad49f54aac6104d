/*
 * A read-status request with command byte 0x05. It carries a TVER_TYPE selector that is fixed at
 * construction and readable by whatever builds the outgoing message.
 */
using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Interfaces;

namespace Jalvefen.Windows.Konfort.Contracts
{
    public class KCGetVersion : KonfortCommand
    {
        public static ContextType CONTEXT = ContextType.CTXT_READ_STATUS;
        public static byte COMMANDID = 0x05;
        public static AbstractCommands ABSTRACTCOMMAND = AbstractCommands.GETVERSION;
        public TVER_TYPE Tver_Type { get; private set; }

        public KCGetVersion(TVER_TYPE tver_Type)
        {
            Tver_Type = tver_Type;
            m_Context = CONTEXT;
            m_CommandID = COMMANDID;
            AbstractCommand = ABSTRACTCOMMAND;
        }
    }
}
