/*
 * Parameterless signature that returns repair orders, unlike GetOrdersEventHandler, which takes a
 * serial number.
 */
using System.Collections.Generic;
using Jalvefen.Windows.Konfort.Contracts;

namespace Jalvefen.Windows.ASANetwork.Delegates
{
    internal delegate IEnumerable<RepairOrder> ResponseHandlersGetOrdersEventHandler();
}
