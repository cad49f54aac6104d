namespace Jalvefen.Windows.ASANetwork.Delegates
{
    /// <summary>
    /// Разгражда, когато сканера е намерил ново устройство Konfort.
    /// (Describes the event handler we use, when the scanner has found a new Konfort device.)
    /// </summary>
    /// <param name="konfort">Устройство за Konfort (The Konfort device.)</param>
    public delegate void KonfortDeviceFoundEventHandler(KonfortDevice konfort);
}
