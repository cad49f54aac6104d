/*
 * Callback signature that resolves a numeric order id to a KonfortDevice.
 */
namespace Jalvefen.Windows.ASANetwork.Delegates
{
    internal delegate KonfortDevice GetWorkingDeviceEventHandler(uint orderId);
}
