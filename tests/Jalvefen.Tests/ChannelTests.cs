using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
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
            private readonly BlockingCollection<object> items = new BlockingCollection<object>();

            public Events(KonfortChannelClient channel)
            {
                channel.ReplyReceived += (s, reply, type) => items.Add(reply);
                channel.ChannelErrorConnection += (s, error) => items.Add(error);
            }

            public T Next<T>()
            {
                Assert.True(items.TryTake(out var item, 10000), $"No {typeof(T).Name} arrived.");
                return Assert.IsType<T>(item);
            }
        }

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
            server.ReplyReceived += (s, command, type) =>
            {
                if (command is KCConnection) server.SendCommand(new ReplyKCConnection(0, 0x21));
                if (command is KCUpdateFile update) server.SendCommand(new ReplyKCUpdateFile(update.FileID, 0));
                if (command is KCRappFileDownload download)
                    server.SendCommand(new ReplyKCRappFileDownload(0, Report(), download.FileID) { BlockID = download.BlockID });
            };
            server.Connect();

            var client = new KonfortChannelClientSocket(port, IPAddress.Loopback, new KonfortSerializer());
            var atClient = new Events(client);
            client.Connect();

            client.SendCommand(new KCConnection(CONN_ACTION.CONNECT, PRM_TYPE.PRM_WRITE));
            Assert.Equal(PRM_TYPE.PRM_WRITE, atServer.Next<KCConnection>().Permission);
            Assert.Equal(0x21, atClient.Next<ReplyKCConnection>().IDConn);

            var orders = Enumerable.Range(1, 3).Select(i => new RepairOrder($"ORD-{i}|{i}", $"AB {i}00 CD", i == 2 ? "AKCAT123456" : "", "Jürgen", "Müller", "Volkswagen", "Golf Variant")).ToList();
            var list = new UpdateOrderListFile(KonfortRequestType.ORD_TAKE, orders, "ORD-2|2");
            Assert.True(list.Serialize().Length > ChannelUtils.MAXBLOCKSIZE);
            client.SendCommand(new KCUpdateFile(list, WFILE_UPDATE_ID.WFILE_FILE_ASA_REPORT));
            KCUpdateFile lastBlock;
            while ((lastBlock = atServer.Next<KCUpdateFile>()).FileUpdate == null) { }
            var received = Assert.IsType<UpdateOrderListFile>(lastBlock.FileUpdate);
            Assert.Equal(KonfortRequestType.ORD_TAKE, received.RequestType);
            Assert.Equal("ORD-2|2", received.OrderId);
            Assert.Equal(orders, received.Orders);
            Assert.True(atClient.Next<ReplyKCUpdateFile>().ResultOk);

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
            var client = new KonfortChannelClientSocket(50712, IPAddress.Loopback, new KonfortSerializer());
            var events = new Events(client);
            client.Connect();
            Assert.NotEmpty(events.Next<string>());
        }

        [Fact]
        public void PipeClientAndServerExchangeAConnection()
        {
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
