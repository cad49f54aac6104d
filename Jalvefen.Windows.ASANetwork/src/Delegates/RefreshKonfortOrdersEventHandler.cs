/*
 * Parameterless void signature, used as the type of the IOrdersClient.RefreshOrders event.
 */
namespace Jalvefen.Windows.ASANetwork.Delegates
{
    internal delegate void RefreshKonfortOrdersEventHandler();
}
