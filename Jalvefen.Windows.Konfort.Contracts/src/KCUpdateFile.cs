using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Interfaces;

namespace Jalvefen.Windows.Konfort.Contracts
{
    /// <summary>
    /// A write-status command with byte 0x16 that pairs a file to write with its WFILE_UPDATE_ID.
    /// </summary>
    public class KCUpdateFile : KonfortCommand
    {
        public static ContextType CONTEXT = ContextType.CTXT_WRITE_STATUS;
        public static byte COMMANDID = 0x16;
        public static AbstractCommands ABSTRACTCOMMAND = AbstractCommands.UPDATEFILE;
        /// <summary>
        /// Stored as passed, with no null check, and replaceable afterwards.
        /// </summary>
        public IKonfortWriteFile FileUpdate { get; set; }
        public WFILE_UPDATE_ID FileID { get; private set; }
        /// <summary>
        /// Unset by the constructor, so it begins at 0. Callers can assign it to pick a block on
        /// the same instance.
        /// </summary>
        public uint BlockID { get; set; }

        public KCUpdateFile(IKonfortWriteFile fileUpdate, WFILE_UPDATE_ID fileID)
        {
            m_Context = CONTEXT;
            m_CommandID = COMMANDID;
            FileUpdate = fileUpdate;
            FileID = fileID;
            AbstractCommand = ABSTRACTCOMMAND;
        }
    }
}
