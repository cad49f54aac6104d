/*
 * Runs one Konfort device over an already connected connection, tracking its order work in a State
 * value that is driven by polling the device for status. The constructor links the response
 * handlers into a chain and hooks their callbacks and the connection's close and error events.
 * Initialize claims write privileges and reads the serial number, model and firmware; Start sets
 * IDLE and runs a first poll, after which the ping timer repeats it. Each poll sends a status
 * command and hands the reply to the head of the handler chain, whose callbacks change State and
 * forward order work through the internal events. Every assignment to State is logged and raises
 * StateChanged.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;
using Jalvefen.Windows.ASANetwork.Delegates;
using Jalvefen.Windows.ASANetwork.Enums;
using Jalvefen.Windows.ASANetwork.Exceptions;
using Jalvefen.Windows.ASANetwork.Interfaces;
using Jalvefen.Windows.ASANetwork.KonfortResponseHandlers;
using Jalvefen.Windows.ASANetwork.Models;
using Jalvefen.Windows.ASANetwork.Properties;
using Jalvefen.Windows.Konfort.Contracts;

namespace Jalvefen.Windows.ASANetwork
{
    public class KonfortDevice : IDisposable
    {
        #region PRIVATE MEMBERS

        private readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Not readonly because Dispose sets it to null. Each poll stops it on entry and restarts
        /// it in its finally, so slow sends delay the next tick instead of stacking ticks.
        /// </summary>
        private System.Timers.Timer timerPingDevice;
        /// <summary>
        /// Acts as a 500 ms debounce: its handler stops it on the first tick, and RefreshOrders
        /// restarts the countdown. For example, calls at 0 ms and 300 ms give one poll at about 800
        /// ms.
        /// </summary>
        private readonly System.Timers.Timer timerRefreshOrders;
        private readonly IKonfortConnection konfortConnection;
        /// <summary>
        /// Head of the handler chain. Every poll starts here, and it is also the lock object that
        /// keeps the two poll paths from running together.
        /// </summary>
        private readonly KonfortResponseHandlerBase responseHandlerBase;
        /// <summary>
        /// The pattern must define a named group "device_type", which Initialize uses as the lookup
        /// key into deviceModelNames.
        /// </summary>
        private readonly Regex regValidateKonfortSerialNumber;

        /// <summary>
        /// Built from setting entries of the form "prefix,name": ["XY,Some Model"] maps "XY" to
        /// "Some Model". A repeated prefix makes ToDictionary throw, and an entry without a comma
        /// makes v[1] throw, both while the constructor runs.
        /// </summary>
        private readonly Dictionary<string, string> deviceModelNames;
        /// <summary>
        /// The constructor replaces this starting value with NONE through the property setter.
        /// </summary>
        private KonfortState state = KonfortState.CONNECTED;
                
        #endregion PRIVATE MEMBERS

        #region PROPERTIES
        public string Model { get; private set; }
        public string SerialNumber { get; private set; }
        public string FirmwareVersion { get; private set; }
        public OrderKey WorkingOrderKey { get; private set; }        
        /// <summary>
        /// The setter has no equality check, so assigning the current value still logs and raises
        /// StateChanged.
        /// </summary>
        public KonfortState State {
            get
            {
                return state;
            }
            private set
            {
                logger.Info($"Konfort '{SerialNumber}' is switching from state '{state}' to '{value}'.");
                state = value;
                StateChanged?.Invoke(this);
            }
        }
        #endregion PROPERTIES

        /// <summary>
        /// Counts consecutive polls whose handled reply was not ok. It resets to 0 on the first ok
        /// reply, and exceptions thrown during a poll leave it unchanged.
        /// </summary>
        private int failsCounter = 0;

        #region CONSTRUCTORS
        /// <summary>
        /// The timers are created but not started. A connection that is not CONNECTED is rejected
        /// with InvalidOperationException before any handler or connection event is wired.
        /// </summary>
        internal KonfortDevice(IKonfortConnection connection, int pingInterval)
        {
            regValidateKonfortSerialNumber = new Regex(Settings.Default.KonfortSerialNumberRegex);

            // Initialize the list of device model serial prefixes
            deviceModelNames = Settings.Default.KonfortModelNames
                .Cast<string>()
                .Select(i => i.Split(','))
                .ToDictionary(k => k[0], v => v[1]);

            timerPingDevice = new System.Timers.Timer(pingInterval);
            timerPingDevice.Elapsed += TimerPingDevice_Elapsed;

            timerRefreshOrders = new System.Timers.Timer(500);
            timerRefreshOrders.Elapsed += timerRefreshOrders_Elapsed;

            if (connection.State != KonfortConnectionState.CONNECTED)
            {
                throw new InvalidOperationException($"Cannot initialize type '{typeof(KonfortDevice)}' with a connection in state '{connection.State}'!");
            }

            konfortConnection = connection;

            // Initialize reponse handlers
            logger?.Debug("Initializing Konfort command response handlers...");

            // Each handler is passed to the constructor of the one built after it; this one gets
            // null, so it ends the chain. Read from the head, the chain is get-list, take,
            // processing, finish, discharge.
            var dischargeOrderResponseHandler = new DischargeOrderResponseHandler(null, konfortConnection);
            dischargeOrderResponseHandler.GetOrders += ResponseHandlers_GetOrders;
            dischargeOrderResponseHandler.DischargeOrder += DischargeOrderResponseHandler_DischargeOrder;

            var finishReportResponseHandler = new FinishOrderKonfortResponseHandler(dischargeOrderResponseHandler, konfortConnection);
            finishReportResponseHandler.OrderCompleted += FinishOrderResponseHandler_OrderCompleted;
            finishReportResponseHandler.ReportCleared += FinishOrderResponseHandler_ReportCleared;
            finishReportResponseHandler.GetOrders += ResponseHandlers_GetOrders;
            
            var orderProcessingResponseHandler = new OrderProcessingResponseHandler(finishReportResponseHandler, konfortConnection);

            var takeOrderResponseHandler = new TakeOrderKonfortResponseHandler(orderProcessingResponseHandler, konfortConnection);
            takeOrderResponseHandler.GetOrders += ResponseHandlers_GetOrders;
            takeOrderResponseHandler.TakeOrder += TakeOrderResponseHandler_TakeOrder;

            // Created last, so it is the head. The cast is needed because the field is typed as
            // the base handler.
            responseHandlerBase = new GetListKonfortResponseHandler(takeOrderResponseHandler, konfortConnection);            
            (responseHandlerBase as GetListKonfortResponseHandler).GetOrders += ResponseHandlers_GetOrders;

            // Connection events
            konfortConnection.ConnectionClosed += KonfortConnection_ConnectionClosed;
            konfortConnection.ConnectionError += KonfortConnection_ConnectionError;

            // SerialNumber is still null, so the log line shows an empty name. No one can have
            // subscribed to StateChanged yet, so nothing is raised.
            State = KonfortState.NONE;
        }        
        #endregion CONSTRUCTORS

        #region PUBLIC METHODS

        /// <summary>
        /// Returns early with State set to ERROR if write privileges, the serial number reply or
        /// the model lookup fails. Throws if the serial number does not match the pattern. A failed
        /// firmware query leaves FirmwareVersion null and State at CONNECTED.
        /// </summary>
        public void Initialize()
        {
            logger?.Info("Initializing Konfort device.");

            logger?.Debug("Taking write privileges within the connection...");

            // Take privileges to the konfort
            var commandTakeWritePrivileges = new KCConnection(Konfort.Contracts.Enums.CONN_ACTION.CONNECT, Konfort.Contracts.Enums.PRM_TYPE.PRM_WRITE);
            if (!konfortConnection.Send(commandTakeWritePrivileges).ResultOk)
            {
                logger?.Error("Cannot take privileges with the current connection.");
                State = KonfortState.ERROR;
                return;
            }
            else
            {
                State = KonfortState.CONNECTED;
            }

            // Ask for konfort serial number
            logger?.Debug("Asking the konfort for its serial number...");

            var cmdGetSerialNumber = new KCGetSerialNumber();
            var serialNumberResponse = konfortConnection.Send(cmdGetSerialNumber);

            if (serialNumberResponse.ResultOk)
            {
                // A reply of another type turns the as cast into null, so SerialNumber would be
                // null.
                SerialNumber = (serialNumberResponse as ReplyKCGetSerialNumber)?.SerialNumber;

                // Check that the serial number is valid
                var matchSerialNumber = regValidateKonfortSerialNumber.Match(SerialNumber);
                if (!matchSerialNumber.Success)
                {
                    throw new Exceptions.InvalidSerialNumberException(SerialNumber);
                }

                var deviceTypeVal = matchSerialNumber.Groups["device_type"].Value;

                // Check that there is a model name related to the serial number.
                if (!deviceModelNames.ContainsKey(deviceTypeVal))
                {
                    logger.Error($"Device type '{deviceTypeVal}' is not a supported device");
                    State = KonfortState.ERROR;
                    return;
                }

                Model = deviceModelNames[deviceTypeVal];

                logger?.Info($"Konfort serial number is '{SerialNumber}'({Model})");
            }
            else
            {
                logger?.Error("Cannot get konfort serial number.");
                State = KonfortState.ERROR;
                return;
            }

            // Ask the konfort its firmware version
            logger?.Debug("Asking the konfort for its firmware version...");

            var cmdGetFirmwareVersion = new KCGetVersion(Konfort.Contracts.Enums.TVER_TYPE.TVER_APP_USER);
            var firmwareGetVersionResponse = konfortConnection.Send(cmdGetFirmwareVersion);

            if (firmwareGetVersionResponse.ResultOk)
            {
                var versions = firmwareGetVersionResponse as ReplyKCGetVersion;
                // Only major and minor are used; a reply with Major 2 and Minor 5 gives "2.5".
                FirmwareVersion = $"{versions.Major}.{versions.Minor}";
                logger?.Info($"Konfort '{SerialNumber}' firmware versione is '{FirmwareVersion}'.");
            }
        }

        /// <summary>
        /// The first poll runs synchronously on the caller's thread. Its finally starts the ping
        /// timer only if the connection reports CONNECTED at that point.
        /// </summary>
        public void Start()
        {
            logger?.Info("Starting Konfort device communication...");
            State = KonfortState.IDLE;
            TimerPingDevice_Elapsed(timerPingDevice, null);
        }
       
        /// <summary>
        /// Only reopens the channel. State, failsCounter and the ping timer are left alone, and an
        /// exception from Open is logged and reported as false.
        /// </summary>
        public bool Reconnect()
        {
            try
            {
                logger?.Debug($"Trying to reopen Konfort '{SerialNumber}' communication channel...");
                return konfortConnection.Open();
            }
            catch (Exception ex)
            {
                logger?.Error(ex, $"Konfort '{SerialNumber}' cannot be reached.");
                return false;
            }
        }

        /// <summary>
        /// Ignored in every state other than IDLE, so a refresh never interrupts order work.
        /// </summary>
        public void RefreshOrders()
        {
            if (State != KonfortState.IDLE)
            {
                return;
            }

            timerRefreshOrders.Stop();
            timerRefreshOrders.Start();
        }

        /// <summary>
        /// Stops the ping timer so no new timer poll starts between the status query and the
        /// follow-up commands. Every branch restarts it, except the exception thrown for a reply
        /// that is not a status reply.
        /// </summary>
        public void ResumeOrder(OrderKey orderKey)
        {
            timerPingDevice.Stop();            
                                    
            // Query the Konfort for any working order
            var cmdGetStatus = new KCGetStatus();
            // The as cast yields null for any other reply type, which leads to the exception
            // below.
            var workingOrderResponse = konfortConnection.Send(cmdGetStatus) as ReplyKCGetStatus;

            if(workingOrderResponse == null)
            {
                throw new InvalidOperationException($"Cannot resume order id '{orderKey}' associated to konfort '{SerialNumber}' because " +
                    $"of an unexpected answer by the device.");
            }
           
            // Branches on the request type the device is currently in. List, discharge and finish
            // mean the order is no longer held, while take and progress mean the device is still
            // working on an order.
            switch (workingOrderResponse.KonfortRequestType)
            {
                case Konfort.Contracts.Enums.KonfortRequestType.ORD_GET_LIST:
                case Konfort.Contracts.Enums.KonfortRequestType.ORD_DISCHARGE:
                case Konfort.Contracts.Enums.KonfortRequestType.ORD_FINISH:

                    // Discharge prevoius order, if necessary
                    DischargeOrder?.Invoke(orderKey);
                                        
                    WorkingOrderKey = null;

                    var orders = GetOrders.Invoke(SerialNumber);

                    // Send a list file together with the order the device is currently reporting, so that
                    // the konfort discharges it immediately without taking it.
                    var updateOrderListFile = new Konfort.Contracts.Models.UpdateOrderListFile(
                                Konfort.Contracts.Enums.KonfortRequestType.ORD_GET_LIST,
                                orders,
                                workingOrderResponse.ID_order);

                    // The file is written to the report slot. On failure State is left unchanged
                    // and the working key has already been cleared.
                    var updateResponse = konfortConnection.Send(new KCUpdateFile(updateOrderListFile, Konfort.Contracts.Enums.WFILE_UPDATE_ID.WFILE_FILE_ASA_REPORT));

                    if (!updateResponse.ResultOk)
                    {
                        logger?.Error($"Resuming order '{orderKey} to konfort '{SerialNumber}' failed.");
                        timerPingDevice.Start();
                        return;
                    }
                    else
                    {
                        State = KonfortState.IDLE;
                        timerPingDevice.Start();
                    }

                    break;
                case Konfort.Contracts.Enums.KonfortRequestType.ORD_TAKE:
                case Konfort.Contracts.Enums.KonfortRequestType.ORD_PROGRESS:
                    
                    // Raises TakeOrder directly instead of going through
                    // TakeOrderResponseHandler_TakeOrder. This skips the TAKING_ORDER state and
                    // the checks against an existing WorkingOrderKey.
                    var takeOrderResult = TakeOrder?.Invoke(orderKey, SerialNumber);

                    if (takeOrderResult.IsOrderTaken)
                    {
                        WorkingOrderKey = orderKey;
                        State = KonfortState.PROCESSING_ORDER;
                        timerPingDevice.Start();
                        return;
                    }
                    else
                    {
                        logger?.Warn($"Resume of order '{orderKey}' failed for the Konfort '{SerialNumber}' due to reason: {takeOrderResult.Reason}.");
                        State = KonfortState.IDLE;
                        timerPingDevice.Start();
                        return;
                    }

                // Any other device status leaves the state unchanged; polling goes on.
                default:
                    timerPingDevice.Start();
                    return;
            }
        }

        /// <summary>
        /// Only the order currently held in WorkingOrderKey can be marked deleted; any other key
        /// throws, and State is left unchanged.
        /// </summary>
        public void OrderDeleted(OrderKey deletedOrderKey)
        {
            // OrderKey is compared with != here, so the result depends on how OrderKey defines
            // equality.
            if (WorkingOrderKey != deletedOrderKey)
            {
                throw new InvalidOperationException($"Konfort device '{SerialNumber}' is not working on order '{deletedOrderKey}' that seems " +
                    $"has been deleted.");
            }

            // The station is told; its later completion or discharge of the order is skipped.
            State = KonfortState.ORDER_DELETED;
            // State is set before the alarm is sent, and the send result is not checked, so the
            // device counts as ORDER_DELETED even if the alarm fails.
            konfortConnection.Send(new KCWAlarm(Konfort.Contracts.Enums.ALARM_TYPE.WALARM_ASANETWORK_ABORT_ORDER));
        }

        public override string ToString()
        {
            return $"{Model} - {SerialNumber} - {FirmwareVersion} - WorkingOrder:{WorkingOrderKey}";
        }
        #endregion PUBLIC METHODS

        #region DELEGATES

        /// <summary>
        /// TakeOrder, OrderCompleted and DischargeOrder are invoked without a null check in some
        /// handlers, so they need subscribers before polling starts.
        /// </summary>
        internal event StateChangedEventHandler StateChanged;
        internal event TakeOrderEventHandler TakeOrder;
        internal event GetOrdersEventHandler GetOrders;
        internal event OrderCompletedEventHandler OrderCompleted;
        internal event KonfortDisconnectedEventHandler Disconnected;
        internal event DischargeOrderEventHandler DischargeOrder;
        internal event KonfortDisposedEventHandler Disposed;

        #endregion DELEGATES

        #region EVENTS HANDLERS

        /// <summary>
        /// Only the ping timer is stopped. A pending refresh tick still polls, but its finally
        /// restarts the ping timer only while the connection reports CONNECTED.
        /// </summary>
        private void KonfortConnection_ConnectionClosed()
        {
            logger?.Info($"Connection to Konfort '{SerialNumber}' closed.");

            // Stop the ping timer
            timerPingDevice.Stop();

            // Signal the disconnection
            Disconnected?.Invoke(this);
        }

        /// <summary>
        /// Handled the same way as a close: polling stops and Disconnected is raised. Reconnect is
        /// a separate call.
        /// </summary>
        private void KonfortConnection_ConnectionError()
        {
            logger?.Info($"Connection to Konfort '{SerialNumber}' lost.");

            // Stop the ping timer
            timerPingDevice.Stop();
                        
            Disconnected?.Invoke(this);
        }

        /// <summary>
        /// Clearing the report ends the order cycle, taking the device back to IDLE from
        /// ORDER_COMPLETED or any other state.
        /// </summary>
        private void FinishOrderResponseHandler_ReportCleared()
        {
            logger?.Info($"Service report cleared on the Konfort '{SerialNumber}'.");
            WorkingOrderKey = null;
            State = KonfortState.IDLE;
        }        

        /// <summary>
        /// WorkingOrderKey is kept after completion, so the report stays tied to its order until
        /// ReportCleared or a discharge clears it.
        /// </summary>
        private void FinishOrderResponseHandler_OrderCompleted(Konfort.Contracts.Models.KonfortOrderReportFile orderReportFile)
        {
            // When the konfort informs the app about the completion of a report, it may happen
            // that the report has been deleted and replaced by another one.

            if (State == KonfortState.ORDER_DELETED)
            {
                logger?.Debug($"Skipping order completed feedback because order has been deleted.");
                State = KonfortState.IDLE;
                return;
            }

            logger?.Info($"Service '{WorkingOrderKey}' completed on the Konfort '{SerialNumber}'.");
            OrderCompleted(WorkingOrderKey, orderReportFile);

            State = KonfortState.ORDER_COMPLETED;
        }

        /// <summary>
        /// Example: while processing order A, a repeated request for A returns a taken result
        /// without raising TakeOrder again, and a request for B throws TakeOrderException. In any
        /// other state the request is forwarded, and the reply sets PROCESSING_ORDER or IDLE.
        /// </summary>
        private TakeOrderResult TakeOrderResponseHandler_TakeOrder(OrderKey orderKey)
        {            
            logger.Info($"Konfort '{SerialNumber}' is trying to take order with id '{orderKey}'.");

            // If the konfort is taking the order while it is already processing it, the answer is positive.
            if (State == KonfortState.PROCESSING_ORDER && WorkingOrderKey == orderKey)
            {
                logger?.Debug($"Konfort '{SerialNumber}' is already processing order '{WorkingOrderKey}'.");
                return new TakeOrderResult() { IsOrderTaken = true, SerialNumber = SerialNumber, Reason = "Order already taken from this asking konfort."};
            }

            // The konfort is trying to taking an order while it is already processing another order
            if (State == KonfortState.PROCESSING_ORDER && WorkingOrderKey != orderKey)
            {
                throw new TakeOrderException($"Konfort {SerialNumber} is asking to take the order '{orderKey}' while processing " +
                    $"order '{WorkingOrderKey}'");
            }

            // Set before the event so StateChanged subscribers see the take in progress while the
            // owner decides.
            State = KonfortState.TAKING_ORDER;

            // Take the order
            var orderTakenState = TakeOrder.Invoke(orderKey, SerialNumber);
            if (orderTakenState.IsOrderTaken)
            {
                logger.Info($"Konfort '{SerialNumber}' has taken correctly the order with id '{orderKey}'.");
                WorkingOrderKey = orderKey;
                State = KonfortState.PROCESSING_ORDER;
            }
            else
            {
                logger.Info($"Konfort '{SerialNumber}' has not taken the order with id '{orderKey}'. Reason: {orderTakenState.Reason}.");
                State = KonfortState.IDLE;
            }

            return orderTakenState;
        }

        /// <summary>
        /// The finally runs on every path, including both early returns and an exception from
        /// DischargeOrder. Any state, ORDER_DELETED included, therefore ends as IDLE with no
        /// working order.
        /// </summary>
        private void DischargeOrderResponseHandler_DischargeOrder(OrderKey orderKey)
        {
            try
            {
                // If the order has been deleted, there is nothing to discharge
                if(State == KonfortState.ORDER_DELETED)
                {
                    logger?.Debug("Skipping discharge order command because order has been deleted.");
                    return;
                }

                if (State != KonfortState.PROCESSING_ORDER)
                {
                    logger?.Warn($"Discharge request received from the Konfort '{SerialNumber}' while on state '{State}'.");
                    return;
                }

                logger?.Debug($"Konfort '{SerialNumber}' is discharging order with id '{orderKey}'.");

                DischargeOrder.Invoke(orderKey);
            }
            finally
            {
                WorkingOrderKey = null;
                State = KonfortState.IDLE;
            }
        }

        /// <summary>
        /// Yields null when nothing is subscribed to GetOrders; the calling handlers receive that
        /// null as the order list.
        /// </summary>
        private IEnumerable<Konfort.Contracts.RepairOrder> ResponseHandlers_GetOrders()
        {
            logger.Debug($"Konfort '{SerialNumber}' is getting orders list.");
            
            return GetOrders?.Invoke(SerialNumber);
        }


        /// <summary>
        /// The refresh poll runs on this timer's thread and takes the same lock as a normal poll,
        /// so the two never overlap.
        /// </summary>
        private void timerRefreshOrders_Elapsed(object sender, ElapsedEventArgs e)
        {
            timerRefreshOrders.Stop();
            logger?.Debug($"Going to refresh orders for the Konfort '{SerialNumber}'.");
            TimerPingDevice_Elapsed(timerPingDevice, null);
        }

        /// <summary>
        /// The lock statement guards the whole try/catch/finally. For example, failures 1, 2 and 3
        /// in a row set ERROR on the third, and a fourth failure leaves failsCounter above 3, so
        /// ERROR is not set again until a success resets the count.
        /// </summary>
        private void TimerPingDevice_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A refresh poll and a timer poll run one after the other, never together.
            lock (responseHandlerBase)
            try
            {
                timerPingDevice.Stop();

                var command = new KCGetStatus();
                logger?.Trace($"Sending command '{command.AbstractCommand}' to '{SerialNumber}'...");
                var result = konfortConnection.Send(command);

                // A reply counts as a success only when the handler chain reports ResultOk, not
                // the raw send result.
                if (responseHandlerBase.HandleResponse(result).ResultOk)
                {
                    failsCounter = 0;
                    return;
                }                

                failsCounter++;
                if (failsCounter == 3)
                {
                    State = KonfortState.ERROR;
                    timerPingDevice.Stop();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"An error has occured while trying to ping device '{SerialNumber}'!");
            }
            finally
            {
                // Polling is restarted after any outcome, including ERROR or an exception, as long
                // as the connection reports CONNECTED. The ?. skips the restart once Dispose has
                // set the timer to null.
                if (konfortConnection.State == KonfortConnectionState.CONNECTED)
                {
                    timerPingDevice?.Start();
                }
            }
        }

        #endregion EVENTS HANDLERS

        #region Dispose

        /// <summary>
        /// Timers are stopped before the channel is closed and Disposed is raised, and they are
        /// disposed only after that.
        /// </summary>
        public void Dispose()
        {
            logger?.Info($"Disposing konfort device '{SerialNumber}'...");
            logger?.Debug("Stopping ping timer...");            
            timerPingDevice.Stop();
            timerRefreshOrders.Stop();

            logger?.Debug("Closing konfort channel..");
            konfortConnection?.Close();

            Disposed?.Invoke(this);

            timerPingDevice.Dispose();
            timerRefreshOrders.Dispose();
            timerPingDevice = null;
        }
        #endregion
    }
}
