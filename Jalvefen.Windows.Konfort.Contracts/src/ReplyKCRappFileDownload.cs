using System;
using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Interfaces;

namespace Jalvefen.Windows.Konfort.Contracts
{
    /// <summary>
    /// The reply to KCRappFileDownload, in the read-status context with byte 0x19. It pairs the
    /// result with an IKonfortReadFile and the RAPP_FILE_ID it belongs to.
    /// </summary>
    public class ReplyKCRappFileDownload : KonfortReply
    {
        public static ContextType CONTEXT = ContextType.CTXT_READ_STATUS;
        public static byte COMMANDID = 0x19;
        public static AbstractCommands ABSTRACTCOMMAND = AbstractCommands.REPLYRAPPFILEDOWNLOAD;
        /// <summary>
        /// Public set, so the file object can be replaced after construction.
        /// </summary>
        public IKonfortReadFile File { get; set; }
        public RAPP_FILE_ID FileID { get; private set; }
        /// <summary>
        /// Not set by the constructor, so it starts at 0 until a caller assigns it.
        /// </summary>
        public UInt32 BlockID { get; set; }

        public ReplyKCRappFileDownload(byte result, IKonfortReadFile file, RAPP_FILE_ID fileID) : base(result)
        {
            m_Context = CONTEXT;
            m_CommandID = COMMANDID;
            File = file;
            FileID = fileID;
            AbstractCommand = ABSTRACTCOMMAND;
        }
    }
}
