namespace Jalvefen.Windows.ASANetwork.Delegates
{
    /// <summary>
    /// Разделя, когато връзката на Konfort е затворена.
    /// (Describes the event handler we use, when a Konfort Connection is closed.)
    /// </summary>
    public delegate void KonfortConnectionClosedEventHandler();
}
