/*
 * Handles a station reply that reports an ORD_DISCHARGE request, and leaves any other reply to
 * PassOn. The discharged order's id is raised through DischargeOrder. The order list from
 * GetOrders is then sent back with SendOrderList, tagged with the request type and that order id.
 */
using Jalvefen.Windows.ASANetwork.Delegates;
using Jalvefen.Windows.ASANetwork.Interfaces;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Enums;

namespace Jalvefen.Windows.ASANetwork.KonfortResponseHandlers
{
    /// <summary>
    /// The station gives its order up: the order is discharged and the station gets a fresh order
    /// list.
    /// </summary>
    internal class DischargeOrderResponseHandler : KonfortResponseHandlerBase
    {
        public DischargeOrderResponseHandler(KonfortResponseHandlerBase nextHandler, IKonfortConnection konfortConnection) : base(nextHandler, konfortConnection) { }

        internal event ResponseHandlersGetOrdersEventHandler GetOrders;

        internal event DischargeOrderEventHandler DischargeOrder;

        internal override KonfortReply HandleResponse(KonfortReply konfortReply)
        {
            if (!IsRequest(konfortReply, KonfortRequestType.ORD_DISCHARGE, out var status)) return PassOn(konfortReply);

            logger.Info($"The station discharges order '{status.ID_order}'.");
            DischargeOrder?.Invoke(status.ID_order);

            // GetOrders is invoked only after DischargeOrder has run, so the list is read once the
            // discharge is done. With no GetOrders subscriber, null goes to SendOrderList.
            return SendOrderList(KonfortRequestType.ORD_DISCHARGE, GetOrders?.Invoke(), status.ID_order);
        }
    }
}
