namespace Jalvefen.Windows.ASANetwork.Delegates
{
    /// <summary>
    /// Разделя, когато работно устройство Konfort е било тихо откачено.
    /// (Describes the event handler we use, when a working Konfort device has been silently disconnected.)
    /// </summary>
    /// <param name="disconnectedDevice">Устройството Konfort, което е било изключено (The Konfort device that was silently disconnected).</param>
    internal delegate void KonfortDisconnectedEventHandler(KonfortDevice disconnectedDevice);
}
