using Jalvefen.Windows.Konfort.Contracts.Enums;

namespace Jalvefen.Windows.Konfort.Contracts
{
    /// <summary>
    /// Base for all messages. Context and command id pick the wire message, and AbstractCommand
    /// tells a request from its reply when they share an id.
    /// </summary>
    public abstract class KonfortCommand
    {
        // dati utili solo all 'utilizzatore
        public byte m_CommandID { get; protected set; }

        public ContextType m_Context { get; protected set; }

        public AbstractCommands AbstractCommand { get; protected set; }

        public KonfortCommand()
        {
            // dati utili all'utilizzatore e implementazioni (usati per filtrare e generare lo specifico messaggio)
            m_Context = ContextType.CTXT_SERVICE;
            // Subclasses must overwrite these defaults; otherwise the message looks like a
            // connection command with AbstractCommands.NONE.
            m_CommandID = 0x00;
            AbstractCommand = AbstractCommands.NONE;
        }
    }
}
