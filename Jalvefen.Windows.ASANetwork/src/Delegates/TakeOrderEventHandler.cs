/*
 * Callback signature matching IOrdersClient.TakeOrder: an order key and serial number in, a
 * TakeOrderResult out.
 */
using Jalvefen.Windows.ASANetwork.Models;

namespace Jalvefen.Windows.ASANetwork.Delegates
{
    internal delegate TakeOrderResult TakeOrderEventHandler(OrderKey orderKey, string konfortSerialNumber);
}
