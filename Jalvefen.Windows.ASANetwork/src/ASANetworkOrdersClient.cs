/*
 * Connects devices to repair orders published on an AxoNet order network. Devices list, take,
 * finish, discharge or abort orders, and the class records which device serial number owns each
 * order in ordersDeviceMap. After each change that map is written to a file under the common
 * application data folder. The constructor reads it back and queues every restored order for the
 * five-second resume timer. Connect must run after construction: it disposes the given client,
 * builds a new one, attaches the network event handlers and reads the station Id. Lookups go
 * through selectOrderIntoOrderClient, which also selects the order in the client, and start,
 * finish and abort commands are sent only when that selection holds.
 */
using AxoNet.AwnClient;
using AxoNet.AwnClient.Interface;
using AxoNet.AwnCollection;
using AxoNet.AwnCore;
using AxoNet.AwnCore.Interfaces;
using NLog;
using Saxon.Api;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Threading;
using System.Timers;
using System.Xml;
using Jalvefen.Windows.ASANetwork.Delegates;
using Jalvefen.Windows.ASANetwork.Helpers;
using Jalvefen.Windows.ASANetwork.Interfaces;
using Jalvefen.Windows.ASANetwork.Models;
using Jalvefen.Windows.ASANetwork.Properties;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Models;

namespace Jalvefen.Windows.ASANetwork
{
    /// <summary>
    /// This class implements the orders client for JALVEFEN ASA network.
    /// </summary>
    internal class ASANetworkOrdersClient : IOrdersClient
    {
        #region Events

        /// <summary>
        /// This event server as notification when the user interface should be refreshed caused by changes in orders.
        /// </summary>
        public event RefreshKonfortOrdersEventHandler RefreshOrders;

        /// <summary>
        /// Raised with an order key and its owning device's serial number when the network reports
        /// an order left active by a crash or closure. The handler's boolean result decides what
        /// happens next: false puts the order in ordersToResume for the timer to retry.
        /// </summary>
        public event ResumeOrderEventHandler ResumeOrder;

        /// <summary>
        /// Raised with the deleted order's key and the serial number that held it, only for orders
        /// present in ordersDeviceMap. By the time it fires, the mapping has already been removed
        /// and the map saved.
        /// </summary>
        public event OrderDeletedEventHandler OrderDeleted;

        #endregion

        #region Public Members

        public CultureInfo Language { get; set; }

        /// <summary>
        /// Filled by loadId during Connect with the inner text of the first DLoc element in
        /// Services.xml. It stays null until Connect has reached that step.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Returns true if there are active order into the client list.
        /// </summary>
        public bool HasActiveOrders => awnOrderClient?.OrderList?.Any(o =>
                        (o.Data as IAwnOrder).OrderState == AwnOrderState.Activated &&
                        (o.Data as IAwnOrder).OrderRealDLoc == awnOrderClient.DLoc) == true;

        #endregion

        #region Private Members

        private readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Connect replaces the instance passed to the constructor, and handlers are attached only
        /// to the new one. HasActiveOrders, Disconnect and abortOrder compare an order's
        /// OrderRealDLoc with this client's DLoc to pick out orders activated here.
        /// </summary>
        internal AwnOrderClient awnOrderClient;

        /// <summary>
        /// Maps each order key to the serial number of the device working on it, with one serial
        /// per key. The dictionary also serves as the lock object that serialises take, finish,
        /// discharge, abort and map persistence. saveMap writes it as one "key,serial" line per
        /// entry.
        /// </summary>
        private readonly Dictionary<OrderKey, string> ordersDeviceMap = new Dictionary<OrderKey, string>();

        /// <summary>
        /// The elapsed handler stops the timer first, so each Start produces one pass five seconds
        /// later. Each failed resume calls Start again to schedule the next pass.
        /// </summary>
        private readonly System.Timers.Timer timerResumeOrder = new System.Timers.Timer(5000);

        /// <summary>
        /// Orders waiting to be resumed. loadMap and the crashed and resumed handlers fill it, and
        /// TimerResumeOrder_Elapsed removes entries once they resume, lose their device or are
        /// aborted.
        /// </summary>
        private readonly List<OrderKey> ordersToResume = new List<OrderKey>();

        /// <summary>
        /// Counts failed timer retries per order. The first failure stores 0 and then increments it
        /// to 1, the next failures take it to 2 and then 3, and a failure that finds 3 aborts the
        /// order. So an order is aborted on its fourth failed timer pass.
        /// </summary>
        private readonly Dictionary<OrderKey, int> ordersResumeTries = new Dictionary<OrderKey, int>();

        /// <summary>
        /// Holds the persisted orders map and is handed to the client as ListSaveDir. Connect
        /// creates it, but loadMap runs earlier, in the constructor; if the folder or file is
        /// missing there, loadMap simply finds nothing.
        /// </summary>
        private readonly string dataFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Jalvefen", "Konfort", "data", "asanetwork");

        private readonly string ordersMapFileName = "orders_map";

        #endregion

        /// <summary>
        /// Constructing the object already loads the map, so a malformed map file makes the
        /// constructor throw. When mappings were restored, the resume timer starts here, and its
        /// first pass runs five seconds later against whatever awnOrderClient holds then. The
        /// handler invokes ResumeOrder directly, so subscribers need to be attached before that
        /// pass.
        /// </summary>
        public ASANetworkOrdersClient(AwnOrderClient awnOrderClient, CultureInfo language)
        {
            this.awnOrderClient = awnOrderClient;
            this.Language = language;

            this.timerResumeOrder.Elapsed += TimerResumeOrder_Elapsed;

            this.loadMap();
        }

        public void Connect()
        {
            // Kept so the new client built below takes over the same display adapter after the old
            // client is disposed.
            var oldOrderDisplayAdapter = this.awnOrderClient.DisplayAdapter;

            this.awnOrderClient.Dispose();

            //recreate new istance of ASA Order client
            this.logger?.Info("Initializing AxoNet client...");

            this.awnOrderClient = new AwnOrderClient();

            // All configuration, activation, list clearing and the Id load happen between this
            // BeginInit and the EndInit at the end of the method.
            this.awnOrderClient.BeginInit();

            // The same Services.xml that loadId later reads from the working directory to obtain
            // the DLoc.
            this.awnOrderClient.ConfigFile = "Services.xml";
            this.awnOrderClient.DisplayAdapter = oldOrderDisplayAdapter;
            this.awnOrderClient.Filter = null;
            this.awnOrderClient.License = "<AXONET_LICENSE_KEY>";
            this.awnOrderClient.SortKey = AwnCollectionSortKey.Date;

            //register events
            this.logger?.Debug($"Registering '{this.awnOrderClient.GetType()}' events...");

            // Handlers are attached to the freshly created client on each Connect, so no instance
            // receives them twice.
            this.awnOrderClient.ConnectEvent += AwnOrderClient_ConnectEvent;
            this.awnOrderClient.DisconnectEvent += AwnOrderClient_DisconnectEvent;
            this.awnOrderClient.ResumedEvent += this.awnOrderClient_ResumedEvent;
            this.awnOrderClient.DataChangedEvent += this.awnOrderClient_DataChangedEvent;
            this.awnOrderClient.CrashedEvent += this.awnOrderClient_CrashedEvent;
            this.awnOrderClient.DeletingEvent += this.awnOrderClient_DeletingEvent;
            this.awnOrderClient.TerminatingEvent += AwnOrderClient_TerminatingEvent;

            //set the folder path to store data
            this.logger?.Debug($"Setting data folder path '{dataFolder}'.");

            // CreateDirectory does nothing if the folder already exists; it must exist before the
            // client is told to save its list there.
            Directory.CreateDirectory(dataFolder);
            this.awnOrderClient.ListSaveDir = dataFolder;

            this.awnOrderClient.UseMultipleOrders = true;

            this.awnOrderClient.DeleteOnQuery = true;
            this.awnOrderClient.QueryOnStart = true;

            //activate the network client
            this.logger?.Debug($"Activating AxoNet orders client.");
            // Once active, the client raises ConnectEvent, whose handler queries all orders from
            // the network.
            this.awnOrderClient.Active = true;

            //clear the order client list
            this.logger?.Trace($"Clearing AxoNet orders list...");

            // The list is kept when an order activated by this client's DLoc is still present.
            // Orders in progress here therefore survive a reconnect and can still be resumed or
            // aborted.
            if (!this.HasActiveOrders)
            {
                this.awnOrderClient.ClearList();
            }

            // loadId throws FileNotFoundException when Services.xml is missing. The exception
            // leaves Connect after activation, and EndInit is then not called.
            this.loadId();

            this.logger?.Info("AxoNet client initialization completed.");

            this.awnOrderClient.EndInit();
        }

        /// <summary>
        /// Disconnect the orders client from the network.
        /// </summary>
        /// <param name="abortActiveOrders">True if the eventual active orders assigned to this instance will be aborted.</param>
        public void Disconnect(bool abortActiveOrders = false)
        {
            // Passes keepOrderMapping as true, so map entries and the saved file still name the
            // devices when the next start resumes these orders.
            if (abortActiveOrders)
            {
                // This is a lazy query, evaluated while the loop below sends aborts. It selects
                // only activated orders whose real DLoc is this client's.
                var activeOrders = this.awnOrderClient.OrderList.Where(o =>
                        (o.Data as IAwnOrder).OrderState == AwnOrderState.Activated &&
                        (o.Data as IAwnOrder).OrderRealDLoc == this.awnOrderClient.DLoc);

                foreach (var activeOrder in activeOrders)
                {
                    // abortOrder catches its own errors. An order with no map entry is logged and
                    // skipped, and the remaining orders are still aborted.
                    this.abortOrder(new OrderKey(activeOrder.Reference.Order, activeOrder.Pos), true);
                    // Leaves 100 ms between consecutive abort commands sent to the network.
                    Thread.Sleep(100);
                }
            }

            // Disposes the client; a later Connect builds a new one.
            this.awnOrderClient.Dispose();
        }

        private void AwnOrderClient_DisconnectEvent(object sender, EventArgs e)
        {
            this.logger?.Info($"Orders client has disconnected...");
          
            // Empties the local order list on every disconnection, so lookups miss until the
            // orders are queried again.
            this.awnOrderClient.ClearList();
        }

        private void AwnOrderClient_ConnectEvent(object sender, EventArgs e)
        {
            this.logger?.Info($"Orders client is connected...");
          
            // Requests every order ("*") on each connection. selectOrderIntoOrderClient sends the
            // same query whenever a search misses.
            this.awnOrderClient.QueryOrder("*", -5);
        }

        /// <summary>
        /// Returns null for a null key or for an order no device has taken. The crashed and resumed
        /// handlers and the resume timer all rely on this null.
        /// </summary>
        public string GetWorkingDeviceSerialNumber(OrderKey orderKey)
        {
            logger?.Debug($"Looking for which device is working on the order '{orderKey}'...");

            lock (this.ordersDeviceMap)
            {
                var deviceSerialNumber = orderKey != null && ordersDeviceMap.ContainsKey(orderKey) ? ordersDeviceMap[orderKey] : null;

                logger?.Trace($"Order key is being processed from device '{deviceSerialNumber}'...");

                return deviceSerialNumber;
            }
        }

        /// <summary>
        /// Uses the defaults, so the mapping is removed and the standard aborted message is sent,
        /// but only if the abort command actually goes out.
        /// </summary>
        public void AbortOrder(OrderKey orderKey)
        {
            this.abortOrder(orderKey);
        }

        /// <summary>
        /// The mapping is removed in the finally block whatever happened to the abort: order
        /// missing, wrong state, not selected or failed. The device is therefore released even when
        /// the network was not told.
        /// </summary>
        public void DischargeOrder(OrderKey orderKey)
        {
            try
            {
                lock (this.ordersDeviceMap)
                {
                    logger?.Info($"Going to abort order '{orderKey}' because the device has discharged it...");

                    // abortOrder takes the same lock again. That is allowed because Monitor locks
                    // are re-entrant on the same thread.
                    this.abortOrder(orderKey, abortMessage: Resources.OPERATION_ABORTED_MESSAGE);
                }
            }
            catch (Exception ex)
            {
                this.logger?.Error(ex, $"An error has occurred while discharging order '{orderKey}'.");
            }
            finally
            {
                //remove the map
                this.logger?.Debug($"Removing order key '{orderKey}' from the orders device map...");
                
                lock (this.ordersDeviceMap)
                {
                    this.ordersDeviceMap.Remove(orderKey);
                    this.saveMap();
                }
            }
        }

        /// <summary>
        /// Finish the order with the specified key because the device working on it has completed the process.
        /// </summary>
        /// <param name="orderKey">The specific order key.</param>
        /// <param name="workingDevice">The device that completed the requested repair.</param>
        /// <param name="orderReport">The report of the requested repair.</param>
        public void FinishOrder(OrderKey orderKey, KonfortDevice workingDevice, KonfortOrderReportFile orderReport)
        {
            try
            {
                lock (this.ordersDeviceMap)
                {
                    this.logger?.Info($"Going to finish order '{orderKey}'...");

                    //look for the order into the client list
                    var orderIndex = this.selectOrderIntoOrderClient(orderKey, out IAwnOrder order);

                    // A missing order ends the call without writing a report. The miss also
                    // triggers a fresh query inside selectOrderIntoOrderClient.
                    if (orderIndex == -1)
                    {
                        return;
                    }

                    //serialize the order report 
                    var serializedReport = this.serializeOrderReport(order, workingDevice, orderReport);

                    //create the file to store the report
                    var reportsFolder = Path.Combine(".", "OrdersReports");

                    // The folder is relative to the current directory, not dataFolder, so the
                    // location of reports depends on where the process was started.
                    if (!Directory.Exists(reportsFolder))
                    {
                        logger?.Trace($"Creating order reports folder...");

                        Directory.CreateDirectory(reportsFolder);
                    }

                    // For order number 1234, position 2 and device K1 the path is
                    // .\OrdersReports\ASA_OrderReport_1234_2_K1.xml. Finishing the same order
                    // again with the same device overwrites that file.
                    var reportFile = Path.Combine(reportsFolder, $"ASA_OrderReport_{orderKey.Number}_{orderKey.Pos}_{workingDevice.SerialNumber}.xml");

                    logger?.Debug($"Serializing service report for order '{orderKey}', completed by device '{workingDevice.SerialNumber}'.");

                    // The report is on disk before its path is handed to the network in the finish
                    // command.
                    File.WriteAllText(reportFile, serializedReport);

                    // selectOrderIntoOrderClient has just set this index. The check fails only if
                    // the client did not accept the selection, and in that case no finish is sent
                    // and the mapping stays.
                    if (this.awnOrderClient.SelectedOrderIndex == orderIndex) //send the start message to ASA client only if the order is selected
                    {
                        this.logger?.Trace($"Sending finish command to the ASA network...");

                        // Sends the completed result with the report file path. The mapping is
                        // removed afterwards, so a device keeps the order if sending throws.
                        this.awnOrderClient.FinishOrder(AwnResult.Completed, Resources.OPERATION_COMPLETED_MESSAGE, reportFile, null);

                        //remove the map
                        this.ordersDeviceMap.Remove(orderKey);
                        this.saveMap();
                    }

                    this.logger?.Info($"Order '{orderKey}' finished correctly.");
                }

            }
            catch (Exception ex)
            {
                this.logger?.Error(ex, $"An error has occurred while finishing order '{orderKey}' for the konfort '{workingDevice.SerialNumber}'.");
            }
        }

        /// <summary>
        /// Gets the specific order from the ASA order client. 
        /// </summary>
        /// <param name="orderKey">The key used to search the order to take.</param>
        public RepairOrder GetOrder(OrderKey orderKey)
        {
            try
            {
                this.logger?.Debug($"Going to take order '{orderKey}' from the order client.");

                logger?.Trace($"Searching order '{orderKey}' into AxoNet orders client...");

                // Lookup by key also makes the found order the client's selected order, as a side
                // effect of this read.
                var orderIndex = this.selectOrderIntoOrderClient(orderKey, out IAwnOrder order);

                if (orderIndex == -1)
                {
                    // Returns null when the order is not in the client list, after re-querying the
                    // network.
                    return null;
                }

                return this.convertOrder(orderKey, order);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the list of orders that can be taken from the konfort with the specified serial number.
        /// </summary>
        /// <param name="requestingKonfortSerialNumber">The konfort serial number that is requiring the available order for it.</param>
        public IEnumerable<RepairOrder> GetOrders(string requestingKonfortSerialNumber)
        {
            //normalize requestingandKonfortSerialNumber
            if (requestingKonfortSerialNumber == null)
            {
                // Normalised so the comparison with stored serial numbers below never compares
                // against null.
                requestingKonfortSerialNumber = "";
            }

            this.logger.Debug($"Retrieving orders from AxoNet order client...");

            var orders = new List<RepairOrder>();

            // Walks the client's current list. An order the network has not sent yet, or that a
            // disconnection cleared, is simply absent.
            foreach (var oListItem in this.awnOrderClient.OrderList)
            {
                IAwnOrder order = oListItem.Data as IAwnOrder;

                var orderKey = new OrderKey(oListItem.Reference.Order, oListItem.Pos);
                RepairOrder repairOrder = null;

                // An activated order is listed only for the device mapped to it, and ACKSN is set
                // to that device's serial. For example, an order taken by K1 appears for K1 and is
                // hidden from K2.
                if (order.OrderState == AwnOrderState.Activated)
                {
                    //if the device has already takened the order, add it only to the requesting device
                    if (ordersDeviceMap.ContainsKey(orderKey) && ordersDeviceMap[orderKey] == requestingKonfortSerialNumber)
                    {
                        repairOrder = this.convertOrder(orderKey, order);

                        //set the device associated
                        repairOrder.ACKSN = requestingKonfortSerialNumber;

                        orders.Add(repairOrder);
                    }
                }
                else if (order.OrderState == AwnOrderState.WaitingForAssignment) //add the order only if it is annoucement mode, otherwise skip it
                {
                    // A waiting order is offered to every device. Its ACKSN comes from the map
                    // through convertOrder and is null when unmapped.
                    repairOrder = this.convertOrder(orderKey, order);

                    orders.Add(repairOrder);
                }
                else
                {
                    // Any other state, such as finished or aborted, leaves the order out of the
                    // result.
                    logger?.Debug($"Skipping order '{oListItem.Reference.Order}-{oListItem.Pos}' because is in state '{order.OrderState}'.");

                    continue;
                }
            }

            logger?.Debug($"Found '{orders.Count}' orders.");

            return orders;
        }

        /// <summary>
        /// Notify to the ASA network the konfort with the specific serial number is starting the order with the specified key.
        /// </summary>
        /// <param name="orderKey">The key of the order to start.</param>
        /// <param name="konfortSerialNumber">The serial number of the konfort working on this repair.</param>
        /// <returns>The outcome of the operation.</returns>
        public TakeOrderResult TakeOrder(OrderKey orderKey, string konfortSerialNumber)
        {
            lock (this.ordersDeviceMap)
            {
                try
                {
                    this.logger?.Info($"Going to take order '{orderKey}' for the device '{konfortSerialNumber}'.");

                    logger?.Trace($"Searching order '{orderKey}' into AxoNet orders client...");

                    int orderIndex;
                    IAwnOrder order;

                    // A successful search also selects the order in the client, which the index
                    // check below depends on.
                    orderIndex = this.selectOrderIntoOrderClient(orderKey, out order);

                    if (orderIndex == -1)
                    {
                        logger?.Warn($"Order '{orderKey}' not found inside ASA order client.");

                        return new TakeOrderResult
                        {
                            IsOrderTaken = false,
                            Reason = $"Order '{orderKey}' not found."
                        };
                    }

                    //check if the order is already taken from another device
                    // An order activated by another station, or not in the map, is refused below
                    // for its state.
                    if (order.OrderState == AwnOrderState.Activated &&
                        this.ordersDeviceMap.TryGetValue(orderKey, out var workingSerialNumber) && workingSerialNumber == konfortSerialNumber)
                    {
                        // A repeated take by the same device succeeds without sending a second
                        // start command.
                        logger?.Info($"Order '{orderKey}' has already been taken from the requesting konfort '{konfortSerialNumber}'.");

                        return new TakeOrderResult
                        {
                            IsOrderTaken = true,
                            SerialNumber = konfortSerialNumber
                        };
                    }

                    //check if the order can be taken checking its status
                    if (order.OrderState != AwnOrderState.WaitingForAssignment)
                    {
                        // Only an order waiting for assignment can be taken. An order activated by
                        // another device or station fails here, with its state as the reason.
                        logger?.Info($"Order '{orderKey}' is in the wrong state '{order.OrderState}' to be taken.");

                        return new TakeOrderResult
                        {
                            Reason = $"Order is in the wrong state '{order.OrderState}'.",
                            IsOrderTaken = false
                        };
                    }

                    //select the order to take
                    this.awnOrderClient.SelectedOrderIndex = orderIndex;

                    // If the client refused the selection, the order is not started and the result
                    // carries no reason.
                    if (this.awnOrderClient.SelectedOrderIndex == orderIndex) //send the start message to ASA client only if the order is selected
                    {
                        this.logger?.Trace($"Sending start command to the ASA network...");

                        // The start command goes out before the mapping is recorded. If it throws,
                        // the catch reports a fatal error and the map stays unchanged.
                        this.awnOrderClient.StartOrder();

                        //set the map
                        if (this.ordersDeviceMap.ContainsKey(orderKey))
                        {
                            this.ordersDeviceMap[orderKey] = konfortSerialNumber;
                        }
                        else
                        {
                            this.ordersDeviceMap.Add(orderKey, konfortSerialNumber);
                        }

                        // Persisted at once, so a restart restores this device as the owner and
                        // queues the order for resuming.
                        this.saveMap();
                        this.logger?.Info($"Order '{orderKey}' started correctly.");

                        return new TakeOrderResult
                        {
                            IsOrderTaken = true,
                        };
                    }
                  
                    return new TakeOrderResult
                    {
                        IsOrderTaken = false
                    };
                }
                catch (Exception ex)
                {
                    this.logger?.Error(ex, $"An error has occurred while taking order '{orderKey}' for the konfort '{konfortSerialNumber}'.");

                    return new TakeOrderResult
                    {
                        IsOrderTaken = false,
                        Reason = $"Fatal error while starting order."
                    };
                }
            }
        }
        
        /// <summary>
        /// True if any mapping names this serial. A device could hold several orders, and one match
        /// is enough.
        /// </summary>
        public bool HasWorkingOrder(string konfortSerialNumber)
        {
            lock (this.ordersDeviceMap)
            {
                return this.ordersDeviceMap.Values.Any(v => v == konfortSerialNumber);
            }
        }

        /// <summary>
        /// First throws InvalidOperationException when the serial owns no order, so callers should
        /// check HasWorkingOrder first. If the serial owns several orders, the first in the
        /// dictionary's enumeration order is returned.
        /// </summary>
        public OrderKey GetOrderKey(string workingKonfortSerialNumber)
        {
            lock (this.ordersDeviceMap)
            {
                var entry = this.ordersDeviceMap.First(kvp => kvp.Value == workingKonfortSerialNumber);
                return entry.Key;
            }
        }

        #region Private Members

        /// <summary>
        /// Aborts the order. 
        /// The reason will be notified to the ASA Netwrok but if the device was the order then has been updated 
        /// </summary>
        /// <param name="orderKey"></param>
        /// <param name="keepOrderMapping">True if the mapping data between device and order map.</param>
        /// <param name="abortMessage">The user-defined abort message.</param>
        private void abortOrder(OrderKey orderKey, bool keepOrderMapping = false, string abortMessage = "")
        {
            // Every failure, including the unmapped order thrown for just below, is caught and
            // logged here, so callers never see an exception from this method.
            try
            {
                this.logger?.Info($"Going to abort order '{orderKey}'...");

                lock (this.ordersDeviceMap)
                {
                    if (!ordersDeviceMap.ContainsKey(orderKey))
                    {
                        // Only an order with a device mapping can be aborted. An order that is
                        // only waiting for assignment is rejected here.
                        throw new InvalidOperationException($"Order '{orderKey}' was not being processed by any device.");
                    }

                    //get the device that was processing the order
                    var deviceSerialNumber = ordersDeviceMap[orderKey];

                    this.logger?.Trace($"Order '{orderKey}' was being processed from device '{deviceSerialNumber}'...");

                    //search the order
                    var orderIndex = selectOrderIntoOrderClient(orderKey, out IAwnOrder order);

                    // A miss leaves the mapping in place. selectOrderIntoOrderClient has already
                    // requested a fresh query.
                    if (orderIndex == -1)
                    {
                        this.logger?.Warn($"Wanted to abort an order '{orderKey}' that does not exist.");

                        return; //order does not exist in the order client
                    }

                    //check the state of the order
                    if (order.OrderState != AwnOrderState.Activated ||
                        order.OrderRealDLoc != awnOrderClient.DLoc)
                    {
                        //the order cannot be aborted
                        this.logger?.Warn($"Cannot abort order '{orderKey}' with a wrong state '{order.OrderState}'.");

                        return;
                    }

                    if (this.awnOrderClient.SelectedOrderIndex == orderIndex) //send the abort message to ASA client only if the order is selected in client
                    {
                        this.logger?.Trace($"Sending abort command to the ASA network...");

                        //send abort command, only if the selected index in orders client is the same
                        var message = !string.IsNullOrWhiteSpace(abortMessage) ? abortMessage : Resources.OPERATION_ABORTED_MESSAGE;

                        // Reports the interrupted result with an empty report path; no report file
                        // accompanies an abort.
                        this.awnOrderClient.AbortOrder(AwnResult.Interrupted, message, "");

                        //if the method is called from a device, keep the mapping, otherwise remove it...
                        if (!keepOrderMapping)
                        {
                            this.ordersDeviceMap.Remove(orderKey);
                            this.saveMap();
                        }
                    }

                    this.logger?.Info($"Order '{orderKey}' aborted correctly.");
                }

            }
            catch (Exception ex)
            {
                this.logger?.Error(ex, $"An error has occurred while aborting order '{orderKey}'.");
            }
        }

        private void awnOrderClient_DeletingEvent(object sender, AwnClientDeleteEventArgs e)
        {
            // The key is built from the deleted item's reference order and position, the same way
            // the order list builds keys elsewhere.
            var orderKey = new OrderKey(e.Send.Reference.Order, e.Send.Pos);

            try
            {
                this.logger?.Info($"The order '{orderKey}' has been deleted from the network...");

                //if the order was being processed, force the device to cancel the order
                if (this.ordersDeviceMap.ContainsKey(orderKey))
                {
                    var workingSerialNumber = ordersDeviceMap[orderKey];
                    this.logger?.Info($"The order '{orderKey}' was being processed from the konfort '{workingSerialNumber}'. Going to notify it about the order deletion.");

                    // The order has left the network, so its assignment goes with it.
                    this.ordersDeviceMap.Remove(orderKey);
                    this.saveMap();

                    //fire event to force to abort the operation for device
                    this.OrderDeleted?.Invoke(orderKey, workingSerialNumber);
                }
            }
            catch (Exception ex)
            {
                this.logger?.Error(ex, $"An error has occurred while handling deleting event of the order '{orderKey}'.");
            }
        }

        private void AwnOrderClient_TerminatingEvent(object sender, AwnClientUpdateEventArgs e)
        {
            // Only logs the order and its state; no mapping or device state changes.
            var orderKey = new OrderKey(e.Send.Reference.Order, e.Send.Pos);
           
            this.logger?.Info($"The order '{orderKey}' (State: {e.Order.OrderState}) will be terminatate from the network...");
        }

        private void awnOrderClient_CrashedEvent(object sender, AwnClientUpdateEventArgs e)
        {
            var orderKey = new OrderKey(e.Send.Reference.Order, e.Send.Pos);

            try
            {
                this.logger?.Info($"The application was crashed with the active order '{orderKey}'.");

                // ResumeOrder is invoked without a null check, and the assignment is read under the
                // map's lock, null if the order has no device. A failure ends in the catch, and the
                // order is then not queued for retry.
                if (!this.ResumeOrder.Invoke(orderKey, this.GetWorkingDeviceSerialNumber(orderKey)))
                {
                    // Queued orders are retried by the timer five seconds later and after each
                    // further failure.
                    this.logger?.Debug($"Resuming order '{orderKey}' failed... going to list it to resume it later...");

                    lock (this.ordersToResume) this.ordersToResume.Add(orderKey);

                    // Starting an already running timer keeps it running, so several failures
                    // close together lead to a single pass.
                    this.timerResumeOrder.Start();
                }
            }
            catch (Exception ex)
            {
                this.logger?.Error(ex, $"An error has occurred while handling crashed event of the order '{orderKey}'.");
            }
        }

        private void awnOrderClient_ResumedEvent(object sender, AwnClientUpdateEventArgs e)
        {
            var orderKey = new OrderKey(e.Send.Reference.Order, e.Send.Pos);

            try
            {
                this.logger?.Info($"The application was closed with the active order '{orderKey}' (State: {e.Order.OrderState}).");

                // Same flow as the crashed handler: try to resume at once, and queue the order for
                // the timer if the ResumeOrder handler returns false.
                if (!this.ResumeOrder.Invoke(orderKey, this.GetWorkingDeviceSerialNumber(orderKey)))
                {
                    this.logger?.Debug($"Resuming order '{orderKey}' failed... going to list it to resume it later...");

                    lock (this.ordersToResume) this.ordersToResume.Add(orderKey);

                    this.timerResumeOrder.Start();
                }
            }
            catch (Exception ex)
            {
                this.logger?.Error(ex, $"An error has occurred while handling resumed event of the order '{orderKey}'.");
            }
        }

        private void TimerResumeOrder_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopped before the pass, so a slow pass cannot overlap the next tick. A failed
            // resume later in the loop starts the timer again.
            this.timerResumeOrder.Stop();

            // Iterates a copy because entries are removed from ordersToResume inside the loop. The
            // crashed and resumed events queue orders, and takes and discharges change the map, on
            // other threads: both are touched under their own locks, and passes run one at a time.
            OrderKey[] queuedOrders;
            lock (this.ordersToResume) queuedOrders = this.ordersToResume.ToArray();
            lock (this.ordersResumeTries)
            foreach (var order in queuedOrders)
            {
                // Takes the map lock while ordersResumeTries is locked, so map operations can be
                // delayed until the pass ends.
                var deviceSerialNumber = this.GetWorkingDeviceSerialNumber(order);
                // Removing the order without a retry lets orders that were finished, discharged or
                // deleted since queuing drop out quietly.
                if (deviceSerialNumber == null) //the device may have aborted or completed this order...
                {
                    lock (this.ordersToResume) this.ordersToResume.Remove(order);
                    continue;
                }

                // A success removes the order from the queue. Its retry count is left as it is.
                if (this.ResumeOrder.Invoke(order, deviceSerialNumber))
                {
                    lock (this.ordersToResume) this.ordersToResume.Remove(order);
                }
                else
                {
                    //add a try for the current order
                    if (!this.ordersResumeTries.ContainsKey(order))
                    {
                        this.ordersResumeTries.Add(order, 0);
                    }
                    else if (this.ordersResumeTries[order] == 3)
                    {
                        this.logger?.Warn($"Resuming order '{order}' reached the max tries count... going to abort the order.");

                        // With default arguments abortOrder removes the mapping only if the abort
                        // command is sent. The removal two lines below clears it in every case,
                        // but without saving the file.
                        this.abortOrder(order); //aborting order system-forced because the app has crashed for the order
                        
                        lock (this.ordersToResume) this.ordersToResume.Remove(order);
                        lock (this.ordersDeviceMap) this.ordersDeviceMap.Remove(order);

                        // The pass goes on with the orders after this one.
                        continue;
                    }

                    // For a new entry this takes the stored 0 to 1, so the logged count equals the
                    // number of failed timer retries.
                    this.ordersResumeTries[order]++;

                    this.logger?.Debug($"Resuming order '{order}'[{ordersResumeTries[order]}] failed... going to list it to resume it later...");

                    // Schedules another pass; the order stays in ordersToResume until it resumes,
                    // loses its device or reaches the limit.
                    this.timerResumeOrder.Start();
                }
            }
        }
        private void awnOrderClient_DataChangedEvent(object sender, EventArgs e)
        {
            // Any change in the client's data becomes a parameterless refresh request for the user
            // interface.
            this.RefreshOrders?.Invoke();
        }

        private int selectOrderIntoOrderClient(OrderKey orderKey, out IAwnOrder order)
        {
            try
            {
                // Assigned first so the out parameter is set, to null, when the search misses.
                order = null;

                // Copied into a local because SearchOrder takes the position by reference; the
                // caller's key is not changed.
                int pos = orderKey.Pos;

                this.logger?.Trace($"Searching order '{orderKey}' into AxoNet orders client...");

                // Searches from index 0 for the key's order number and position, with -1 meaning
                // not found, which every caller checks.
                int orderIndex = this.awnOrderClient.SearchOrder(
                    0, orderKey.Number, ref pos, true);

                if (orderIndex == -1)
                {
                    // Requests all orders again so the order may appear for a later call; the
                    // current call still reports it missing.
                    this.awnOrderClient.QueryOrder("*", -5);

                    this.logger?.Warn($"Order {orderKey} not found inside order list.");
                    return orderIndex;
                }

                this.logger?.Trace($"Order '{orderKey}' was found at index '{orderIndex}'...");

                IAwnSend orderListItem = this.awnOrderClient.OrderList[orderIndex];

                order = orderListItem.Data as IAwnOrder;

                // Each successful lookup changes the client's selected order. Start, finish and
                // abort are sent only when this selection is still in effect.
                this.awnOrderClient.SelectedOrderIndex = orderIndex;

                return orderIndex;
            }
            catch (Exception ex)
            {
                this.logger?.Error($"An error has occurred while trying to select order '{orderKey}' into orders client.");

                // Logged without the exception object, then thrown to the caller, whose own catch
                // usually logs it again.
                throw ex;
            }
        }

        private void loadId()
        {
            // Resolved against the current directory, the same relative location the client was
            // given as its ConfigFile.
            var awnConfigFile = new FileInfo(@".\Services.xml");

            if (!awnConfigFile.Exists)
                throw new FileNotFoundException("Required AxoNet configuration file is missing.",
                                                awnConfigFile.Name);

            var doc = new XmlDocument();
            doc.Load(awnConfigFile.FullName);

            // The XPath matches the first DLoc element at any depth in the document.
            var dlocNode = doc.SelectSingleNode("//DLoc");

            this.Id = dlocNode.InnerText;
        }

        /// <summary>
        /// Loads from files the orders-device string mapping.
        /// </summary>
        private void loadMap()
        {
            try
            {
                lock (this.ordersDeviceMap)
                {
                    this.logger?.Debug($"Going to load orders-device association map...");

                    var mapFilePath = Path.Combine(this.dataFolder, this.ordersMapFileName);

                    // Without a saved file the map starts empty and nothing is queued for resume.
                    if (!File.Exists(mapFilePath))
                    {
                        return;
                    }

                    var allLines = File.ReadAllLines(mapFilePath);

                    foreach (var line in allLines)
                    {
                        this.logger?.Trace($"Parsing line '{line}'...");

                        // Each line must split into exactly two parts, a key and a serial number.
                        // A blank line or a comma inside either value fails the format check, and
                        // the exception is rethrown out of the constructor.
                        var kvp = line.Split(',');

                        if (kvp.Length != 2)
                        {
                            throw new InvalidDataException($"Orders-Device map has not the right format!");
                        }

                        // Uses OrderKey's implicit conversion from string, the inverse of the
                        // string cast in saveMap.
                        var key = (OrderKey)kvp[0];
                        var deviceSn = kvp[1];
                        // Add throws on a duplicate key, which also aborts loading.
                        this.ordersDeviceMap.Add(key, deviceSn);
                    }

                    this.logger?.Info($"Found '{this.ordersDeviceMap.Count}' previous orders-device associations...");
                    this.logger?.Debug($"Previous orders-device association details: {string.Join("\r\n", this.ordersDeviceMap.Select(kvp => $"{kvp.Key} - {kvp.Value}"))}");

                    if (this.ordersDeviceMap.Count > 0)
                    {
                        // Every restored mapping is treated as an interrupted order, and the first
                        // resume pass runs five seconds after construction.
                        this.ordersToResume.AddRange(this.ordersDeviceMap.Keys);
                        this.timerResumeOrder.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                this.logger?.Error(ex, $"Cannot load orders-device map properly. Check exception informations for more details.");

                throw ex;
            }
        }

        /// <summary>
        /// Saves the current association as order-device string in a specific file to be used to resume state when the app is restarted.
        /// </summary>
        private void saveMap()
        {
            try
            {
                lock (this.ordersDeviceMap)
                {
                    // Each entry is written as "key,serial" through OrderKey's implicit string
                    // conversion. loadMap depends on this format.
                    var kvpStrings = this.ordersDeviceMap.Select(kvp => string.Join(",", (string)kvp.Key, kvp.Value));

                    // Rewrites the whole file each time; an empty map gives an empty file, so
                    // nothing is resumed on the next start.
                    File.WriteAllLines(Path.Combine(this.dataFolder, this.ordersMapFileName), kvpStrings.ToArray());

                    this.logger?.Info($"Orders map has been saved correctly.");
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the in-memory map can differ from the file until the
                // next successful save.
                this.logger?.Error(ex, $"Cannot save orders-device map.");
            }
        }


        private RepairOrder convertOrder(OrderKey orderKey, IAwnOrder order)
        {
            logger?.Debug($"Converting order from '{order.GetType()}' to {typeof(RepairOrder)}.");

            // The order key's string form becomes the RepairOrder identifier. The third argument
            // is the owning device's serial number from the map, or null when no device owns the
            // order.
            var repairOrder = new RepairOrder(orderKey.ToString(), order.VehicleLicensePlate,
                this.ordersDeviceMap.ContainsKey(orderKey) ? this.ordersDeviceMap[orderKey] : null, // assign the ACKSN as a device with is owning the order if the key exists
                order.CustomerLastName, order.CustomerFirstName,
                order.VehicleManufacturer, order.VehicleModel);

            return repairOrder;
        }

        private string serializeOrderReport(IAwnOrder order, KonfortDevice workingDevice, KonfortOrderReportFile orderReport)
        {
            try
            {

                //load resource manager for the current culture info
                var rm = new ResourceManager(typeof(Properties.Resources));
                // Loads the resource set for the culture chosen for reports, creating it if needed
                // and without falling back to parent cultures. A missing culture leads to the
                // invariant set below.
                var rs = rm.GetResourceSet(ASALocalizationHelper.SelectedASAReportLanguageCultureInfo, true, false);

                if (rs is null)
                {
                    rs = rm.GetResourceSet(CultureInfo.InvariantCulture, true, false);
                }

                this.logger?.Debug($"Going to serialize order report to the ASA network compatible format...");

                // The stylesheet runs against a bare root element; all report data reaches it
                // through the parameters set below.
                using (var reader = XmlReader.Create(new StringReader("<root/>")))
                using (var ms = new MemoryStream())
                {

                    #region XsltProcessing
                    //load the processor
                    var processor = new Processor();

                    var documentBuilder = processor.NewDocumentBuilder();
                    var xsltCompiler = processor.NewXsltCompiler();

                    //compile the xslt
                    var xsltFilePath = Path.Combine(Environment.CurrentDirectory, "ASAReportStyleSheet.xslt");

                    // An absolute file path produces a file URI. The stylesheet is read from the
                    // current directory and compiled again on every report.
                    if (!Uri.TryCreate(xsltFilePath, UriKind.Absolute, out Uri xsltFileUri))
                    {
                        throw new Exception($"Cannot build Uri for the xsl stylesheet at '{xsltFilePath}'.");
                    }

                    var xsltExecutable = xsltCompiler.Compile(xsltFileUri);

                    //load the xsl compiled and set it's parameters
                    var xslt = xsltExecutable.Load();

                    XdmNode xdmNode = documentBuilder.Build(reader);

                    // The context node is the single root element built from the reader above.
                    xslt.InitialContextNode = xdmNode;

                    // Country and language codes come from application settings, independently of
                    // the culture used to pick the resource strings.
                    xslt.SetParameter(new QName("COUNTRY"), new XdmAtomicValue(Properties.Settings.Default.ASAReportCountryCode));
                    xslt.SetParameter(new QName("LANGUAGE"), new XdmAtomicValue(Properties.Settings.Default.ASAReportLanguageCode));
                    xslt.SetParameter(new QName("CUSTOMER_FIRST_NAME"), new XdmAtomicValue(order.CustomerFirstName));
                    xslt.SetParameter(new QName("CUSTOMER_LAST_NAME"), new XdmAtomicValue(order.CustomerLastName));
                    xslt.SetParameter(new QName("WORKSHOP_NAME"), new XdmAtomicValue(orderReport.WorkshopName));
                    xslt.SetParameter(new QName("WORKSHOP_ADDRESS"), new XdmAtomicValue(orderReport.WorkshopAddress));
                    xslt.SetParameter(new QName("WORKSHOP_CITY"), new XdmAtomicValue(orderReport.WorkshopCity));
                    xslt.SetParameter(new QName("WORKSHOP_PHONE"), new XdmAtomicValue(orderReport.WorkshoPhone));
                    xslt.SetParameter(new QName("WORKSHOP_FAX"), new XdmAtomicValue(orderReport.WorkshopFax));
                    xslt.SetParameter(new QName("LICENSE_PLATE"), new XdmAtomicValue(order.VehicleLicensePlate));
                    xslt.SetParameter(new QName("VEHICLE_MANUFACTURER"), new XdmAtomicValue(order.VehicleManufacturer));
                    xslt.SetParameter(new QName("VEHICLE_MODEL"), new XdmAtomicValue(order.VehicleModel));
                    xslt.SetParameter(new QName("VEHICLE_TYPE"), new XdmAtomicValue(order.VehicleTypeKey));
                    xslt.SetParameter(new QName("LICENSE_PLATE"), new XdmAtomicValue(order.VehicleLicensePlate));
                    xslt.SetParameter(new QName("VEHICLE_VIN"), new XdmAtomicValue(order.VehicleIdentificationNumber));
                    // The KBA number is split at spaces: "0603 ABC" gives "0603" for KBA2 and
                    // "ABC" for KBA3, while a single token fills both. A null number gives empty
                    // strings.
                    xslt.SetParameter(new QName("VEHICLE_KBA2"), new XdmAtomicValue(order.VehicleKbaNumber?.Split(' ')?.FirstOrDefault() ?? ""));
                    xslt.SetParameter(new QName("VEHICLE_KBA3"), new XdmAtomicValue(order.VehicleKbaNumber?.Split(' ')?.LastOrDefault() ?? ""));
                    xslt.SetParameter(new QName("VEHICLE_ODOMETER"), new XdmAtomicValue(order.VehicleMileage));
                    xslt.SetParameter(new QName("SERVICE_DESCRIPTION_TITLE"), new XdmAtomicValue(rs.GetString("REPORT_SERVICE_DESCRIPTION_TITLE")));
                    xslt.SetParameter(new QName("DEVICE_TYPE"), new XdmAtomicValue(rs.GetString("REPORT_DEVICE_TYPE")));
                    xslt.SetParameter(new QName("KONFORT_MODEL_NAME"), new XdmAtomicValue(workingDevice.Model));
                    xslt.SetParameter(new QName("KONFORT_FW_VERSION"), new XdmAtomicValue(workingDevice.FirmwareVersion));
                    // The start date comes from the report, while the end date is the local time
                    // at which this serialization runs. Both use day-month-year with a 24-hour
                    // clock.
                    xslt.SetParameter(new QName("TEST_START_DATE"), new XdmAtomicValue(orderReport.Date.ToString("dd-MM-yyyy HH:mm:ss")));
                    xslt.SetParameter(new QName("TEST_END_DATE"), new XdmAtomicValue(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss")));
                    xslt.SetParameter(new QName("REFRIGERANT_STRING"), new XdmAtomicValue(rs.GetString("REPORT_REFRIGERANT")));
                    xslt.SetParameter(new QName("REFRIGERANT_TYPE"), new XdmAtomicValue(orderReport.RefrigerantType ?? ""));
                    xslt.SetParameter(new QName("REFRIGERANT_RESULT_STRING"), new XdmAtomicValue(rs.GetString("REPORT_REFRIGERANT_RESULT")));
                    // The result values for refrigerant and recovery are the fixed integer 1
                    // rather than a value taken from the report.
                    xslt.SetParameter(new QName("REFRIGERANT_RESULT_VALUE"), new XdmAtomicValue(1));
                    xslt.SetParameter(new QName("RECOVERED_REFRIGERANT_TITLE_STRING"), new XdmAtomicValue(rs.GetString("REPORT_RECOVERED_REFRIGERANT_TITLE")));
                    // Quantities are divided by 1000 as doubles, so a stored 650 is passed as
                    // 0.65.
                    xslt.SetParameter(new QName("RECOVERED_REFRIGERANT_QUANTITY"), new XdmAtomicValue(orderReport.RecoveredRefrigerantQuantity / 1000d));
                    xslt.SetParameter(new QName("RECOVERED_OIL_STRING"), new XdmAtomicValue(rs.GetString("REPORT_RECOVERED_OIL")));
                    xslt.SetParameter(new QName("RECOVERED_OIL_QUANTITY"), new XdmAtomicValue(orderReport.RecoveredOilQuantity / 1000d));
                    xslt.SetParameter(new QName("RECOVERY_RESULT_STRING"), new XdmAtomicValue(rs.GetString("REPORT_RECOVERY_RESULT")));
                    xslt.SetParameter(new QName("RECOVERY_RESULT_VALUE"), new XdmAtomicValue(1));
                    xslt.SetParameter(new QName("VACUUM_TITLE_STRING"), new XdmAtomicValue(rs.GetString("REPORT_VACUUM_TITLE")));
                    xslt.SetParameter(new QName("UNDERPRESSURE_STRING"), new XdmAtomicValue(rs.GetString("REPORT_UNDERPRESSURE")));
                    xslt.SetParameter(new QName("UNDERPRESSURE_VALUE"), new XdmAtomicValue(orderReport.PressureAfterVacuum / 1000d));
                    xslt.SetParameter(new QName("VACUUM_TIME_STRING"), new XdmAtomicValue(rs.GetString("REPORT_VACUUM_TIME")));
                    // The custom hh format shows only the hours component: 1 hour 5 minutes 30
                    // seconds becomes "01:05:30", and whole days are not shown.
                    xslt.SetParameter(new QName("VACUUM_TIME_VALUE"), new XdmAtomicValue(orderReport.VacuumDuration.ToString(@"hh\:mm\:ss")));
                    xslt.SetParameter(new QName("REFILLING_TITLE_STRING"), new XdmAtomicValue(rs.GetString("REPORT_REFILLING_TITLE")));
                    xslt.SetParameter(new QName("NEW_REFRIGERANT_INJECTED_STRING"), new XdmAtomicValue(rs.GetString("REPORT_NEW_REFRIGERANT_INJECTED")));
                    xslt.SetParameter(new QName("NEW_REFRIGERANT_INJECTED_VALUE"), new XdmAtomicValue(orderReport.LoadedRefrigerantQuantity / 1000d));
                    xslt.SetParameter(new QName("NEW_OIL_QUANTITY_STRING"), new XdmAtomicValue(rs.GetString("REPORT_NEW_OIL_QUANTITY")));
                    xslt.SetParameter(new QName("NEW_OIL_QUANTITY_VALUE"), new XdmAtomicValue(orderReport.LoadedOilQuantity / 1000d));
                    xslt.SetParameter(new QName("UV_CONTRAST_INJECTED_QUANTITY_STRING"), new XdmAtomicValue(rs.GetString("REPORT_UV_TRACKER_INJECTED_QUANTITY")));
                    xslt.SetParameter(new QName("UV_CONTRAST_INJECTED_QUANTITY_VALUE"), new XdmAtomicValue(orderReport.LoadedUVTrackerQuantity / 1000d));
                    xslt.SetParameter(new QName("OPERATOR"), new XdmAtomicValue(orderReport.Operator));
                    xslt.SetParameter(new QName("AC_CHECK_RESULT"), new XdmAtomicValue(orderReport.AcCheckResult));
                    xslt.SetParameter(new QName("CAR_TEMP_AFTER_SERVICE"), new XdmAtomicValue(orderReport.CarTempAfterService));
                    xslt.SetParameter(new QName("OUTSIDE_TEMP_AFTER_SERVICE"), new XdmAtomicValue(orderReport.OutsideTempAfterService));

                    // Disposed only after every localized string has been read into a parameter.
                    rs.Dispose();

                    var serializer = processor.NewSerializer();
                    serializer.SetOutputStream(ms);

                    // The transformed output is written into the memory stream through the
                    // serializer attached just above.
                    xslt.Run(serializer);

                    #endregion

                    // The output bytes are decoded as UTF-8 into the string that FinishOrder
                    // writes to the report file.
                    return Encoding.UTF8.GetString(ms.ToArray());

                }
            }
            catch (Exception ex)
            {
                this.logger?.Error(ex, $"An error has occurred while serializing order report results.");

                // Thrown on to FinishOrder, which logs it, skips the report and leaves the order
                // mapped.
                throw ex;
            }
        }

        #endregion
    }
}
