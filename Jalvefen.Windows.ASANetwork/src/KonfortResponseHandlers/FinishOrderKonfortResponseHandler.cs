/*
 * Handles an ORD_FINISH request in a fixed order, and leaves any other reply to PassOn. The ASA
 * report file is downloaded and handed to OrderCompleted, then cleared on the station and
 * announced by ReportCleared. Only then is a fresh order list sent back. A failed download or
 * clear stops the sequence, and the failed reply is returned instead.
 */
using Jalvefen.Windows.ASANetwork.Delegates;
using Jalvefen.Windows.ASANetwork.Interfaces;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Models;

namespace Jalvefen.Windows.ASANetwork.KonfortResponseHandlers
{
    /// <summary>
    /// The station has completed its order: its report is downloaded and handed on, then cleared
    /// on the station, which gets a fresh order list.
    /// </summary>
    internal class FinishOrderKonfortResponseHandler : KonfortResponseHandlerBase
    {
        public FinishOrderKonfortResponseHandler(KonfortResponseHandlerBase nextHandler, IKonfortConnection konfortConnection) : base(nextHandler, konfortConnection) { }

        internal event FinishOrderResponseOrderCompletedEventHandler OrderCompleted;

        internal event FinishOrderResponseReportClearedEventHandler ReportCleared;

        internal event ResponseHandlersGetOrdersEventHandler GetOrders;

        internal override KonfortReply HandleResponse(KonfortReply konfortReply)
        {
            if (!IsRequest(konfortReply, KonfortRequestType.ORD_FINISH, out var status)) return PassOn(konfortReply);

            logger.Info($"Downloading the report of order '{status.ID_order}'...");
            var report = konfortConnection.Send(new KCRappFileDownload(RAPP_FILE_ID.RAPP_FILE_ASA_REPORT)) as ReplyKCRappFileDownload;
            // A reply of another type becomes null through the as cast and is returned as null. In
            // that case, or when the reply is not ResultOk, the report is neither handed on nor
            // cleared.
            if (report == null || !report.ResultOk) return report;

            OrderCompleted?.Invoke(report.File as KonfortOrderReportFile);

            var cleared = konfortConnection.Send(new KCClearAsaReportData());
            // Clearing is sent only after OrderCompleted returns, so if a subscriber throws, the
            // report is never cleared on the station.
            if (cleared == null || !cleared.ResultOk) return cleared;
            ReportCleared?.Invoke();

            return SendOrderList(KonfortRequestType.ORD_FINISH, GetOrders?.Invoke(), status.ID_order);
        }
    }
}
