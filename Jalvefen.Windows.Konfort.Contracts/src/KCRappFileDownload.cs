using System;
using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Interfaces;

namespace Jalvefen.Windows.Konfort.Contracts
{
    /// <summary>
    /// A read-status request with command byte 0x19 for one file, identified by a RAPP_FILE_ID that
    /// is fixed at construction.
    /// </summary>
    public class KCRappFileDownload : KonfortCommand
    {
        public static ContextType CONTEXT = ContextType.CTXT_READ_STATUS;
        public static byte COMMANDID = 0x19;
        public static AbstractCommands ABSTRACTCOMMAND = AbstractCommands.RAPPFILEDOWNLOAD;
        public RAPP_FILE_ID FileID { get; private set; }
        /// <summary>
        /// The constructor does not set this, so it starts at 0 and callers can change it on the
        /// same instance.
        /// </summary>
        public UInt32 BlockID { get; set; }

        public KCRappFileDownload(RAPP_FILE_ID fileID)
        {
            m_Context = CONTEXT;
            m_CommandID = COMMANDID;
            FileID = fileID;
            AbstractCommand = ABSTRACTCOMMAND;
        }
    }
}
