/*
 * Links the order client set up in the designer to the Konfort devices that a KonfortScanner
 * finds, and relays events between them in both directions. On load, the form makes sure a report
 * country exists, fills the language and country menus, sets the DLoc from the machine name,
 * connects the orders client and starts the scanner. Each device found in the CONNECTED state is
 * wired so that its requests to list, take, complete and discharge orders reach the orders client,
 * while client events such as refresh, resume and delete go back to cached devices. A device that
 * drops while processing an order is retried by a 10-second timer and has its order aborted after
 * three failed reconnects. Edits to the DLoc text box are debounced by a 1-second timer that
 * rewrites Services.xml and reconnects, and every change to the device grid is marshalled to the
 * UI thread.
 */
using AxoNet.AwnClient;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using NLog;
using Jalvefen.Windows.ASANetwork.Delegates;
using Jalvefen.Windows.ASANetwork.Dialogs;
using Jalvefen.Windows.ASANetwork.Enums;
using Jalvefen.Windows.ASANetwork.Helpers;
using Jalvefen.Windows.ASANetwork.Interfaces;
using Jalvefen.Windows.ASANetwork.Models;
using Jalvefen.Windows.ASANetwork.Properties;
using Jalvefen.Windows.ASANetwork.ViewModels;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Models;

namespace Jalvefen.Windows.ASANetwork
{
    public partial class Orders : Form
    {
        /// <summary>
        /// Source of Konfort devices; the handlers below always look devices up again by serial
        /// number through its cache rather than keeping their own references.
        /// </summary>
        private readonly IKonfortScanner konfortScanner = null;
        private readonly Logger logger = null;
        /// <summary>
        /// Wraps awnOrderClient and answers every question about orders: which are active, which
        /// device holds which order, and the order keys.
        /// </summary>
        private readonly IOrdersClient ordersClient = null;
        /// <summary>
        /// Maps a device serial number to its count of failed reconnects. It is filled by
        /// Konfort_Disconnected and drained by the ping timer, which runs on another thread, so
        /// both lock on this dictionary.
        /// </summary>
        private readonly Dictionary<string, int> disconnectedDevices = new Dictionary<string, int>(); //dev-sn, count
        /// <summary>
        /// Fires every 10000 ms on a thread-pool thread, because no SynchronizingObject is set.
        /// Each tick stops it, and it restarts only while disconnected devices remain.
        /// </summary>
        private readonly System.Timers.Timer timerPingDisconnectedDevices = new System.Timers.Timer(TimeSpan.FromSeconds(10).TotalMilliseconds);
        /// <summary>
        /// Fires 1000 ms after the last restart. Every keystroke in the DLoc box restarts it, so a
        /// DLoc is applied only after one second with no edits.
        /// </summary>
        private readonly System.Timers.Timer timerUpdateASADLOC = new System.Timers.Timer(TimeSpan.FromSeconds(1).TotalMilliseconds);

        public Orders()
        {
            // Must run first: it creates awnOrderClient, which the orders client below wraps, and
            // the menu items that the handlers use.
            this.InitializeComponent();

            this.logger = LogManager.GetCurrentClassLogger();
            this.logger.Info($"Starting: '{this.Text}'");
            // Logs the file version read from the executing assembly's file on disk.
            this.logger.Info($"Version: '{FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion}'");

            //Initialize Orders client
            this.ordersClient = new ASANetworkOrdersClient(this.awnOrderClient, Settings.Default.UserLanguage);
            // These handlers are attached before Orders_Load calls Connect.
            this.ordersClient.RefreshOrders += this.OrdersClient_RefreshOrders;
            this.ordersClient.ResumeOrder += this.OrdersClient_ResumeOrder;
            this.ordersClient.OrderDeleted += OrdersClient_OrderDeleted;

            //Initialize konfort scanner
            this.konfortScanner = new KonfortScanner();
            // Attached here, before Orders_Load calls Start on the scanner.
            this.konfortScanner.KonfortFound += KonfortScanner_KonfortFound;
            this.konfortScanner.KonfortConnectingError += KonfortScanner_KonfortConnectingError;

            this.timerPingDisconnectedDevices.Elapsed += TimerPingDisconnectedDevices_Tick;
            this.timerUpdateASADLOC.Elapsed += TimerUpdateASADLOC_Elapsed;
            // The DLoc update reads the text box and may show message boxes: it runs on the UI thread.
            this.timerUpdateASADLOC.SynchronizingObject = this;
        }

        /// <summary>
        /// Startup order: report country, then the report country and language menus, then the
        /// DLoc, then the connection to the order service, then device scanning, then the UI
        /// language menu.
        /// </summary>
        private void Orders_Load(object sender, EventArgs e)
        {
            try
            {
                // Without a report country the selection dialog opens, and cancelling it closes
                // the form: then nothing more is loaded.
                if (string.IsNullOrWhiteSpace(Settings.Default.ASAReportCountryCode))
                {
                    this.changeCountry();
                    if (string.IsNullOrWhiteSpace(Settings.Default.ASAReportCountryCode))
                        return;
                }

                this.loadCountries();
                this.loadLanguages();
                // A DLoc is at most 10 characters, so a longer machine name is cut; for example,
                // WORKSTATION-01 (14 characters) becomes WORKSTATIO. Passing false makes
                // updateDLoc only rewrite Services.xml, because Connect follows on the next line.
                this.updateDLoc(System.Environment.MachineName.Length > 10 ? System.Environment.MachineName.Substring(0, 10) : System.Environment.MachineName, false);
                this.ordersClient.Connect();
                // Setting the text raises TextChanged and starts the debounce timer. One second
                // later updateDLoc gets this same value, finds it equal to the client Id and
                // returns at once.
                this.tSTB_DLOC.Text = this.ordersClient.Id;

                //Start & Connect all stations (in background)
                this.konfortScanner.Start();
                this.loadUILanguages();
            }
            catch (Exception ex)
            {
                // Any failure in the steps above is logged and shown, but the form stays open in
                // whatever state it reached.
                this.logger?.Error(ex, "A fatal error has occurred while starting the application.");
                MessageBox.Show(Resources.APPLICATION_LOADING_FATAL_ERROR_MESSAGE, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void Orders_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.logger?.Info("");
        }

        #region Change buttons

        /// <summary>
        /// Applies the ASA report language stored in the item's Tag by loadLanguages, then checks
        /// only the clicked item among its siblings so the menu acts like a radio group.
        /// </summary>
        private void changeASALanguageDropDownItem_Click(object sender, EventArgs e)
        {
            var senderItem = (ToolStripMenuItem)sender;
            ASALocalizationHelper.SetASAReportLanguage((CultureInfo)senderItem.Tag);
            foreach (var item in senderItem.GetCurrentParent().Items) //all language items
            {
                ((ToolStripMenuItem)item).Checked = false;
            }
            senderItem.Checked = true;
        }

        /// <summary>
        /// Switches the interface language. It saves the culture in the settings so the next start
        /// uses it, sets it on the current thread, reapplies the localized resources to the form's
        /// controls, and makes it the ASA report language too.
        /// </summary>
        private void changeLanguageDropDownItem_Click(object sender, EventArgs e)
        {
            // The Tag holds the CultureInfo set by loadUILanguages.
            var cultureInfo = (CultureInfo)((ToolStripMenuItem)sender).Tag;
            try
            {
                this.logger?.Info($"Switching interface language from '{this.ordersClient.Language}' to '{cultureInfo.DisplayName}'.");

                //Change language, kept for the next start
                this.ordersClient.Language = cultureInfo;
                Settings.Default.UserLanguage = cultureInfo;
                Settings.Default.Save();
                Thread.CurrentThread.CurrentCulture = cultureInfo;
                Thread.CurrentThread.CurrentUICulture = cultureInfo;

                //Update all controls
                foreach (var control in this.Controls)
                {
                    //KonfortStation_ASA manager main window controls
                    var localizer = new ComponentResourceManager(typeof(Orders));
                    // A resource key is the control's Name, matching the ApplyResources calls in
                    // InitializeComponent.
                    localizer.ApplyResources(control, ((Control)control).Name, cultureInfo);

                    //DataGridView Columns
                    if (control.GetType() == typeof(DataGridView))
                        foreach (DataGridViewColumn column in ((DataGridView)control).Columns)
                            localizer.ApplyResources(column, column.Name, cultureInfo);

                    //settings menu
                    if (control.GetType() == this.MS_TopMenu.GetType())
                    {
                        localizer.ApplyResources(control, ((MenuStrip)control).Name, cultureInfo);
                        // Only the top-level items of the menu strip, Settings and About, are
                        // reapplied here; their drop-down children are not visited.
                        foreach (ToolStripItem menuItem in this.MS_TopMenu.Items)
                            localizer.ApplyResources(menuItem, menuItem.Name, cultureInfo);
                    }
                }
                //change asa language
                ASALocalizationHelper.SetASAReportLanguage(cultureInfo);

                // Both menus are rebuilt so their check marks follow the new selections.
                this.loadLanguages();
                this.loadCountries();
                this.logger?.Info($"Interface language switched correctly to '{Settings.Default.UserLanguage}'.");
            }
            catch (Exception ex)
            {
                // A failure part way through is only logged, so some controls may already show the
                // new language.
                this.logger?.Error(ex, $"An error has occurred while trying to switching language to '{cultureInfo.DisplayName}'!");
            }
        }

        /// <summary>
        /// Same radio-style pattern as the report language, with a RegionInfo in the Tag set by
        /// loadCountries.
        /// </summary>
        private void changeCountryDropDownItem_Click(object sender, EventArgs e)
        {
            var senderItem = (ToolStripMenuItem)sender;
            ASALocalizationHelper.SetASAReportCountry((RegionInfo)senderItem.Tag);
            foreach (var item in senderItem.GetCurrentParent().Items) //all country items
            {
                ((ToolStripMenuItem)item).Checked = false;
            }
            senderItem.Checked = true;
        }

        #endregion

        #region Elements click events

        private void BTN_History_Click(object sender, EventArgs e)
        {
            this.logger?.Info("");
            // A new, non-modal History window opens on each click.
            new History().Show();
        }

        #endregion

        /// <summary>
        /// Closing asks for confirmation when orders are active, with Cancel as the default button.
        /// It then disposes only the IDLE devices and disconnects the orders client, and any error
        /// is logged without stopping the close.
        /// </summary>
        private void Orders_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                this.logger?.Info($"Client is closing...");

                if (this.ordersClient.HasActiveOrders)
                {
                    // Choosing Cancel keeps the form open and skips the device and client shutdown
                    // below.
                    if (MessageBox.Show(Resources.CLOSING_WITH_ACTIVE_ORDERS, this.Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2) == DialogResult.Cancel)
                    {
                        e.Cancel = true;
                        return;
                    }
                }

                this.logger?.Info($"Going to disconnect all the connected devices...");
                foreach (var device in this.konfortScanner.KonfortCachedDevices)
                {
                    try
                    {
                        //Permetto la chiusura delle connessioni solo per i dispositivi in IDLE, per i rimanenti la chiusura avverrà quando si disconnetteranno
                        if (device.State == KonfortState.IDLE)
                            device.Dispose();
                    }
                    catch (Exception ex)
                    {
                        // A failure on one device is logged and the loop goes on to the next
                        // device.
                        this.logger?.Warn(ex, $"Cannot close properly the connection with the Konfort station '{device.SerialNumber}'.");
                    }
                }

                this.ordersClient.Disconnect(true);
            }
            catch (Exception ex)
            {
                this.logger?.Error(ex, "An error has occurred while closing the application.");
            }
        }

        /// <summary>
        /// Restarting the timer resets its one-second countdown. For example, five keystrokes 0.3 s
        /// apart lead to a single updateDLoc call one second after the last one.
        /// </summary>
        private void TSTB_DLOC_TextChanged(object sender, EventArgs e)
        {
            this.timerUpdateASADLOC.Stop();
            this.timerUpdateASADLOC.Start();
        }

        private void TSMI_Settings_DropDownOpening(object sender, EventArgs e)
        {
            // This matches the guard in updateDLoc: the DLoc cannot be changed while orders are
            // active.
            this.tSMI_ChangeClientDLOC.Enabled = !this.ordersClient.HasActiveOrders;
        }

        private void TSMI_Manuals_Click(object sender, EventArgs e)
        {
            try
            {
                this.logger?.Info("");
                // The folder is resolved against the process's current directory, not the
                // executable's folder.
                var manualsBaseFolder = Path.Combine(Environment.CurrentDirectory, "Manuals");
                if (!Directory.Exists(manualsBaseFolder))
                {
                    MessageBox.Show($"{Resources.MISSING_MANUALS_FOLDER}\r\n{Resources.CONTACT_TECHNICAL_SUPPORT}", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                var manualFileName = "MO_AC_KONFORT_STATIONS_MANAGER_DE.pdf";
                // The fixed file name is searched in every subfolder of Manuals.
                var manualsList = Directory.GetFiles(manualsBaseFolder, manualFileName, SearchOption.AllDirectories);
                // Prefers a copy inside a folder named after the saved UserLanguage; for example,
                // with it-IT the path must end in it-IT\ followed by the file name. If none
                // matches, it falls back to the en-GB copy, and if neither exists manualFile is
                // null.
                var manualFile = manualsList.FirstOrDefault(m => m.EndsWith(Path.Combine($"{Settings.Default.UserLanguage}", manualFileName), StringComparison.InvariantCultureIgnoreCase)) ??
                                 manualsList.FirstOrDefault(m => m.EndsWith(Path.Combine("en-GB", manualFileName), StringComparison.InvariantCultureIgnoreCase));
                if (string.IsNullOrEmpty(manualFile))
                {
                    MessageBox.Show($"{Resources.MISSING_MANUAL}\r\n{Resources.CONTACT_TECHNICAL_SUPPORT}", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // Opens the PDF with the application associated with it in the shell.
                Process.Start(manualFile);
            }
            catch (Exception ex)
            {
                this.logger?.Warn(ex, "An error has occurred while opening the manual.");
                MessageBox.Show($"{Resources.ERROR_OPENING_MANUAL}\r\n{Resources.CONTACT_TECHNICAL_SUPPORT}", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void changeCountry()
        {
            using (var dlg = new CountrySelection())
            {
                // Cancelling closes the main form, and Orders_Load stops after this returns.
                if (dlg.ShowDialog() == DialogResult.Cancel)
                {
                    this.Close();
                }
            }
        }

        #region KonfortOrdersAccess

        /// <summary>
        /// Forwards the deletion to the device that held the order; an unknown serial number is
        /// logged and ignored.
        /// </summary>
        private void OrdersClient_OrderDeleted(OrderKey orderKey, String workingKonfortSerialNumber)
        {
            this.logger?.Info($"Order key: '{orderKey}' , Konfort: '{workingKonfortSerialNumber}'");
            var device = this.konfortScanner.GetCachedDevice(workingKonfortSerialNumber);
            if (device == null)
            {
                this.logger?.Warn($"Cannot find device '{workingKonfortSerialNumber}' that was working on the order '{orderKey}' that has been deleted.");
                return;
            }

            device.OrderDeleted(orderKey);
        }

        /// <summary>
        /// The returned bool tells the orders client whether a cached device took up the order
        /// again.
        /// </summary>
        private Boolean OrdersClient_ResumeOrder(OrderKey orderKey, String konfortSerialNumber)
        {
            this.logger?.Info($"Order key: '{orderKey}' , Konfort: '{konfortSerialNumber}'");

            var device = this.konfortScanner.GetCachedDevice(konfortSerialNumber);
            if (device == null)
            {
                this.logger?.Warn($"Cannot find device '{konfortSerialNumber}' that was working on the order '{orderKey}'.");
                return false;
            }

            device.ResumeOrder(orderKey);
            return true;
        }

        /// <summary>
        /// Broadcasts a refresh to every cached device, connected or not.
        /// </summary>
        private void OrdersClient_RefreshOrders()
        {
            this.logger?.Info("");
            foreach (var device in this.konfortScanner.KonfortCachedDevices)
            {
                device.RefreshOrders();
            }
        }

        private void KonfortScanner_KonfortConnectingError(string konfortSerialNumber)
        {
            this.logger?.Error($"Device '{konfortSerialNumber}' connecting error. (Text: {this.Text}).");
            MessageBox.Show(string.Format(Resources.KONFORT_CONNECTING_ERROR_MESSAGE, konfortSerialNumber), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Only devices already in the CONNECTED state get event handlers and are started: they
        /// resume their working order if the orders client records one for their serial number, and
        /// otherwise start idle. Every found device, whatever its state, is added to or updated in
        /// the grid.
        /// </summary>
        private void KonfortScanner_KonfortFound(KonfortDevice konfort)
        {
            this.logger?.Info($"Konfort: '{konfort.SerialNumber}' , state: '{konfort.State}'");

            //Register to device events
            if (konfort.State == KonfortState.CONNECTED)
            {
                //Register take order events
                this.logger?.Info($"Konfort {konfort.SerialNumber} connected. Registering all events...");
                konfort.StateChanged += Konfort_StateChanged;
                konfort.GetOrders += Konfort_GetOrders;
                konfort.TakeOrder += Konfort_TakeOrder;
                konfort.OrderCompleted += Konfort_OrderCompleted;
                konfort.Disconnected += Konfort_Disconnected;
                konfort.DischargeOrder += Konfort_DischargeOrder;

                //Check if device has a working order
                if (this.ordersClient.HasWorkingOrder(konfort.SerialNumber))
                {
                    this.logger?.Info($"Konfort {konfort.SerialNumber} has working order. Resume orders...");
                    // Start device from working order
                    var workingOrderKey = this.ordersClient.GetOrderKey(konfort.SerialNumber);
                    konfort.ResumeOrder(workingOrderKey);
                }
                else
                {
                    this.logger?.Info($"Konfort {konfort.SerialNumber} has no working order. Start...");
                    //Start device in IDLE state
                    konfort.Start();
                }
            }
            //Update viewed konfort list
            this.refreshDGV(konfort);
        }

        /// <summary>
        /// Passes the device's request to give up an order straight to the orders client.
        /// </summary>
        private void Konfort_DischargeOrder(OrderKey orderKey)
        {
            this.logger?.Info($"Order key: '{orderKey.Number}'");
            this.ordersClient.DischargeOrder(orderKey);
        }

        /// <summary>
        /// Only the grid row of the device whose state changed is refreshed.
        /// </summary>
        private void Konfort_StateChanged(KonfortDevice konfort)
        {
            this.logger?.Info($"Konfort '{konfort.SerialNumber}' state changed to '{konfort.State}'");
            this.refreshDGV(konfort);
        }

        /// <summary>
        /// How a disconnect is handled depends on the device's state at that moment. Idle and
        /// order-taking devices are disposed. A device processing an order gets time to reconnect.
        /// Finished, errored or already disconnected devices need nothing.
        /// </summary>
        private void Konfort_Disconnected(KonfortDevice disconnectedDevice)
        {
            try
            {
                this.logger?.Info($"Disconnected konfort '{disconnectedDevice.SerialNumber}' , state: '{disconnectedDevice.State}'");
                switch (disconnectedDevice.State)
                {
                    case KonfortState.CONNECTED:
                    case KonfortState.IDLE:
                    case KonfortState.TAKING_ORDER:
                        //Remove resources, disposing and set state to disconnected
                        disconnectedDevice.Dispose();
                        // The whole grid is rebuilt after disposal rather than a single row being
                        // updated.
                        this.refreshDGV();
                        break;
                    case KonfortState.PROCESSING_ORDER:
                        //Wait for TIMEOUT seconds to see if it's a soft disconnection and try to reconnect when connection is available. Otherwise abort the order.
                        lock (this.disconnectedDevices)
                        {
                            // A repeated disconnect for a device already waiting is ignored, so
                            // its retry count is not reset.
                            if (this.disconnectedDevices.ContainsKey(disconnectedDevice.SerialNumber))
                                break;
                            // The count starts at 0, and the ping timer adds one per failed
                            // attempt.
                            this.disconnectedDevices.Add(disconnectedDevice.SerialNumber, 0);
                            this.timerPingDisconnectedDevices.Start();
                            this.refreshDGV(disconnectedDevice);
                        }
                        break;
                    case KonfortState.ERROR:
                    case KonfortState.DISCONNECTED:
                    case KonfortState.ORDER_COMPLETED:
                        break;
                    default:
                        // Any other state is treated as unexpected; the catch below logs it, so
                        // the exception does not reach the device.
                        throw new Exception($"Unexpected device state '{disconnectedDevice.State}'!");
                }
            }
            catch (Exception ex)
            {
                this.logger?.Error(ex, $"Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Tries to reconnect each waiting device. Starting at 0, a device that fails on three
        /// ticks in a row (about 10, 20 and 30 seconds after it dropped) has its working order
        /// aborted, is disposed and leaves the dictionary. A device that reconnects leaves the
        /// dictionary and resumes its working order.
        /// </summary>
        private void TimerPingDisconnectedDevices_Tick(object sender, EventArgs e)
        {
            lock (this.disconnectedDevices)
            {
                this.logger?.Debug("");
                try
                {
                    // Stopping first keeps ticks from overlapping while slow reconnects run; the
                    // finally block restarts the timer only if entries remain.
                    this.timerPingDisconnectedDevices.Stop();
                    // A copy of the keys is used because entries are removed inside the loop.
                    foreach (var deviceKey in this.disconnectedDevices.Keys.ToArray())
                    {
                        var device = this.konfortScanner.GetCachedDevice(deviceKey);
                        if (!device.Reconnect())
                        {
                            this.logger?.Info($"Konfort '{device.SerialNumber}' reconnect failed");
                            this.disconnectedDevices[deviceKey]++;
                            // Exactly 3 triggers the abort, and the entry is removed in the same
                            // step, so a count never goes past 3.
                            if (this.disconnectedDevices[deviceKey] == 3)
                            {
                                //3 times failed to reconnect, abort the order if device is working on a order and remove device resources
                                if (this.ordersClient.HasWorkingOrder(deviceKey))
                                {
                                    var workingOrderKey = this.ordersClient.GetOrderKey(deviceKey);
                                    this.logger?.Info($"Abort order '{workingOrderKey}' active on Konfort '{deviceKey}'");
                                    this.ordersClient.AbortOrder(workingOrderKey);
                                }
                                device.Dispose();
                                this.disconnectedDevices.Remove(deviceKey);
                                this.refreshDGV();
                            }
                        }
                        else
                        {
                            this.logger?.Info($"Konfort '{device.SerialNumber}' reconnect success");
                            this.disconnectedDevices.Remove(deviceKey);
                            //Success konfort reconnect, resume working order if present
                            if (this.ordersClient.HasWorkingOrder(deviceKey))
                            {
                                var orderKey = this.ordersClient.GetOrderKey(deviceKey);
                                var deviceInstance = this.konfortScanner.GetCachedDevice(deviceKey);
                                this.logger?.Info($"Resume order '{orderKey}' active on Konfort '{deviceKey}'");
                                deviceInstance.ResumeOrder(orderKey);
                            }
                        }
                    }
                }
                finally
                {
                    if (this.disconnectedDevices.Count > 0)
                        this.timerPingDisconnectedDevices.Start();
                }
            }
        }

        /// <summary>
        /// Looks up which device holds the completed order; if none is recorded, the completion is
        /// dropped. Otherwise the order, the device found in the cache and the report are passed to
        /// FinishOrder.
        /// </summary>
        private void Konfort_OrderCompleted(OrderKey orderKey, KonfortOrderReportFile orderReport)
        {
            this.logger?.Debug($"Getting konfort that was working on order '{orderKey}'...");

            //Get serial number of konfort device that was taking order and process it
            var konfortSerialNumber = this.ordersClient.GetWorkingDeviceSerialNumber(orderKey);
            this.logger?.Debug($"Order '{orderKey}' was active on konfort {konfortSerialNumber}");
            if (string.IsNullOrWhiteSpace(konfortSerialNumber))
                return;

            var konfort = this.konfortScanner.GetCachedDevice(konfortSerialNumber);
            this.logger?.Debug($"Finish order '{orderKey}' from device {konfortSerialNumber}");
            this.ordersClient.FinishOrder(orderKey, konfort, orderReport);
        }

        /// <summary>
        /// Decides whether a device may take an order. It is refused when another device holds the
        /// order and is PROCESSING_ORDER; otherwise the orders client decides. For example, if
        /// device A holds the order but is only TAKING_ORDER, a request from B still goes to
        /// ordersClient.TakeOrder.
        /// </summary>
        private TakeOrderResult Konfort_TakeOrder(OrderKey orderKey, String konfortSerialNumber)
        {
            if (!this.konfortScanner.IsKonfortListed(konfortSerialNumber))
            {
                this.logger?.Error($"Cannot find konfort with serial number '{konfortSerialNumber}' among available devices. Impossible taking order '{orderKey}'.");
                // The exception goes back to the device that raised TakeOrder.
                throw new KeyNotFoundException($"Cannot find konfort with serial number '{konfortSerialNumber}' among available devices. Impossible taking order '{orderKey}'.");
            }

            // Serializes concurrent take requests in this handler so that the holder check and
            // TakeOrder run as one step for each request.
            lock (this)
            {
                this.logger?.Debug($"Getting konfort that is asking to work on order '{orderKey}'...");
                var takingDeviceSerialNumber = this.ordersClient.GetWorkingDeviceSerialNumber(orderKey);
                if (!string.IsNullOrWhiteSpace(takingDeviceSerialNumber))
                {
                    //Verify if konfort serial number is referred to device that is working on order
                    var device = this.konfortScanner.GetCachedDevice(takingDeviceSerialNumber);
                    if (takingDeviceSerialNumber != konfortSerialNumber && device?.State == KonfortState.PROCESSING_ORDER)
                    {
                        this.logger?.Debug($"Order '{orderKey}' has been already taken from Konfort '{takingDeviceSerialNumber}'.");
                        return new TakeOrderResult
                        {
                            Reason = $"Order already taken from device '{takingDeviceSerialNumber}'.",
                            IsOrderTaken = false
                        };
                    }
                }

                //Check if this device can work on order
                var takeOrderResult = this.ordersClient.TakeOrder(orderKey, konfortSerialNumber);
                this.logger?.Info($"TakeOrder '{orderKey}' on konfort '{konfortSerialNumber}' res {takeOrderResult.IsOrderTaken}.");

                if (takeOrderResult.IsOrderTaken)
                {
                    //Assign the order to device ONLY if take order is successfully
                    if (this.konfortScanner.GetCachedDevice(konfortSerialNumber) == null)
                    {
                        this.logger?.Error($"Cannot find cached Konfort instance '{konfortSerialNumber}' that wanted to take order '{orderKey}'!");
                        throw new Exception($"Cannot find cached Konfort instance '{konfortSerialNumber}' that wanted to take order '{orderKey}'!");
                    }
                    // The serial number is filled in only when the take succeeded.
                    takeOrderResult.SerialNumber = konfortSerialNumber;
                    this.refreshDGV();
                }

                return takeOrderResult;
            }
        }

        private IEnumerable<RepairOrder> Konfort_GetOrders(String requestingKonfortSerialNumber)
        {
            this.logger?.Debug($"konfort '{requestingKonfortSerialNumber}'");
            // Which orders a device sees is decided entirely by the orders client, based on the
            // serial number of the device asking.
            return this.ordersClient.GetOrders(requestingKonfortSerialNumber);
        }

        #endregion

        /// <summary>
        /// Updates the device grid on the UI thread through Invoke, which blocks the calling device
        /// or timer thread until the update is done. With a device it updates only that device's
        /// row; with null it rebuilds the grid from all cached devices.
        /// </summary>
        private void refreshDGV(KonfortDevice konfort = null)
        {
            try
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    if (konfort != null)
                    {
                        this.logger?.Debug($"Konfort '{konfort.SerialNumber}' wants to be added/refreshed in the view list.");
                        // Rows are matched by the text in the serial-number cell.
                        var dgvRow = this.DGV_Devices.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => r.Cells[this.DGVCol_SerialNumber.Name].Value?.ToString() == konfort.SerialNumber);

                        //konfort is not in the list
                        var foundRowIndex = this.DGV_Devices.Rows.IndexOf(dgvRow);
                        var konfortViewModel = this.getKonfortViewModel(konfort);
                        if (foundRowIndex == -1)
                        {
                            this.logger?.Debug($"Konfort is not listed... going to add it...");
                            this.DGV_Devices.Rows.Add(this.getDataGridViewRowItems(konfortViewModel));
                        }
                        //konfort is already listed... refresh it
                        else
                        {
                            this.logger?.Debug($"Konfort is already listed... going to update it...");
                            // Removing and then inserting at the same index replaces the row while
                            // keeping its position in the list.
                            this.DGV_Devices.Rows.RemoveAt(foundRowIndex);
                            this.DGV_Devices.Rows.Insert(foundRowIndex, this.getDataGridViewRowItems(konfortViewModel));
                            this.DGV_Devices.Refresh();
                        }
                    }
                    else
                    {
                        //Refresh all list
                        this.logger?.Debug($"Going to refresh the whole devices list.");
                        this.DGV_Devices.Rows.Clear();
                        foreach (var deviceViewModel in this.konfortScanner.KonfortCachedDevices.Select(k => this.getKonfortViewModel(k)))
                        {
                            this.DGV_Devices.Rows.Add(this.getDataGridViewRowItems(deviceViewModel));
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                this.logger?.Error(ex, "An error has occurred while updating konfort datagridview.");
                if (konfort != null)
                    this.logger?.Error($"Happened while updating konfort '{konfort}'.");
            }
        }

        private KonfortViewModel getKonfortViewModel(KonfortDevice k)
        {
            this.logger?.Trace($"Building device '{k.SerialNumber}' view model");
            // The order is looked up only when the device has a working order key; otherwise the
            // view model gets null.
            return new KonfortViewModel(k, k.WorkingOrderKey == null ? null : this.ordersClient.GetOrder(k.WorkingOrderKey));
        }

        private Object[] getDataGridViewRowItems(KonfortViewModel vm)
        {
            this.logger?.Trace($"Building view model row items array...");
            // The order must match the grid's columns as the designer adds them: model, status,
            // serial number, plate.
            return new Object[] { vm.Model, vm.Status, vm.SerialNumber, vm.Plate };
        }

        #region DLOC configuration

        /// <summary>
        /// This runs on the UI thread because of SynchronizingObject. Stopping the timer makes one
        /// burst of edits give one update.
        /// </summary>
        private void TimerUpdateASADLOC_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.timerUpdateASADLOC.Stop();
            this.updateDLoc(this.tSTB_DLOC.Text, true);
        }

        /// <summary>
        /// Does nothing while orders are active or when the value equals the current client Id. It
        /// rejects empty values and values longer than 10 characters, then writes the new DLoc into
        /// Services.xml, disconnecting before the write and reconnecting after it when reconnect is
        /// true.
        /// </summary>
        private void updateDLoc(String newDloc, Boolean reconnect = true)
        {
            this.logger?.Info($"New DLoc: {newDloc} , reconnect: {reconnect}");

            //Can't change dloc when working on orders (strange behaviour)
            if (this.ordersClient.HasActiveOrders || this.ordersClient.Id == newDloc)
                return;

            if (string.IsNullOrWhiteSpace(newDloc) || newDloc.Length > 10)
            {
                MessageBox.Show(Resources.ASA_DLOC_VALUE_NOT_VALID, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // A value that is too long is cut to 10 characters in the text box; for example,
                // ABCDEFGHIJKL becomes ABCDEFGHIJ. That raises TextChanged again, so the cut value
                // is applied one second later. An empty value is replaced by the current Id, which
                // the next call ignores.
                if (newDloc.Length > 10)
                    this.tSTB_DLOC.Text = newDloc.Substring(0, 10);
                else
                    this.tSTB_DLOC.Text = this.ordersClient.Id;
                return;
            }

            // This is a relative path resolved against the current directory. It is the same file
            // name that the designer sets as awnOrderClient.ConfigFile. Without it the client
            // stays connected with its DLoc.
            var servicesXmlFile = new FileInfo("Services.xml");
            if (!servicesXmlFile.Exists)
            {
                MessageBox.Show(Resources.ASA_SERVICES_XML_FILE_NOT_FOUND, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return; //no settings file
            }

            // From Orders_Load, reconnect is false: no connection is open yet, and the caller
            // connects itself afterwards.
            if (reconnect) //true = need disconnect, false = connection is only stopped
                this.ordersClient.Disconnect(false);

            var xmldoc = new XmlDocument();
            xmldoc.Load(servicesXmlFile.FullName);
            // Only the first element named DLoc, found at any depth, gets the new text.
            xmldoc.SelectSingleNode("//DLoc").InnerText = newDloc;
            xmldoc.Save(servicesXmlFile.FullName);

            if (reconnect)
                this.ordersClient.Connect();
        }

        #endregion

        #region Language management

        /// <summary>
        /// Offers one entry for each culture that has a resource set for Properties.Resources.
        /// GetResourceSet is called with tryParents set to false, so only cultures with their own
        /// resources qualify, and the invariant culture is shown as en-GB. The entry whose LCID
        /// matches the saved UserLanguage is checked.
        /// </summary>
        private void loadUILanguages()
        {
            this.tSMI_UILanguage.DropDownItems.Clear();
            var resourceManager = new ResourceManager(typeof(Properties.Resources));
            foreach (var c in CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                var culture = c;
                try
                {
                    if (resourceManager.GetResourceSet(culture, true, false) != null)
                    {
                        if (culture.Equals(CultureInfo.InvariantCulture))
                        {
                            culture = CultureInfo.GetCultureInfo("en-GB"); //Default culture info (non-language-specific cultures certainly doesn't exists...)
                        }
                        this.tSMI_UILanguage.DropDownItems.Add(new ToolStripMenuItem(culture.DisplayName, null, this.changeLanguageDropDownItem_Click) { Tag = culture, Checked = culture.LCID == Settings.Default.UserLanguage.LCID });
                    }
                }
                catch (CultureNotFoundException ex)
                {
                    // Cultures that cannot be loaded are logged and left out of the menu.
                    this.logger?.Error(ex, $"Exception: {ex.Message}");
                }
            }
        }

        private void loadLanguages()
        {
            this.tSMI_ASAReportLanguage.DropDownItems.Clear();
            foreach (var language in ASALocalizationHelper.AvailableASAReportLanguages)
            {
                // The check mark uses ==, which for CultureInfo compares references, against the
                // helper's selected culture.
                this.tSMI_ASAReportLanguage.DropDownItems.Add(new ToolStripMenuItem(language.DisplayName, null, this.changeASALanguageDropDownItem_Click) { Tag = language, Checked = language == ASALocalizationHelper.SelectedASAReportLanguageCultureInfo });
            }
        }

        private void loadCountries()
        {
            this.tSMI_ChangeCountry.DropDownItems.Clear();
            foreach (var country in ASALocalizationHelper.AvailableASAReportCountries)
            {
                // Same pattern as the report languages, with RegionInfo instances compared with
                // ==.
                this.tSMI_ChangeCountry.DropDownItems.Add(new ToolStripMenuItem(country.DisplayName, null, this.changeCountryDropDownItem_Click) { Tag = country, Checked = country == ASALocalizationHelper.SelectedASAReportRegionInfo });
            }
        }

        #endregion

    }
}
