/*
 * Drives the Konfort channels end to end on the local machine: a socket server with a socket
 * client, a raw TCP station against the socket server, a named-pipe pair, and round trips of the
 * order-list and report files. Each channel test wires a server whose ReplyReceived handler
 * answers known command types with fixed replies, connects a client, and then checks both sides
 * through Events queues read in arrival order. The server channels go into Events too, so the
 * commands they receive come through the same ReplyReceived event that carries replies at the
 * client.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Jalvefen.Windows.ASANetwork.Helpers;
using Jalvefen.Windows.Konfort.ChannelSocket;
using Jalvefen.Windows.Konfort.ChannelTPipe;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Models;
using Jalvefen.Windows.Konfort.Serializer;
using Xunit;

namespace Jalvefen.Tests
{
    public class ChannelTests
    {
        /// <summary>Collects what a channel raises so a test can wait for it.</summary>
        internal class Events
        {
            /// <summary>
            /// Replies and error strings share one queue in arrival order, so Next&lt;T&gt; fails
            /// when the next item is of another type even if a T comes later; a test has to take
            /// off whatever it does not check.
            /// </summary>
            private readonly BlockingCollection<object> items = new BlockingCollection<object>();

            public Events(KonfortChannelClient channel)
            {
                channel.ReplyReceived += (s, reply, type) => items.Add(reply);
                channel.ChannelErrorConnection += (s, error) => items.Add(error);
            }

            public T Next<T>()
            {
                // Waits at most 10000 ms, so a missing event fails the test instead of hanging it.
                Assert.True(items.TryTake(out var item, 10000), $"No {typeof(T).Name} arrived.");
                return Assert.IsAssignableFrom<T>(item);
            }
        }

        /// <summary>
        /// Builds a new report with the same values on each call, so tests can compare a
        /// deserialized copy with Report() by equality.
        /// </summary>
        private static KonfortOrderReportFile Report() => new KonfortOrderReportFile
        {
            Date = new DateTime(2026, 3, 14, 9, 13, 0),
            LoadedRefrigerantQuantity = 650250, LoadedOilQuantity = 15500, RecoveredRefrigerantQuantity = 480125,
            RecoveredOilQuantity = 8250, PressureAfterVacuum = 35000, VacuumDuration = TimeSpan.FromMinutes(20),
            LoadedUVTrackerQuantity = 5125, RefrigerantType = "R1234YF",
        };

        [Fact]
        public void SocketClientAndServerExchangeCommandsListsAndReports()
        {
            const int port = 50711;
            var server = new KonfortChannelServerSocket(port, new KonfortSerializerServer(), IPAddress.Loopback);
            var atServer = new Events(server);
            // The server answers from its own event: each command type listed gets one fixed
            // reply, and any other type gets none.
            server.ReplyReceived += (s, command, type) =>
            {
                if (command is KCConnection) server.SendCommand(new ReplyKCConnection(0, 0x21));
                if (command is KCUpdateFile update) server.SendCommand(new ReplyKCUpdateFile(update.FileID, 0));
                if (command is KCGetSerialNumber) server.SendCommand(new ReplyKCGetSerialNumber(0, "AKCAT123456"));
                if (command is KCGetVersion) server.SendCommand(new ReplyKCGetVersion(0, 2, 14, 3, 'A', 'B', 'C'));
                if (command is KCRappFileDownload download)
                    server.SendCommand(new ReplyKCRappFileDownload(0, Report(), download.FileID) { BlockID = download.BlockID });
            };
            // The server has to be listening before the client connects; with no listener the
            // client raises a connection error, as the next test shows.
            server.Connect();

            var client = new KonfortChannelClientSocket(port, IPAddress.Loopback, new KonfortSerializer());
            var atClient = new Events(client);
            client.Connect();

            client.SendCommand(new KCConnection(CONN_ACTION.CONNECT, PRM_TYPE.PRM_WRITE));
            Assert.Equal(PRM_TYPE.PRM_WRITE, atServer.Next<KCConnection>().Permission);
            Assert.Equal(0x21, atClient.Next<ReplyKCConnection>().IDConn);

            // Two commands sent together are exchanged one after the other.
            client.SendCommand(new KCGetSerialNumber());
            client.SendCommand(new KCGetVersion(TVER_TYPE.TVER_APP_USER));
            // The two replies are taken without assuming an order, and each type must appear
            // exactly once.
            var replies = new[] { atClient.Next<KonfortReply>(), atClient.Next<KonfortReply>() };
            Assert.Single(replies.OfType<ReplyKCGetSerialNumber>());
            Assert.Single(replies.OfType<ReplyKCGetVersion>());
            // These take the two commands off the server queue, so that the Next<KCUpdateFile>
            // below does not meet them first and fail.
            atServer.Next<KonfortCommand>();
            atServer.Next<KonfortCommand>();

            // Umlauts in the names, a '|' in every order ID and a serial number on the second
            // order only check that such content survives the transfer.
            var orders = Enumerable.Range(1, 3).Select(i => new RepairOrder($"ORD-{i}|{i}", $"AB {i}00 CD", i == 2 ? "AKCAT123456" : "", "Jürgen", "Müller", "Volkswagen", "Golf Variant")).ToList();
            var list = new UpdateOrderListFile(KonfortRequestType.ORD_TAKE, orders, "ORD-2|2");
            Assert.True(list.Serialize().Length > ChannelUtils.MAXBLOCKSIZE);
            client.SendCommand(new KCUpdateFile(list, WFILE_UPDATE_ID.WFILE_FILE_ASA_REPORT));
            KCUpdateFile lastBlock;
            // Server-side KCUpdateFile events are taken until one carries a FileUpdate; those with
            // null before it are skipped, and the one found is compared with what was sent.
            while ((lastBlock = atServer.Next<KCUpdateFile>()).FileUpdate == null) { }
            var received = Assert.IsType<UpdateOrderListFile>(lastBlock.FileUpdate);
            Assert.Equal(KonfortRequestType.ORD_TAKE, received.RequestType);
            Assert.Equal("ORD-2|2", received.OrderId);
            Assert.Equal(orders, received.Orders);
            Assert.True(atClient.Next<ReplyKCUpdateFile>().ResultOk);

            // The report is also longer than ChannelUtils.MAXBLOCKSIZE, so the download tested is
            // bigger than one block.
            Assert.True(Report().Serialize().Length > ChannelUtils.MAXBLOCKSIZE);
            client.SendCommand(new KCRappFileDownload(RAPP_FILE_ID.RAPP_FILE_ASA_REPORT));
            var report = atClient.Next<ReplyKCRappFileDownload>();
            Assert.Equal(Report(), report.File);
            Assert.Equal(TimeSpan.FromMinutes(20), ((KonfortOrderReportFile)report.File).VacuumDuration);

            client.Disconnect();
            server.Disconnect();
        }

        [Fact]
        public void SocketClientReportsAnUnreachableStation()
        {
            // Nothing listens on this port, so Connect raises ChannelErrorConnection with a
            // message, which Next<string> takes.
            var client = new KonfortChannelClientSocket(50712, IPAddress.Loopback, new KonfortSerializer());
            var events = new Events(client);
            client.Connect();
            Assert.NotEmpty(events.Next<string>());

            // Disconnecting a client that is not connected still releases it.
            var disconnected = false;
            client.ChannelDisconnected += sender => disconnected = true;
            client.Disconnect();
            Assert.True(disconnected);
        }

        [Fact]
        public void SocketServerReadsOnAfterABadFrameAndFreesItsPortOnDisconnect()
        {
            const int port = 50713;
            // One valid KCConnection frame is built with the client serializer and sent raw, both
            // to this server and to the second server below.
            var frame = new KonfortSerializer().serialize(new KCConnection(CONN_ACTION.CONNECT, PRM_TYPE.PRM_WRITE), 0xFF).ToArray();
            var server = new KonfortChannelServerSocket(port, new KonfortSerializerServer(), IPAddress.Loopback);
            var atServer = new Events(server);
            server.Connect();

            var station = new TcpClient("127.0.0.1", port);
            // These three bytes cannot be deserialized; the server reports the failure and goes on
            // reading the same connection, as the valid frame sent after them still arrives.
            station.Client.Send(new byte[] { 0x02, 0x00, 0x03 });
            Assert.StartsWith("Deserializzation failed", atServer.Next<string>());
            station.Client.Send(frame);
            atServer.Next<KCConnection>();
            // A client that closes is reported.
            station.Close();
            Assert.Equal("Disconnected", atServer.Next<string>());

            var disconnected = false;
            server.ChannelDisconnected += sender => disconnected = true;
            server.Disconnect();
            Assert.True(disconnected);
            // A second server on the same port receives the frame only if Disconnect released the
            // first server's listener.
            var again = new KonfortChannelServerSocket(port, new KonfortSerializerServer(), IPAddress.Loopback);
            var atAgain = new Events(again);
            again.Connect();
            new TcpClient("127.0.0.1", port).Client.Send(frame);
            atAgain.Next<KCConnection>();
            again.Disconnect();
        }

        [Fact]
        public void OrderListAndReportFilesReadBackWhateverTheirContentAndCulture()
        {
            var orders = new[] { new RepairOrder("A{1}|1", "M-AS 1234", "", "Anna", "Schmidt", "Volkswagen", "Golf") };
            var list = new UpdateOrderListFile();
            // The order ID holds braces and a '|', and the request type is None, to check that all
            // of them read back unchanged.
            list.Deserialize(new UpdateOrderListFile(KonfortRequestType.None, orders, "A{1}|1").Serialize());
            Assert.Equal(KonfortRequestType.None, list.RequestType);
            Assert.Equal("A{1}|1", list.OrderId);
            Assert.Equal(orders, list.Orders);
            // Two default files have to hash alike and compare equal, since the asserts here rely
            // on Equals.
            Assert.Equal(new UpdateOrderListFile().GetHashCode(), new UpdateOrderListFile().GetHashCode());
            Assert.Equal(new UpdateOrderListFile(), new UpdateOrderListFile());

            var culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE the decimal separator is a comma, so this checks that the report's round
            // trip does not depend on the thread's culture; the finally restores the culture for
            // whatever runs next on the thread.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var report = new KonfortOrderReportFile();
                report.Deserialize(Report().Serialize());
                Assert.Equal(Report(), report);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            TempFileWriteHelper.WriteFile("temp-file-test.txt", "written");
            Assert.Equal("written", System.IO.File.ReadAllText("temp-file-test.txt"));
            System.IO.File.Delete("temp-file-test.txt");
        }

        [Fact]
        public void PipeClientAndServerExchangeAConnection()
        {
            // The GUID keeps this pipe's name apart from any other pipe on the machine.
            var pipeName = "konfort-test-" + Guid.NewGuid().ToString("N");
            var server = new konfortChannelServerTPipe(pipeName, new KonfortSerializerServer());
            var atServer = new Events(server);
            server.ReplyReceived += (s, command, type) => server.SendCommand(new ReplyKCConnection(0, 0x21));
            server.Connect();

            var client = new KonfortChannelClientTPipe(pipeName, new KonfortSerializer());
            var atClient = new Events(client);
            client.Connect();

            client.SendCommand(new KCConnection(CONN_ACTION.CONNECT, PRM_TYPE.PRM_WRITE));
            Assert.Equal(PRM_TYPE.PRM_WRITE, atServer.Next<KCConnection>().Permission);
            Assert.Equal(0x21, atClient.Next<ReplyKCConnection>().IDConn);
            client.Disconnect();
            server.Disconnect();
        }
    }
}
