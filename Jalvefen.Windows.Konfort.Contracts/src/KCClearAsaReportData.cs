/*
 * A command with no parameters. Its constructor overwrites the KonfortCommand defaults with the
 * write-status context, command byte 0x15 and its abstract tag. Its reply class uses the same
 * byte.
 */
using Jalvefen.Windows.Konfort.Contracts.Enums;

namespace Jalvefen.Windows.Konfort.Contracts
{
    public class KCClearAsaReportData : KonfortCommand
    {
        public static ContextType CONTEXT = ContextType.CTXT_WRITE_STATUS;
        public static byte COMMANDID = 0x15;
        public static AbstractCommands ABSTRACTCOMMAND = AbstractCommands.CLEARASAREPORTDATA;

        public KCClearAsaReportData()
        {
            m_Context = CONTEXT;
            m_CommandID = COMMANDID;
            AbstractCommand = ABSTRACTCOMMAND;
        }
    }
}
