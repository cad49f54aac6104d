/*
 * Callback signature that is handed the affected KonfortDevice and returns nothing.
 */
namespace Jalvefen.Windows.ASANetwork.Delegates
{
    internal delegate void StateChangedEventHandler(KonfortDevice konfort);
}
