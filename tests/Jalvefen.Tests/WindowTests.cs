/*
 * Drives the program's windows from xUnit facts by reaching their private fields and handlers
 * through reflection (Field and Call), so a handler runs exactly as a menu or button would run it.
 * Message boxes and dialogs shown modally inside a call are answered by a WinForms timer that
 * keeps ticking in the modal loop. WaitFor pumps the message loop while it polls, so results from
 * other threads can reach the window. Station facts start a separate station process and open the
 * main window with Show, recording it in shown; Dispose then stops the scanner, devices, reconnect
 * timer and orders client of each recorded window before the base class's Dispose runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using AxoNet.AwnClient;
using AxoNet.AwnCore.Interfaces;
using Jalvefen.Windows.ASANetwork;
using Jalvefen.Windows.ASANetwork.Dialogs;
using Jalvefen.Windows.ASANetwork.Enums;
using Jalvefen.Windows.ASANetwork.Helpers;
using Jalvefen.Windows.ASANetwork.Interfaces;
using Jalvefen.Windows.ASANetwork.Properties;
using Xunit;

namespace Jalvefen.Tests
{
    /// <summary>
    /// The settings screens, History and the manuals, through the program's own windows and their
    /// handlers, as the menus and buttons call them. Message boxes are answered and their texts kept.
    /// </summary>
    public class WindowTests : NetworkFolderTest
    {
        /// <summary>
        /// Confirm stays disabled until both a country and a language are picked. Clicking it with
        /// only a country shows the empty-language text and leaves DialogResult unset. The saved
        /// codes are the names ITALIAN and DUTCH, not culture names.
        /// </summary>
        [Fact]
        public void FirstStartDialogNeedsBothChoicesAndSavesThem()
        {
            using (var dialog = new CountrySelection())
            {
                // CreateControl creates the dialog's handle and child controls without showing it,
                // so the combo boxes and the button can be read and set.
                dialog.CreateControl();
                var countries = Field<ComboBox>(dialog, "CB_ASAReportCountry");
                var languages = Field<ComboBox>(dialog, "CB_ASAReportLanguage");
                var confirm = Field<Button>(dialog, "BTN_Confirm");
                Assert.Equal(24, countries.Items.Count);
                Assert.Equal(24, languages.Items.Count);
                Assert.False(confirm.Enabled);

                countries.SelectedItem = new RegionInfo("IT");
                Assert.False(confirm.Enabled);
                // The handler is called while the language is still empty; exactly one box must
                // appear, with exactly this text.
                Assert.Equal(new[] { Resources.LANGUAGE_SELECTION_EMPTY_TEXT }, AnswerMessageBoxes(() => Call(dialog, "BTN_Confirm_Click", null, EventArgs.Empty)));
                Assert.NotEqual(DialogResult.OK, dialog.DialogResult);

                languages.SelectedItem = new CultureInfo("nl-NL");
                Assert.True(confirm.Enabled);
                Call(dialog, "BTN_Confirm_Click", null, EventArgs.Empty);
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
                Assert.Equal("ITALIAN", Settings.Default.ASAReportCountryCode);
                Assert.Equal("DUTCH", Settings.Default.ASAReportLanguageCode);
            }
        }

        /// <summary>
        /// With the saved country cleared, showing Orders opens the country dialog, which the timer
        /// cancels. The orders client must then be inactive and Services.xml must still read TEST.
        /// </summary>
        [Fact]
        public void CancelledFirstStartDialogClosesTheWindowBeforeAnythingStarts()
        {
            Settings.Default.ASAReportCountryCode = "";
            var window = new Orders();
            shown.Add(window);
            using (var timer = new Timer { Interval = 100 })
            {
                // The dialog runs modally inside window.Show, so only a timer on the same message
                // loop can reach it; every open CountrySelection is given Cancel.
                timer.Tick += (sender, e) => Application.OpenForms.OfType<CountrySelection>().ToList().ForEach(dialog => dialog.DialogResult = DialogResult.Cancel);
                timer.Start();
                window.Show();
            }
            Assert.False(Field<ASANetworkOrdersClient>(window, "ordersClient").awnOrderClient.Active);
            Assert.Equal("TEST", ServicesDLoc());
        }

        [Fact]
        public void ReportCountryAndLanguageMenusSaveTheChoiceAndMoveTheCheckMark()
        {
            ASALocalizationHelper.SetASAReportCountry(new RegionInfo("DE"));
            ASALocalizationHelper.SetASAReportLanguage(new CultureInfo("de-DE"));
            using (var window = new Orders())
            {
                Call(window, "loadCountries");
                Call(window, "loadLanguages");
                // Items casts every drop-down entry to ToolStripMenuItem, so these menus are
                // expected to hold only menu items.
                var countries = Items(Field<ToolStripMenuItem>(window, "tSMI_ChangeCountry"));
                var languages = Items(Field<ToolStripMenuItem>(window, "tSMI_ASAReportLanguage"));
                // The handlers reach their items' menu through GetCurrentParent, which laying it out sets.
                Field<ToolStripMenuItem>(window, "tSMI_ChangeCountry").DropDown.PerformLayout();
                Field<ToolStripMenuItem>(window, "tSMI_ASAReportLanguage").DropDown.PerformLayout();
                Assert.Equal("DE", ((RegionInfo)countries.Single(i => i.Checked).Tag).Name);
                Assert.Equal("de-DE", ((CultureInfo)languages.Single(i => i.Checked).Tag).Name);

                // Each item is passed as the sender, as a click would pass it; the check mark must
                // move from DE to IT and from de-DE to pl-PL.
                Call(window, "changeCountryDropDownItem_Click", countries.Single(i => ((RegionInfo)i.Tag).Name == "IT"), EventArgs.Empty);
                Call(window, "changeASALanguageDropDownItem_Click", languages.Single(i => ((CultureInfo)i.Tag).Name == "pl-PL"), EventArgs.Empty);
                Assert.Equal("IT", ((RegionInfo)countries.Single(i => i.Checked).Tag).Name);
                Assert.Equal("pl-PL", ((CultureInfo)languages.Single(i => i.Checked).Tag).Name);
                Assert.Equal("ITALIAN", Settings.Default.ASAReportCountryCode);
                Assert.Equal("POLISH", Settings.Default.ASAReportLanguageCode);
            }
            // Only the report's countries and languages are taken; nothing is saved for another.
            Assert.Throws<KeyNotFoundException>(() => ASALocalizationHelper.SetASAReportCountry(new RegionInfo("JP")));
            Assert.Throws<KeyNotFoundException>(() => ASALocalizationHelper.SetASAReportLanguage(new CultureInfo("nn-NO")));
            // The rejected calls leave the earlier IT and pl-PL choice in place.
            Assert.Equal("IT", ASALocalizationHelper.SelectedASAReportRegionInfo.Name);
            Assert.Equal("pl-PL", ASALocalizationHelper.SelectedASAReportLanguageCultureInfo.Name);
        }

        /// <summary>
        /// Only de-DE and en-GB are offered; the names are sorted before comparing because the
        /// menu's order is not asserted. Choosing de-DE relocalizes a label, a grid header and the
        /// settings menu, and also sets the report language to GERMAN.
        /// </summary>
        [Fact]
        public void InterfaceLanguageListsItsResourceSetsAndRelocalizesTheWindow()
        {
            using (var window = new Orders())
            {
                Call(window, "loadUILanguages");
                var choices = Items(Field<ToolStripMenuItem>(window, "tSMI_UILanguage"));
                Assert.Equal(new[] { "de-DE", "en-GB" }, choices.Select(i => ((CultureInfo)i.Tag).Name).OrderBy(n => n));

                Call(window, "changeLanguageDropDownItem_Click", choices.Single(i => ((CultureInfo)i.Tag).Name == "de-DE"), EventArgs.Empty);
                Assert.Equal("de-DE", Settings.Default.UserLanguage.Name);
                Assert.Equal("Konfort-Stationen", Field<Label>(window, "label1").Text);
                Assert.Equal("Kennzeichen", Field<DataGridViewColumn>(window, "DGVCol_VehiclePlate").HeaderText);
                Assert.Equal("Einstellungen", Field<ToolStripMenuItem>(window, "tSMI_Settings").Text);
                Assert.Equal("GERMAN", Settings.Default.ASAReportLanguageCode);

                Call(window, "changeLanguageDropDownItem_Click", choices.Single(i => ((CultureInfo)i.Tag).Name == "en-GB"), EventArgs.Empty);
                Assert.Equal("Settings", Field<ToolStripMenuItem>(window, "tSMI_Settings").Text);
                Assert.Equal("en-GB", Settings.Default.UserLanguage.Name);
            }
        }

        /// <summary>
        /// A blank DLoc and an over-long DLoc both give the same not-valid message. After the blank
        /// one, the text box goes back to BAY2. After the long one, the text box keeps its first 10
        /// characters: WORKSHOP-BAY-7 becomes WORKSHOP-B.
        /// </summary>
        [Fact]
        public void DLocIsCheckedThenWrittenIntoServicesXmlAndLockedWhileAnOrderIsActive()
        {
            using (var window = new Orders())
            {
                var client = Field<ASANetworkOrdersClient>(window, "ordersClient");
                var text = Field<ToolStripTextBox>(window, "tSTB_DLOC");
                client.Connect();
                // The client is connected first, so the new DLoc can be checked both in
                // Services.xml and as the client's Id.
                Assert.Empty(AnswerMessageBoxes(() => Call(window, "updateDLoc", "BAY2", true)));
                Assert.Equal("BAY2", ServicesDLoc());
                Assert.Equal("BAY2", client.Id);

                Assert.Equal(new[] { Resources.ASA_DLOC_VALUE_NOT_VALID }, AnswerMessageBoxes(() => Call(window, "updateDLoc", " ", true)));
                Assert.Equal("BAY2", text.Text);
                Assert.Equal(new[] { Resources.ASA_DLOC_VALUE_NOT_VALID }, AnswerMessageBoxes(() => Call(window, "updateDLoc", "WORKSHOP-BAY-7", true)));
                Assert.Equal("WORKSHOP-B", text.Text);
                // The cut text is taken 1 s later, as if typed.
                WaitFor(() => ServicesDLoc() == "WORKSHOP-B" && client.Id == "WORKSHOP-B");

                // Without Services.xml the client stays connected with its DLoc.
                File.Move("Services.xml", "Services.xml.away");
                // With the file moved away, only the not-found message is shown. The file is moved
                // back at once so the later steps can read it.
                Assert.Equal(new[] { Resources.ASA_SERVICES_XML_FILE_NOT_FOUND }, AnswerMessageBoxes(() => Call(window, "updateDLoc", "BAY4", true)));
                Assert.True(client.awnOrderClient.Active);
                File.Move("Services.xml.away", "Services.xml");

                // Once an order is taken, opening the settings menu disables the DLoc item, and a
                // direct updateDLoc call leaves Services.xml unchanged.
                Assert.True(client.TakeOrder("A1001|1", "AKCAT123456").IsOrderTaken);
                Call(window, "TSMI_Settings_DropDownOpening", null, EventArgs.Empty);
                Assert.False(Field<ToolStripMenuItem>(window, "tSMI_ChangeClientDLOC").Enabled);
                Call(window, "updateDLoc", "BAY3", true);
                Assert.Equal("WORKSHOP-B", ServicesDLoc());
                // This window is not in shown, so Dispose would not disconnect its client; the
                // test disconnects it here.
                client.Disconnect();
            }
        }

        /// <summary>
        /// A finished order that names report.xml is saved into the orders folder. A notepad.exe
        /// script in the current folder writes the path it receives to shown.txt. The query result
        /// is awaited through the info label, and ShowData must hand the report's full path to the
        /// script.
        /// </summary>
        [Fact]
        public void HistoryQueriesTheFinishedOrdersAndShowsTheSelectedResultFile()
        {
            File.WriteAllText(Path.Combine(folder, "report.xml"), "<ServiceReport/>");
            var finished = OrderFile("A1001", 1);
            finished.Element("OrderState").Value = "Finished";
            finished.Add(new XElement("ReportFile", Path.Combine(folder, "report.xml")));
            finished.Save(Path.Combine(folder, "orders", "A1001_1.xml"));
            Script("notepad.exe", "echo \"$1\" > shown.txt");
            using (var history = new History())
            {
                Call(history, "History_Load", null, EventArgs.Empty);
                Call(history, "BTN_Query_Click", null, EventArgs.Empty);
                WaitFor(() => Field<Label>(history, "lblInfo").Text == "Query finished, 1 items received");
                Assert.Single((DataView)Field<DataGrid>(history, "historyDataGrid").DataSource);

                Call(history, "BTN_ShowData_Click", null, EventArgs.Empty);
                WaitFor(() => File.Exists("shown.txt") && File.ReadAllText("shown.txt").Trim() == Path.Combine(folder, "report.xml"));
                // History_FormClosed is called by hand because this form is never shown or closed.
                Call(history, "History_FormClosed", null, null);
            }
        }

        /// <summary>
        /// The manual is looked up under Manuals/&lt;culture&gt;. With no Manuals folder, one
        /// message is shown; with a folder that lacks the culture's file, another message is shown.
        /// </summary>
        [Fact]
        public void ManualIsLookedUpForTheInterfaceLanguageThenEnGb()
        {
            Settings.Default.UserLanguage = new CultureInfo("de-DE");
            using (var window = new Orders())
            {
                Action open = () => Call(window, "TSMI_Manuals_Click", null, EventArgs.Empty);
                Assert.StartsWith(Resources.MISSING_MANUALS_FOLDER, AnswerMessageBoxes(open).Single());
                // A manual for an unrelated culture creates the Manuals folder, so the message
                // changes from missing folder to missing manual.
                Script(Path.Combine("Manuals", "fr-FR", Manual), "");
                Assert.StartsWith(Resources.MISSING_MANUAL, AnswerMessageBoxes(open).Single());

                // en-GB comes first: with de-DE still absent, the en-GB fallback is opened. Then
                // de-DE is added and must be chosen over en-GB. The script writes its own path
                // ($0), which shows which file was started.
                foreach (var culture in new[] { "en-GB", "de-DE" })
                {
                    Script(Path.Combine("Manuals", culture, Manual), "echo \"$0\" > opened.txt");
                    Assert.Empty(AnswerMessageBoxes(open));
                    WaitFor(() => File.Exists("opened.txt") && File.ReadAllText("opened.txt").Trim().EndsWith(Path.Combine(culture, Manual)));
                }
            }
        }

        /// <summary>
        /// Deleting the order file makes the station receive the abort alarm and the device become
        /// ORDER_DELETED with no working order. The report that the operator then finishes is
        /// cleared on the station rather than stored, and no OrdersReports folder appears.
        /// </summary>
        [Fact]
        public void OrderDeletedOnTheNetworkIsCalledOffOnItsStationAndItsReportSkipped()
        {
            using (var station = new StationProcess("AKCAT123456"))
            {
                var window = WindowWithTakenOrder(station, out var device);
                File.Delete(Path.Combine(folder, "orders", "A1001_1.xml"));
                WaitFor(() => station.HasSaid("alarm WALARM_ASANETWORK_ABORT_ORDER"));
                Assert.Equal(KonfortState.ORDER_DELETED, device.State);
                Assert.False(Field<ASANetworkOrdersClient>(window, "ordersClient").HasWorkingOrder("AKCAT123456"));

                // A report file in the current folder, named by the finish command below.
                File.WriteAllText("report.txt", "DATE,14/03/26;TIME,09:13;R_PS_RC_PRN,650;R_REF_T,R1234YF;");
                station.Operate("finish report.txt");
                WaitFor(() => station.HasSaid("request ORD_GET_LIST"));
                Assert.True(station.HasSaid("report cleared"));
                Assert.Equal(KonfortState.IDLE, device.State);
                Assert.False(Directory.Exists(Path.Combine(folder, "OrdersReports")));
            }
        }

        [Fact]
        public void LostStationResumesItsOrderOnReconnectAndAbortsItAtTheThirdFailure()
        {
            var station = new StationProcess("AKCAT123456");
            try
            {
                var window = WindowWithTakenOrder(station, out var device);
                var waiting = Field<Dictionary<string, int>>(window, "disconnectedDevices");
                // The reconnect timer's handler, called as the timer calls it every 10 s: on a pool
                // thread, while the window's thread takes the grid updates.
                Action tick = () =>
                {
                    // Task.Run puts the handler on a pool thread. WaitFor keeps the window's loop
                    // pumping until the handler completes, so any grid update it hands to the
                    // window's thread can run. Wait then rethrows a failure from the handler.
                    var pass = System.Threading.Tasks.Task.Run(() => Call(window, "TimerPingDisconnectedDevices_Tick", null, EventArgs.Empty));
                    WaitFor(() => pass.IsCompleted);
                    pass.Wait();
                };

                // Killing the station puts its serial into disconnectedDevices, and one failed
                // tick counts 1.
                station.Dispose();
                WaitFor(() => waiting.ContainsKey("AKCAT123456"));
                tick();
                Assert.Equal(1, waiting["AKCAT123456"]);
                // A new process with the same serial answers the next tick, which removes it from
                // the waiting list and resumes A1001|1.
                station = new StationProcess("AKCAT123456");
                tick();
                Assert.Empty(waiting);
                Assert.Equal(KonfortState.PROCESSING_ORDER, device.State);
                Assert.Equal("A1001|1", (string)device.WorkingOrderKey);

                // Gone for good: the resumed station polls again, so the loss is seen; the failures
                // count from zero again, and the third aborts.
                station.Dispose();
                WaitFor(() => waiting.ContainsKey("AKCAT123456"));
                // Two failed ticks leave the order Activated. The third sets it to Interrupted and
                // removes the serial from the waiting list, the scanner cache and the grid.
                tick();
                tick();
                Assert.Equal("Activated", OrderFile("A1001", 1).Element("OrderState").Value);
                tick();
                Assert.Equal("Interrupted", OrderFile("A1001", 1).Element("OrderState").Value);
                Assert.Empty(waiting);
                Assert.Null(Scanner(window).GetCachedDevice("AKCAT123456"));
                Assert.Empty(Field<DataGridView>(window, "DGV_Devices").Rows);
            }
            finally
            {
                // station may be the second process or already killed; Dispose kills it only if it
                // has not exited.
                station.Dispose();
            }
        }

        /// <summary>
        /// The two stations use different local addresses, and the idle one must be cached as IDLE
        /// before closing. Cancelling the active-order message keeps the window and the order
        /// unchanged. Answering OK disposes the window, interrupts the order, drops the idle
        /// station and keeps the working device as the same object.
        /// </summary>
        [Fact]
        public void ClosingAsksWhileAnOrderIsActiveThenAbortsItAndReleasesIdleStations()
        {
            using (var idle = new StationProcess("AKDAT654321", "127.0.0.2"))
            using (var station = new StationProcess("AKCAT123456"))
            {
                var window = WindowWithTakenOrder(station, out var device);
                WaitFor(() => Scanner(window).GetCachedDevice("AKDAT654321")?.State == KonfortState.IDLE);

                Assert.Equal(new[] { Resources.CLOSING_WITH_ACTIVE_ORDERS }, AnswerMessageBoxes(window.Close));
                Assert.False(window.IsDisposed);
                Assert.Equal("Activated", OrderFile("A1001", 1).Element("OrderState").Value);

                Assert.Single(AnswerMessageBoxes(window.Close, DialogResult.OK));
                Assert.True(window.IsDisposed);
                Assert.Equal("Interrupted", OrderFile("A1001", 1).Element("OrderState").Value);
                Assert.Null(Scanner(window).GetCachedDevice("AKDAT654321"));
                Assert.Same(device, Scanner(window).GetCachedDevice("AKCAT123456"));
            }
        }

        /// <summary>
        /// Ends what the program's exit would end for each window a test opened: its station scan,
        /// its stations and their reconnect timer, and its orders client. Otherwise a station left
        /// waiting to reconnect would take the next test's station.
        /// </summary>
        public override void Dispose()
        {
            // ToList copies the cache, so the loop does not enumerate it while devices are
            // disposed.
            foreach (var window in shown)
            {
                Scanner(window).Stop();
                foreach (var device in Scanner(window).KonfortCachedDevices.ToList())
                {
                    // A KeyNotFoundException from one device is ignored, so the remaining devices
                    // and windows are still cleaned up.
                    try { device.Dispose(); } catch (KeyNotFoundException) { }
                }
                Field<System.Timers.Timer>(window, "timerPingDisconnectedDevices").Stop();
                // A window a test has already closed and disposed is not disconnected again.
                if (!window.IsDisposed) Field<ASANetworkOrdersClient>(window, "ordersClient").Disconnect();
                window.Dispose();
            }
            base.Dispose();
        }

        /// <summary>
        /// Windows that a test opens outside a using block; Dispose shuts each of them down.
        /// </summary>
        private readonly List<Orders> shown = new List<Orders>();

        /// <summary>
        /// The main window opened as the program opens it, once the station has found it, got its
        /// order list and taken the first order (A1001|1).
        /// </summary>
        private Orders WindowWithTakenOrder(StationProcess station, out KonfortDevice device)
        {
            // A report country is set first; with it empty, showing Orders opens the first-start
            // dialog, as the cancelled-dialog test shows.
            ASALocalizationHelper.SetASAReportCountry(new RegionInfo("DE"));
            var window = new Orders();
            shown.Add(window);
            window.Show();
            WaitFor(() => station.HasSaid("order list received"));
            // take 1 is typed only after the order list has arrived, and the device is read only
            // once the station says the order is taken.
            station.Operate("take 1");
            WaitFor(() => station.HasSaid("order taken"));
            // found copies the out parameter because a lambda cannot capture an out parameter.
            var found = device = Scanner(window).GetCachedDevice("AKCAT123456");
            WaitFor(() => found.State == KonfortState.PROCESSING_ORDER);
            return window;
        }

        private static IKonfortScanner Scanner(Orders window) => Field<IKonfortScanner>(window, "konfortScanner");

        private const string Manual = "MO_AC_KONFORT_STATIONS_MANAGER_DE.pdf";

        /// <summary>
        /// Reads Services.xml from the current folder; its DLoc element holds the value that
        /// updateDLoc writes.
        /// </summary>
        private static string ServicesDLoc() => XElement.Load("Services.xml").Element("DLoc").Value;

        private static List<ToolStripMenuItem> Items(ToolStripMenuItem menu) => menu.DropDownItems.Cast<ToolStripMenuItem>().ToList();

        /// <summary>
        /// GetField finds only private instance fields declared on the object's own type; a wrong
        /// name returns null, and GetValue then throws NullReferenceException.
        /// </summary>
        private static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>
        /// Invoke wraps a handler's exception in TargetInvocationException. args must match the
        /// parameters, with null standing for the sender or the event arguments where a test passes
        /// none.
        /// </summary>
        private static void Call(object owner, string name, params object[] args) => owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);

        /// <summary>
        /// An executable shell script standing where the program starts a host program, so the
        /// test sees what it was handed.
        /// </summary>
        private static void Script(string path, string body)
        {
            // GetFullPath gives a bare name such as notepad.exe a folder, since GetDirectoryName
            // would otherwise return an empty string.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            // chmod is awaited, so the script is executable before the program tries to start it.
            Process.Start("chmod", $"+x \"{path}\"").WaitForExit();
        }

        /// <summary>
        /// Runs the call and answers each message box it shows (Mono's message box form), returning
        /// their texts.
        /// </summary>
        private static List<string> AnswerMessageBoxes(Action call, DialogResult answer = DialogResult.Cancel)
        {
            var texts = new List<string>();
            // The WinForms timer ticks on this thread's message loop, and that loop keeps running
            // while call waits in a modal box. Every 100 ms, the timer records each open box's
            // text and closes the box with answer.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        texts.Add(Field<string>(box, "msgbox_text"));
                        box.DialogResult = answer;
                    }
                };
                timer.Start();
                // If call shows no box, the list stays empty; the timer stops when the using block
                // disposes it.
                call();
            }
            return texts;
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Up to 300 polls, 50 ms apart (about 15 s), with the message loop pumped between
            // polls. The final Assert checks again, so a timeout fails the test.
            for (int i = 0; i < 300 && !condition(); i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            Assert.True(condition());
        }
    }
}
