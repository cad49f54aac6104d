using System;
using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Interfaces;

namespace Jalvefen.Windows.Konfort.Contracts
{
    /// <summary>
    /// The reply to KCGetVersion, in the read-status context with byte 0x05. It holds three 16-bit
    /// numbers named major, minor and debug, and three single characters, all taken from the
    /// constructor arguments in that order.
    /// </summary>
    public class ReplyKCGetVersion : KonfortReply
    {
        public static ContextType CONTEXT = ContextType.CTXT_READ_STATUS;
        public static byte COMMANDID = 0x05;
        public static AbstractCommands ABSTRACTCOMMAND = AbstractCommands.REPLYGETVERSION;
        public UInt16 Major { get; private set; }
        public UInt16 Minor { get; private set; }
        public UInt16 Debug { get; private set; }
        public char NameRes0 { get; private set; }
        public char NameRes1 { get; private set; }
        public char NameRes2 { get; private set; }

        /// <summary>
        /// The constructor takes no arguments for these two properties, so it leaves the enum at
        /// its zero value and the number at 0.
        /// </summary>
        public KonfortRequestType KonfortRequestType { get; private set; }
        public UInt32 ID_order { get; private set; }

        /// <summary>
        /// The arguments map one to one onto the properties in the same order. Swapping any two of
        /// them at a call site would compile and go unnoticed.
        /// </summary>
        public ReplyKCGetVersion(byte result, UInt16 major, UInt16 minor, UInt16 debug, char nameRes0, char nameRes1, char nameRes2) : base(result)
        {
            Major = major;
            Minor = minor;
            Debug = debug;
            NameRes0 = nameRes0;
            NameRes1 = nameRes1;
            NameRes2 = nameRes2;
            m_Context = CONTEXT;
            m_CommandID = COMMANDID;
            AbstractCommand = ABSTRACTCOMMAND;
        }
    }
}
