/*
 * Callback signature that receives a Konfort order report file and returns nothing.
 */
using Jalvefen.Windows.Konfort.Contracts.Models;

namespace Jalvefen.Windows.ASANetwork.Delegates
{
    internal delegate void FinishOrderResponseOrderCompletedEventHandler(KonfortOrderReportFile orderReportFileContent);
}
