/*
 * Acknowledges an ORD_PROGRESS request without sending anything to the station. It only logs at
 * trace level and returns the incoming reply unchanged; any other reply goes to PassOn.
 */
using Jalvefen.Windows.ASANetwork.Interfaces;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Enums;

namespace Jalvefen.Windows.ASANetwork.KonfortResponseHandlers
{
    /// <summary>
    /// The station is working on its order: there is nothing to send.
    /// </summary>
    internal class OrderProcessingResponseHandler : KonfortResponseHandlerBase
    {
        public OrderProcessingResponseHandler(KonfortResponseHandlerBase nextHandler, IKonfortConnection konfortConnection) : base(nextHandler, konfortConnection) { }

        internal override KonfortReply HandleResponse(KonfortReply konfortReply)
        {
            if (!IsRequest(konfortReply, KonfortRequestType.ORD_PROGRESS, out var status)) return PassOn(konfortReply);

            logger.Trace($"The station is processing order '{status.ID_order}'.");
            // The incoming reply itself is the result, since no command is sent for an order in
            // progress.
            return konfortReply;
        }
    }
}
