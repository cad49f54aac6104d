using Jalvefen.Windows.ASANetwork.Models;

namespace Jalvefen.Windows.ASANetwork.Delegates
{
    /// <summary>
    /// Raised by the take order response handler with the key of the order the station asks for;
    /// returns the outcome of the take.
    /// </summary>
    internal delegate TakeOrderResult TakeOrderResponseTakeOrderEventHandler(OrderKey orderKey);
}
