/*
 * Runs ASANetworkOrdersClient against the ASA network client from AxoNet.AwnClient, which reads
 * order XML files from a temporary folder. NetworkFolderTest builds that folder with a
 * Services.xml that points at an orders subfolder, the report style sheet and two waiting orders,
 * then makes it the current directory. It also clears the program's shared data files under the
 * common application data folder, keeping their text to write back in Dispose. OrdersClientTests
 * connects a client in its constructor and disconnects it before the base Dispose deletes the
 * folder. The tests check the order states, the orders_map file and the report files the client
 * writes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using AxoNet.AwnClient;
using Jalvefen.Windows.ASANetwork;
using Jalvefen.Windows.ASANetwork.Enums;
using Jalvefen.Windows.ASANetwork.Helpers;
using Jalvefen.Windows.ASANetwork.Properties;
using Jalvefen.Windows.Konfort.Contracts.Models;
using Xunit;

namespace Jalvefen.Tests
{
    /// <summary>
    /// A temporary folder with Services.xml, the report style sheet and the ASA network stand-in's
    /// order files, as the program's working folder. The program's data files, settings and the
    /// thread's cultures are put back afterwards.
    /// </summary>
    public abstract class NetworkFolderTest : IDisposable
    {
        /// <summary>
        /// Shared with the installed program, not unique to each test. Its files are read and
        /// deleted in the constructor and restored in Dispose, which is one reason the assembly
        /// runs its tests one at a time.
        /// </summary>
        protected static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Jalvefen", "Konfort", "data", "asanetwork");
        /// <summary>
        /// orders_map is where the client records taken orders, one line per key and station
        /// serial.
        /// </summary>
        private static readonly string[] DataFiles = { "orders_map", "AwnOrderList.xml", "AwnOrderClient.running" };
        private readonly string previousFolder = Environment.CurrentDirectory;
        /// <summary>
        /// Named with a fresh GUID for each test instance, so every test starts from an empty
        /// folder.
        /// </summary>
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "asa-test-" + Guid.NewGuid().ToString("N"));
        private readonly string[] savedData;
        /// <summary>
        /// Read once when the instance is built, before any test changes these settings.
        /// </summary>
        private readonly string savedCountry = Settings.Default.ASAReportCountryCode, savedLanguage = Settings.Default.ASAReportLanguageCode;
        private readonly CultureInfo savedUserLanguage = Settings.Default.UserLanguage, savedCulture = CultureInfo.CurrentCulture, savedUICulture = CultureInfo.CurrentUICulture;

        protected NetworkFolderTest()
        {
            // Null marks a file that did not exist, so Dispose deletes that file instead of
            // writing it back.
            savedData = DataFiles.Select(f => Path.Combine(DataFolder, f)).Select(f => File.Exists(f) ? File.ReadAllText(f) : null).ToArray();
            // Deleted so that no map or order list left by the program or an earlier test carries
            // over.
            foreach (var file in DataFiles) File.Delete(Path.Combine(DataFolder, file));
            Directory.CreateDirectory(Path.Combine(folder, "orders"));
            // DLoc TEST is the workplace value the client writes into a taken order's
            // OrderRealDLoc.
            File.WriteAllText(Path.Combine(folder, "Services.xml"), "<Services><DLoc>TEST</DLoc><OrderFolder>orders</OrderFolder></Services>");
            // Copied from the test's base directory into the working folder.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ASAReportStyleSheet.xslt"), Path.Combine(folder, "ASAReportStyleSheet.xslt"));
            AddOrder("A1001", 1, "M-AS 1234");
            AddOrder("A1002", 1, "B-XY 77");
            // Set last, so relative paths resolve into the folder once it is ready.
            Environment.CurrentDirectory = folder;
        }

        public virtual void Dispose()
        {
            Environment.CurrentDirectory = previousFolder;
            for (int i = 0; i < DataFiles.Length; i++)
            {
                var path = Path.Combine(DataFolder, DataFiles[i]);
                if (savedData[i] == null) File.Delete(path);
                else File.WriteAllText(path, savedData[i]);
            }
            Settings.Default.ASAReportCountryCode = savedCountry;
            Settings.Default.ASAReportLanguageCode = savedLanguage;
            Settings.Default.UserLanguage = savedUserLanguage;
            // Saved so the persisted settings match their state before the test.
            Settings.Default.Save();
            Thread.CurrentThread.CurrentCulture = savedCulture;
            Thread.CurrentThread.CurrentUICulture = savedUICulture;
            // Recursive delete, which also removes the order files, report files and any file a
            // test wrote, such as report.txt.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Writes number_pos.xml in the WaitingForAssignment state. The client lists it under the
        /// key number|pos, for example A1001|1.
        /// </summary>
        internal void AddOrder(string number, int pos, string plate) => File.WriteAllText(Path.Combine(folder, "orders", $"{number}_{pos}.xml"),
            $"<Order><Number>{number}</Number><Pos>{pos}</Pos><OrderState>WaitingForAssignment</OrderState><CustomerFirstName>Anna</CustomerFirstName>" +
            $"<CustomerLastName>Schmidt</CustomerLastName><VehicleLicensePlate>{plate}</VehicleLicensePlate><VehicleManufacturer>Volkswagen</VehicleManufacturer>" +
            "<VehicleModel>Golf</VehicleModel><VehicleKbaNumber>0603 ABC</VehicleKbaNumber><VehicleMileage>45200</VehicleMileage></Order>");

        /// <summary>
        /// Loads the file from disk each time, so assertions see what the client last saved.
        /// </summary>
        internal XElement OrderFile(string number, int pos) => XElement.Load(Path.Combine(folder, "orders", $"{number}_{pos}.xml"));
    }

    /// <summary>
    /// The orders client on the ASA network stand-in.
    /// </summary>
    public class OrdersClientTests : NetworkFolderTest
    {
        internal readonly ASANetworkOrdersClient Client;

        public OrdersClientTests()
        {
            Client = new ASANetworkOrdersClient(new AwnOrderClient(), CultureInfo.GetCultureInfo("en-GB"));
            Client.Connect();
        }

        public override void Dispose()
        {
            // Disconnect runs before base.Dispose, which deletes the folder the client works in.
            Client.Disconnect();
            base.Dispose();
        }

        [Fact]
        public void TakenOrderIsListedOnlyForItsStationAndSavedInTheMap()
        {
            // Before any take, both waiting orders are offered to a station.
            Assert.Equal(new[] { "A1001|1", "A1002|1" }, Client.GetOrders("AKCAT123456").Select(o => o.Id).OrderBy(id => id));

            Assert.True(Client.TakeOrder("A1001|1", "AKCAT123456").IsOrderTaken);
            Assert.Equal("Activated", OrderFile("A1001", 1).Element("OrderState").Value);
            Assert.Equal("TEST", OrderFile("A1001", 1).Element("OrderRealDLoc").Value);
            // Each map line is the order key and then the serial, separated by a comma.
            Assert.Equal("A1001|1,AKCAT123456", File.ReadAllText(Path.Combine(DataFolder, "orders_map")).Trim());
            Assert.True(Client.HasActiveOrders);

            var forTaker = Client.GetOrders("AKCAT123456").Single(o => o.Id == "A1001|1");
            Assert.Equal("AKCAT123456", forTaker.ACKSN);
            // A taken order is hidden from other stations, and they cannot take it.
            Assert.DoesNotContain(Client.GetOrders("AKDAT654321"), o => o.Id == "A1001|1");
            Assert.False(Client.TakeOrder("A1001|1", "AKDAT654321").IsOrderTaken);
            // An unknown key is refused through the result, while a key with no separator throws.
            Assert.False(Client.TakeOrder("Z9|1", "AKCAT123456").IsOrderTaken);
            // An order key needs its pos after the separator.
            Assert.Throws<ArgumentException>(() => Client.TakeOrder("1001", "AKCAT123456"));

            // Activated by another workplace: not in this map, refused for its state. The stand-in's
            // folder watch takes its first look a second after connecting.
            System.Threading.Thread.Sleep(1100);
            AddOrder("A1003", 1, "K-LM 5");
            var activated = OrderFile("A1003", 1);
            activated.Element("OrderState").Value = "Activated";
            activated.Element("OrderState").AddAfterSelf(new XElement("OrderRealDLoc", "BAY9"));
            activated.Save(Path.Combine(folder, "orders", "A1003_1.xml"));
            FakeKonfortConnection.WaitFor(() => Client.awnOrderClient.OrderList.Count() == 3);
            // The refusal comes from the Activated state, because the map holds no entry for this
            // order.
            Assert.Equal("Order is in the wrong state 'Activated'.", Client.TakeOrder("A1003|1", "AKCAT123456").Reason);
        }

        [Fact]
        public void FinishedOrderGetsItsReportAndLeavesTheMap()
        {
            // German report country and language, restored by Dispose. The report attributes below
            // read GERMAN.
            ASALocalizationHelper.SetASAReportCountry(new RegionInfo("DE"));
            ASALocalizationHelper.SetASAReportLanguage(new CultureInfo("de-DE"));
            Client.TakeOrder("A1001|1", "AKCAT123456");
            var station = new FakeKonfortConnection();
            // Initialized but never started, so the fake station only answers the commands
            // Initialize sends.
            var device = new KonfortDevice(station, 60000);
            device.Initialize();
            var report = new KonfortOrderReportFile { Date = new DateTime(2026, 3, 14, 9, 13, 0), RefrigerantType = "R1234YF", LoadedRefrigerantQuantity = 650, VacuumDuration = TimeSpan.FromMinutes(20), Operator = "Luca" };

            // FinishOrder writes the report file, marks the order Finished with the report's path,
            // and drops the station's working order.
            Client.FinishOrder("A1001|1", device, report);

            // The report name is ASA_OrderReport_, then the order number and pos joined by an
            // underscore, then the station serial.
            var reportFile = Path.Combine(folder, "OrdersReports", "ASA_OrderReport_A1001_1_AKCAT123456.xml");
            // The byte order mark is trimmed before the text is parsed.
            var xml = XElement.Parse(File.ReadAllText(reportFile).Trim('\uFEFF'));
            Assert.Equal("GERMAN", (string)xml.Attribute("country"));
            Assert.Equal("GERMAN", (string)xml.Attribute("language"));
            Assert.Equal("M-AS 1234", xml.Element("Vehicle").Element("LicensePlate").Value);
            // KBA2 is the part of VehicleKbaNumber before the space, so 0603 ABC gives 0603.
            Assert.Equal("0603", xml.Element("Vehicle").Element("KBA2").Value);
            Assert.Equal("R1234YF", xml.Element("Service").Element("Refrigerant").Element("Value").Value);
            // A loaded quantity of 650 shows as 0.65, one thousandth of the report's number.
            Assert.Equal("0.65", xml.Element("Refilling").Elements("Item").First().Element("Value").Value);
            // Twenty minutes of vacuum shows as 00:20:00.
            Assert.Equal("00:20:00", xml.Element("Vacuum").Elements("Item").Last().Element("Value").Value);
            Assert.Equal("Finished", OrderFile("A1001", 1).Element("OrderState").Value);
            Assert.Equal(Path.GetFullPath(reportFile), OrderFile("A1001", 1).Element("ReportFile").Value);
            Assert.False(Client.HasWorkingOrder("AKCAT123456"));
        }

        [Fact]
        public void ScannedStationTakesAndFinishesAnOrder()
        {
            ASALocalizationHelper.SetASAReportCountry(new RegionInfo("DE"));
            ASALocalizationHelper.SetASAReportLanguage(new CultureInfo("de-DE"));
            // The using block disposes the station process at the end, even if an assertion fails.
            using (var station = new StationProcess("AKCAT123456"))
            {
                var scanner = new KonfortScanner();
                KonfortDevice found = null;
                scanner.KonfortFound += device => found = device;
                scanner.Start();
                FakeKonfortConnection.WaitFor(() => found != null);
                Assert.Equal("K720", found.Model.Trim());
                // The scanner caches the device it raised KonfortFound for, keyed by serial
                // number.
                Assert.Same(found, scanner.GetCachedDevice("AKCAT123456"));

                // Joined as the main window joins a found station to the orders client.
                found.GetOrders += serialNumber => Client.GetOrders(serialNumber);
                found.TakeOrder += (key, serialNumber) => Client.TakeOrder(key, serialNumber);
                found.OrderCompleted += (key, report) => Client.FinishOrder(key, found, report);
                found.Start();
                // The station reports two orders, one for each waiting file.
                FakeKonfortConnection.WaitFor(() => station.HasSaid("order list received (ORD_GET_LIST ): 2 orders"));

                station.Operate("take 1");
                FakeKonfortConnection.WaitFor(() => found.State == KonfortState.PROCESSING_ORDER && station.HasSaid("order taken"));
                Assert.Equal("A1001|1", (string)found.WorkingOrderKey);

                // A relative path, so the file lands in the temporary working folder and is
                // deleted with it.
                File.WriteAllText("report.txt", "DATE,14/03/26;TIME,09:13;R_PS_RC_PRN,650;R_VA_VU,35;R_TE_VU,20;R_REF_T,R1234YF;");
                station.Operate("finish report.txt");
                // After the finish is handled, the device is IDLE again and the station is back to
                // asking for the list.
                FakeKonfortConnection.WaitFor(() => found.State == KonfortState.IDLE && station.HasSaid("request ORD_GET_LIST"));
                Assert.Equal("Finished", OrderFile("A1001", 1).Element("OrderState").Value);
                Assert.True(File.Exists(Path.Combine(folder, "OrdersReports", "ASA_OrderReport_A1001_1_AKCAT123456.xml")));
                found.Dispose();
                scanner.Stop();
            }
        }

        [Fact]
        public void OrderInProgressAtRestartIsAbortedAfterFailedResumes()
        {
            // Two stations each take one order, and the client stops with both orders still in
            // orders_map.
            Client.TakeOrder("A1001|1", "AKDAT654321");
            Client.TakeOrder("A1002|1", "AKCAT123456");
            Client.Disconnect();

            var restarted = new ASANetworkOrdersClient(new AwnOrderClient(), CultureInfo.GetCultureInfo("en-GB"));
            int tries = 0;
            // The stations take their orders back when the network reports them at the start, then
            // are lost: both orders, queued from the map, fail their resumes in every pass.
            restarted.ResumeOrder += (key, serialNumber) => { Assert.Equal(key == "A1001|1" ? "AKDAT654321" : "AKCAT123456", serialNumber); return ++tries <= 2; };
            restarted.Connect();
            // The first order's abort does not end the pass: the second is aborted too. The
            // assignment leaves the map after the abort is written, so the file is read whole.
            FakeKonfortConnection.WaitFor(() => !restarted.HasWorkingOrder("AKCAT123456") && !restarted.HasWorkingOrder("AKDAT654321"));
            Assert.Equal("Interrupted", OrderFile("A1001", 1).Element("OrderState").Value);
            Assert.Equal("Interrupted", OrderFile("A1002", 1).Element("OrderState").Value);
            // At least ten resume calls in total, across passes, before both orders are aborted.
            Assert.True(tries >= 10);
            restarted.Disconnect();
        }

        [Fact]
        public void DischargedOrderIsInterruptedWithTheAbortMessage()
        {
            Client.TakeOrder("A1002|1", "AKCAT123456");
            // A discharge marks the order Interrupted with the abort message and clears both the
            // station's working order and the client's active orders.
            Client.DischargeOrder("A1002|1");
            Assert.Equal("Interrupted", OrderFile("A1002", 1).Element("OrderState").Value);
            Assert.Equal(Resources.OPERATION_ABORTED_MESSAGE, OrderFile("A1002", 1).Element("Message").Value);
            Assert.False(Client.HasWorkingOrder("AKCAT123456"));
            Assert.False(Client.HasActiveOrders);
        }
    }
}
