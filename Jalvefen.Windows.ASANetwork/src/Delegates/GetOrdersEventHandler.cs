/*
 * Callback signature mapping a requesting serial number to repair orders, like
 * IOrdersClient.GetOrders.
 */
using System.Collections.Generic;
using Jalvefen.Windows.Konfort.Contracts;

namespace Jalvefen.Windows.ASANetwork.Delegates
{
    internal delegate IEnumerable<RepairOrder> GetOrdersEventHandler
        (string requestingKonfortSerialNumber);
}
