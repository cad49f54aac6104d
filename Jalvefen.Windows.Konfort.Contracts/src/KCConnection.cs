/*
 * Builds a connection request in the service context with command byte 0x00. It also carries the
 * action and permission to request, which are fixed at construction because their setters are
 * private.
 */
using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Interfaces;

namespace Jalvefen.Windows.Konfort.Contracts
{
    public class KCConnection : KonfortCommand
    {
        public static ContextType CONTEXT = ContextType.CTXT_SERVICE;
        public static byte COMMANDID = 0x00;
        public static AbstractCommands ABSTRACTCOMMAND = AbstractCommands.CONNECTION;
        public CONN_ACTION Action { get; private set; }
        public PRM_TYPE Permission { get; private set; }

        public KCConnection(CONN_ACTION action, PRM_TYPE permission)
        {
            m_Context = CONTEXT;
            m_CommandID = COMMANDID;
            Action = action;
            Permission = permission;
            // The base constructor already sets the service context and 0x00, so this assignment
            // is what moves the tag off NONE.
            AbstractCommand = ABSTRACTCOMMAND;
        }
    }
}
