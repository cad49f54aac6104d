// Stand-in for a Konfort A/C service station, which is a device. It serves the project's own
// station side (KonfortChannelServerSocket with KonfortSerializerServer) on port 50697, announces
// itself by mDNS on the loopback interface only (service _sc609._tcp, instance = serial number,
// TXT 147-KonfortAPP) and answers every command as a station would. Typed commands, one a line,
// play the operator: list, take N, finish REPORT_FILE, discharge, status, quit. Its request and
// order are kept in SERIAL.state in the current folder, so a restarted station goes on with them.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Jalvefen.Windows.Konfort.ChannelSocket;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Models;
using Jalvefen.Windows.Konfort.Serializer;
using Tmds.MDns;

namespace KonfortStation
{
    public class Station
    {
        public const int Port = 50697;
        public const string ServiceType = "_sc609._tcp";

        private readonly object stateLock = new object();
        private readonly IPAddress address;
        private KonfortChannelServerSocket server;
        private Socket mdns;

        public Station(string serialNumber, IPAddress address)
        {
            SerialNumber = serialNumber;
            this.address = address;
            var state = File.Exists(StateFile) ? File.ReadAllLines(StateFile) : new string[0];
            if (state.Length == 2 && Enum.TryParse(state[0], out KonfortRequestType saved))
            {
                Request = saved;
                OrderId = state[1];
            }
        }

        public string SerialNumber { get; }
        public KonfortRequestType Request { get; private set; } = KonfortRequestType.ORD_GET_LIST;
        public string OrderId { get; private set; } = "";
        public UpdateOrderListFile LastList { get; private set; }
        public KonfortOrderReportFile Report { get; private set; }
        public event Action<string> Said;

        private string StateFile => SerialNumber + ".state";

        public static void Main(string[] args)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: KonfortStation SERIAL_NUMBER [LISTEN_ADDRESS (loopback, default 127.0.0.1)]");
                return;
            }
            var station = new Station(args[0], args.Length > 1 ? IPAddress.Parse(args[1]) : IPAddress.Loopback);
            station.Said += Console.WriteLine;
            station.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit") Environment.Exit(0);
                station.Operate(line);
            }
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            if (!IPAddress.IsLoopback(address)) throw new ArgumentException("The station stand-in listens on loopback addresses only.");
            server = new KonfortChannelServerSocket(Port, new KonfortSerializerServer(), address);
            server.ReplyReceived += (sender, command, type) => Answer(command);
            server.ChannelConnected += sender => Say("program connected");
            server.Connect();
            mdns = MDnsWire.OpenLoopbackSocket();
            new Thread(AnswerQueries) { IsBackground = true }.Start();
            Announce();
            Say($"station {SerialNumber} listening on {address}:{Port}, request {Request} {OrderId}");
        }

        private byte[] Announcement => MDnsWire.BuildAnnouncement(SerialNumber, ServiceType, SerialNumber, Port, new[] { "147-KonfortAPP" }, address);

        public void Announce() => MDnsWire.Send(mdns, Announcement);

        private void AnswerQueries()
        {
            var buffer = new byte[9000];
            while (true)
            {
                int length = mdns.Receive(buffer);
                if (MDnsWire.IsQueryFor(buffer, length, ServiceType)) Announce();
            }
        }

        /// <summary>The operator's typed command.</summary>
        public void Operate(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            var orders = LastList?.Orders?.ToList();
            switch (words.FirstOrDefault())
            {
                case "list":
                    if (orders == null) Say("no order list received yet");
                    else for (int i = 0; i < orders.Count; i++) Say($"{i + 1}: {orders[i].Id} {orders[i].Plate} {orders[i].CustomerName} {orders[i].CustomerSurname} {orders[i].VehicleBrand} {orders[i].VehicleModel} {orders[i].ACKSN}");
                    break;
                case "take" when words.Length == 2 && int.TryParse(words[1], out int n) && orders != null && n >= 1 && n <= orders.Count:
                    SetRequest(KonfortRequestType.ORD_TAKE, orders[n - 1].Id);
                    break;
                case "finish" when words.Length == 2 && Request == KonfortRequestType.ORD_PROGRESS:
                    var report = new KonfortOrderReportFile();
                    report.Deserialize(File.ReadAllText(words[1]));
                    lock (stateLock) Report = report;
                    SetRequest(KonfortRequestType.ORD_FINISH, OrderId);
                    break;
                case "discharge" when Request == KonfortRequestType.ORD_PROGRESS:
                    SetRequest(KonfortRequestType.ORD_DISCHARGE, OrderId);
                    break;
                case "status":
                    Say($"request {Request} {OrderId}");
                    break;
                default:
                    Say("commands: list | take N | finish REPORT_FILE (while in progress) | discharge (while in progress) | status | quit");
                    break;
            }
        }

        private void SetRequest(KonfortRequestType request, string orderId)
        {
            lock (stateLock)
            {
                Request = request;
                OrderId = orderId ?? "";
                File.WriteAllLines(StateFile, new[] { Request.ToString(), OrderId });
            }
            Say($"request {Request} {OrderId}");
        }

        private void Answer(KonfortCommand command)
        {
            switch (command)
            {
                case KCConnection _:
                    server.SendCommand(new ReplyKCConnection(0, 1));
                    break;
                case KCGetSerialNumber _:
                    server.SendCommand(new ReplyKCGetSerialNumber(0, SerialNumber));
                    break;
                case KCGetVersion _:
                    server.SendCommand(new ReplyKCGetVersion(0, 2, 14, 0, 'K', 'F', 'T'));
                    break;
                case KCGetStatus _:
                    lock (stateLock) server.SendCommand(new ReplyKCGetStatus(0, Request, OrderId));
                    break;
                case KCUpdateFile update:
                    if (update.FileUpdate is UpdateOrderListFile list) Received(list);
                    server.SendCommand(new ReplyKCUpdateFile(update.FileID, 0));
                    break;
                case KCRappFileDownload download:
                    lock (stateLock)
                    {
                        server.SendCommand(Report == null
                            ? new ReplyKCRappFileDownload(1, null, download.FileID)
                            : new ReplyKCRappFileDownload(0, Report, download.FileID) { BlockID = download.BlockID });
                    }
                    break;
                case KCClearAsaReportData _:
                    lock (stateLock) Report = null;
                    Say("report cleared");
                    server.SendCommand(new ReplyKCClearAsaReportData(0));
                    break;
                case KCWAlarm alarm:
                    Say($"alarm {alarm.MessageType}");
                    server.SendCommand(new ReplyKCWAlarm(0));
                    break;
            }
        }

        /// <summary>
        /// A list answers the station's request: a take moves on to processing when the list shows
        /// the order taken by this serial, any other answer brings the station back to the list.
        /// </summary>
        private void Received(UpdateOrderListFile list)
        {
            LastList = list;
            Say($"order list received ({list.RequestType} {list.OrderId}): {list.Orders.Count()} orders");
            var answered = list.RequestType == Request && list.OrderId == OrderId;
            var dropped = list.RequestType == KonfortRequestType.ORD_GET_LIST && OrderId != "" && list.OrderId == OrderId;
            if (Request == KonfortRequestType.ORD_TAKE && answered)
            {
                var taken = list.Orders.Any(o => o.Id == OrderId && o.ACKSN == SerialNumber);
                if (taken) SetRequest(KonfortRequestType.ORD_PROGRESS, OrderId);
                else SetRequest(KonfortRequestType.ORD_GET_LIST, "");
                Say(taken ? "order taken" : "order refused");
            }
            else if ((answered && Request != KonfortRequestType.ORD_GET_LIST && Request != KonfortRequestType.ORD_PROGRESS) || dropped)
            {
                lock (stateLock) Report = null;
                SetRequest(KonfortRequestType.ORD_GET_LIST, "");
            }
        }

        private void Say(string text) => Said?.Invoke(text);
    }
}
