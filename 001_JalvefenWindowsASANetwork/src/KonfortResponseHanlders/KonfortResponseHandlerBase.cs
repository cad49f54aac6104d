using NLog;
using Jalvefen.Windows.ASANetwork.Interfaces;
using Jalvefen.Windows.Konfort.Contracts;

namespace Jalvefen.Windows.ASANetwork.KonfortResponseHanlders
{
    /// <summary>
    /// One link in a chain of handlers for device replies. Each link may deal with the reply itself
    /// or pass it to nextHandler, which is null at the end of the chain.
    /// </summary>
    internal abstract class KonfortResponseHandlerBase
    {
        protected readonly KonfortResponseHandlerBase nextHandler;
        protected readonly IKonfortConnection konfortConnection;

        protected readonly Logger logger = LogManager.GetCurrentClassLogger();

        public KonfortResponseHandlerBase(KonfortResponseHandlerBase nextHandler, IKonfortConnection konfortConnection)
        {
            // The log line is written before the fields are assigned, and a null next handler is
            // logged as an empty type name.
            logger.Debug($"Created instance of class '{GetType()}'. The next handler is of type '{nextHandler?.GetType()}'. Connection details: {konfortConnection}");
            this.nextHandler = nextHandler;
            this.konfortConnection = konfortConnection;
        }

        internal abstract KonfortReply HandleResponse(KonfortReply konfortReply);
    }
}
