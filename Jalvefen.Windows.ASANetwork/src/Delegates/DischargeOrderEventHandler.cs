/*
 * Callback signature taking one OrderKey, matching the parameters of IOrdersClient.DischargeOrder.
 */
using Jalvefen.Windows.ASANetwork.Models;

namespace Jalvefen.Windows.ASANetwork.Delegates
{
    internal delegate void DischargeOrderEventHandler(OrderKey orderKey);
}
