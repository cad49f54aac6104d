namespace Jalvefen.Windows.ASANetwork.Delegates
{
    /// <summary>
    /// Разделя, когато се случи грешка във връзката на Конфорт.
    /// (Describes the event handler we use, when an error occurs with the Konfort Connection.)
    /// </summary>
    public delegate void KonfortConnectionErrorEventHandler();
}
