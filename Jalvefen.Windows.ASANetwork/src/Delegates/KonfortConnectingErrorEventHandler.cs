namespace Jalvefen.Windows.ASANetwork.Delegates
{
    /// <summary>
    /// Разделете, което генерираме, когато не може да получим достъп до конфорт устройство.
    /// (Describes the delegate that we generate, when we cannot access a Konfort device.)
    /// </summary>
    /// <param name="konfortSerialNumber">Сериен номер на конфорт устройството (The Konfort device serial number.)</param>
    public delegate void KonfortConnectingErrorEventHandler(string konfortSerialNumber);
    
}
