namespace Jalvefen.Windows.ASANetwork.Delegates
{
    /// <summary>
    /// Raised once the service report of a finished order has been cleared on the station.
    /// </summary>
    internal delegate void FinishOrderResponseReportClearedEventHandler();
}
