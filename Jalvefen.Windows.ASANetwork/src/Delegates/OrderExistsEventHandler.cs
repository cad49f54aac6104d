/*
 * Callback signature for a true or false check against one OrderKey.
 */
using Jalvefen.Windows.ASANetwork.Models;

namespace Jalvefen.Windows.ASANetwork.Delegates
{
    internal delegate bool OrderExistsEventHandler(OrderKey orderKey);
}
