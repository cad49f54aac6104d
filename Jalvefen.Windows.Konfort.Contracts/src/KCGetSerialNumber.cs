/*
 * A parameterless request in the read-status context with command byte 0x03. The constructor
 * copies the public static values into the base properties.
 */
using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Interfaces;

namespace Jalvefen.Windows.Konfort.Contracts
{
    public class KCGetSerialNumber : KonfortCommand
    {
        public static ContextType CONTEXT = ContextType.CTXT_READ_STATUS;
        public static byte COMMANDID = 0x03;
        public static AbstractCommands ABSTRACTCOMMAND = AbstractCommands.GETSERIALNUMBER;

        /// <summary>
        /// The statics are not readonly and are read at each construction, so reassigning them
        /// changes only instances made afterwards.
        /// </summary>
        public KCGetSerialNumber()
        {
            m_Context = CONTEXT;
            m_CommandID = COMMANDID;
            AbstractCommand = ABSTRACTCOMMAND;
        }
    }
}
