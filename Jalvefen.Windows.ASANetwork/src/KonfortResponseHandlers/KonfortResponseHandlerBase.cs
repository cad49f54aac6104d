using System.Collections.Generic;
using System.Linq;
using NLog;
using Jalvefen.Windows.ASANetwork.Interfaces;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Models;

namespace Jalvefen.Windows.ASANetwork.KonfortResponseHandlers
{
    /// <summary>
    /// One link in a chain of handlers for device replies. Each link may deal with the reply itself
    /// or pass it to nextHandler, which is null at the end of the chain.
    /// </summary>
    internal abstract class KonfortResponseHandlerBase
    {
        protected readonly KonfortResponseHandlerBase nextHandler;
        protected readonly IKonfortConnection konfortConnection;

        protected readonly Logger logger = LogManager.GetCurrentClassLogger();

        public KonfortResponseHandlerBase(KonfortResponseHandlerBase nextHandler, IKonfortConnection konfortConnection)
        {
            // The log line is written before the fields are assigned, and a null next handler is
            // logged as an empty type name.
            logger.Debug($"Created instance of class '{GetType()}'. The next handler is of type '{nextHandler?.GetType()}'. Connection details: {konfortConnection}");
            this.nextHandler = nextHandler;
            this.konfortConnection = konfortConnection;
        }

        internal abstract KonfortReply HandleResponse(KonfortReply konfortReply);

        /// <summary>
        /// True when the reply is a successful status reply whose station request is the given one.
        /// </summary>
        protected static bool IsRequest(KonfortReply konfortReply, KonfortRequestType requestType, out ReplyKCGetStatus status)
        {
            status = konfortReply as ReplyKCGetStatus;
            return status != null && status.ResultOk && status.KonfortRequestType == requestType;
        }

        /// <summary>
        /// Hands the reply to the next handler; at the end of the chain it comes back as it is.
        /// </summary>
        protected KonfortReply PassOn(KonfortReply konfortReply) => nextHandler?.HandleResponse(konfortReply) ?? konfortReply;

        /// <summary>
        /// Sends the order list to the station, with the request and the order id it answers.
        /// </summary>
        protected KonfortReply SendOrderList(KonfortRequestType requestType, IEnumerable<RepairOrder> orders, string orderId)
        {
            var orderList = new UpdateOrderListFile(requestType, orders ?? Enumerable.Empty<RepairOrder>(), orderId);
            return konfortConnection.Send(new KCUpdateFile(orderList, WFILE_UPDATE_ID.WFILE_FILE_ASA_REPORT));
        }
    }
}
