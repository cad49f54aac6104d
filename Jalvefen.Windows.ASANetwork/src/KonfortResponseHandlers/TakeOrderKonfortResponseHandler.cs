using System;
using Jalvefen.Windows.ASANetwork.Delegates;
using Jalvefen.Windows.ASANetwork.Interfaces;
using Jalvefen.Windows.ASANetwork.Models;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Enums;

namespace Jalvefen.Windows.ASANetwork.KonfortResponseHandlers
{
    /// <summary>
    /// The station wants to take an order: the order is taken for it and the station learns the
    /// outcome from a fresh order list, where a taken order carries the station's serial as ACKSN.
    /// </summary>
    internal class TakeOrderKonfortResponseHandler : KonfortResponseHandlerBase
    {
        public TakeOrderKonfortResponseHandler(KonfortResponseHandlerBase nextHandler, IKonfortConnection konfortConnection) : base(nextHandler, konfortConnection) { }

        internal event ResponseHandlersGetOrdersEventHandler GetOrders;

        internal event TakeOrderResponseTakeOrderEventHandler TakeOrder;

        internal override KonfortReply HandleResponse(KonfortReply konfortReply)
        {
            if (!IsRequest(konfortReply, KonfortRequestType.ORD_TAKE, out var status)) return PassOn(konfortReply);

            OrderKey orderKey = status.ID_order;
            try
            {
                var takeOrderResult = TakeOrder?.Invoke(orderKey);
                logger.Info($"Order '{orderKey}' taken: {takeOrderResult?.IsOrderTaken}. {takeOrderResult?.Reason}");
            }
            catch (Exception ex)
            {
                logger.Warn(ex, $"Order '{orderKey}' cannot be taken.");
            }

            return SendOrderList(KonfortRequestType.ORD_TAKE, GetOrders?.Invoke(), status.ID_order);
        }
    }
}
