/*
 * Answers an ORD_GET_LIST request by sending the list returned by GetOrders, with the request type
 * and the order id from the status. The list is null when nobody subscribes. Any other reply goes
 * to PassOn.
 */
using Jalvefen.Windows.ASANetwork.Delegates;
using Jalvefen.Windows.ASANetwork.Interfaces;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Enums;

namespace Jalvefen.Windows.ASANetwork.KonfortResponseHandlers
{
    /// <summary>
    /// The station asks for the order list: the orders it may take are sent to it.
    /// </summary>
    internal class GetListKonfortResponseHandler : KonfortResponseHandlerBase
    {
        public GetListKonfortResponseHandler(KonfortResponseHandlerBase nextHandler, IKonfortConnection konfortConnection) : base(nextHandler, konfortConnection) { }

        internal event ResponseHandlersGetOrdersEventHandler GetOrders;

        internal override KonfortReply HandleResponse(KonfortReply konfortReply)
        {
            if (!IsRequest(konfortReply, KonfortRequestType.ORD_GET_LIST, out var status)) return PassOn(konfortReply);

            logger.Trace("Sending the order list to the station.");
            // Unlike the discharge and finish handlers, no event changes any state first, so the
            // list alone is the answer.
            return SendOrderList(KonfortRequestType.ORD_GET_LIST, GetOrders?.Invoke(), status.ID_order);
        }
    }
}
