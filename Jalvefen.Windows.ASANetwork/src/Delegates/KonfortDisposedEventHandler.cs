namespace Jalvefen.Windows.ASANetwork.Delegates
{
    /// <summary>
    /// Разделя, когато устройство Konfort е било унищоже.
    /// (Describes the event handler we use, when a Konfort device has been disposed.)
    /// </summary>
    /// <param name="disposedDevice">Устройството Konfort, което е било премахнато (The Konfort device that was disposed.)</param>
    internal delegate void KonfortDisposedEventHandler(KonfortDevice disposedDevice);
}
