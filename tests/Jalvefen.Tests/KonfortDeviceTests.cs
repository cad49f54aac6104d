/*
 * Tests KonfortDevice against the fake station connection, and KonfortConnection against a
 * scripted channel. StartedDevice builds an initialized device on the shared fake, wires its order
 * events to the fixed orders array and to fields the tests check, and can start polling. The tests
 * then change the fake's Status and StatusAfterList to move the station through its requests, and
 * they read the commands the device sends. NextList skips order lists sent for other requests, so
 * a test can wait for the list it cares about.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalvefen.Windows.ASANetwork;
using Jalvefen.Windows.ASANetwork.Enums;
using Jalvefen.Windows.ASANetwork.Exceptions;
using Jalvefen.Windows.ASANetwork.Models;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Models;
using Xunit;

namespace Jalvefen.Tests
{
    public class KonfortDeviceTests
    {
        /// <summary>
        /// A success reply (result 0) for the given request. The default order key matches the
        /// single entry in orders.
        /// </summary>
        private static ReplyKCGetStatus Status(KonfortRequestType request, string orderId = "A1|1") => new ReplyKCGetStatus(0, request, orderId);

        private readonly FakeKonfortConnection station = new FakeKonfortConnection();
        private readonly RepairOrder[] orders = { new RepairOrder("A1|1", "M-AS 1234", "Anna", "Schmidt", "Volkswagen", "Golf") };
        /// <summary>
        /// Set by the device's OrderCompleted and DischargeOrder handlers, so they stay null until
        /// those events fire.
        /// </summary>
        private OrderKey completedOrder, dischargedOrder;
        private KonfortOrderReportFile completedReport;

        /// <summary>
        /// takeAllowed sets the answer every TakeOrder call gets. With start false the device is
        /// initialized but not started, for tests that drive it by hand.
        /// </summary>
        private KonfortDevice StartedDevice(bool takeAllowed = true, bool start = true)
        {
            var device = new KonfortDevice(station, 50);
            device.Initialize();
            device.GetOrders += serialNumber => orders;
            device.TakeOrder += (key, serialNumber) => new TakeOrderResult { IsOrderTaken = takeAllowed, SerialNumber = serialNumber };
            device.OrderCompleted += (key, report) => { completedOrder = key; completedReport = report; };
            device.DischargeOrder += key => dischargedOrder = key;
            if (start) device.Start();
            return device;
        }

        private UpdateOrderListFile NextList(KonfortRequestType request)
        {
            // Reads up to 100 update files, each wait lasting at most ten seconds through Next,
            // before the test fails.
            for (int i = 0; i < 100; i++)
            {
                var list = (UpdateOrderListFile)station.Next<KCUpdateFile>().FileUpdate;
                if (list.RequestType == request) return list;
            }
            Assert.Fail($"No {request} list was sent.");
            return null;
        }

        [Fact]
        public void InitializeReadsSerialModelAndFirmware()
        {
            var device = new KonfortDevice(station, 50);
            device.Initialize();
            // Initialize must open with a connect command. The fake's version reply of 2, 14, 3
            // shows up here as firmware 2.14.
            Assert.Equal(CONN_ACTION.CONNECT, station.Next<KCConnection>().Action);
            Assert.Equal(KonfortState.CONNECTED, device.State);
            Assert.Equal("K720", device.Model.Trim());
            Assert.Equal("2.14", device.FirmwareVersion);

            // A type letter the serial pattern accepts but no model name is known for.
            var settings = Jalvefen.Windows.ASANetwork.Properties.Settings.Default;
            // The shared settings object is changed in place and restored in finally, so later
            // tests see the full model list. The assembly attribute turns off parallel runs, so no
            // other test sees the shortened list.
            var modelNames = settings.KonfortModelNames;
            var withoutC = new System.Collections.Specialized.StringCollection();
            withoutC.AddRange(modelNames.Cast<string>().Where(m => !m.StartsWith("C,")).ToArray());
            settings["KonfortModelNames"] = withoutC;
            try
            {
                // A second device on the same fake. The serial number is unchanged and only the
                // model table lacks the entry, and Initialize leaves the device in ERROR without
                // throwing.
                var unknownType = new KonfortDevice(station, 50);
                unknownType.Initialize();
                Assert.Equal(KonfortState.ERROR, unknownType.State);
            }
            finally
            {
                settings["KonfortModelNames"] = modelNames;
            }
        }

        [Fact]
        public void ChainAnswersListTakeProgressFinishAndDischarge()
        {
            var device = StartedDevice();
            // The first poll shows ORD_GET_LIST, so the device answers with what its GetOrders
            // handler returned.
            Assert.Equal(orders, NextList(KonfortRequestType.ORD_GET_LIST).Orders);

            // StatusAfterList is set before Status. Once the take list is sent, the station moves
            // on to ORD_PROGRESS instead of returning to the list request.
            station.StatusAfterList = Status(KonfortRequestType.ORD_PROGRESS);
            station.Status = Status(KonfortRequestType.ORD_TAKE);
            // The take list carries the order key from the status reply.
            Assert.Equal("A1|1", NextList(KonfortRequestType.ORD_TAKE).OrderId);
            FakeKonfortConnection.WaitFor(() => device.State == KonfortState.PROCESSING_ORDER);
            Assert.Equal("A1|1", (string)device.WorkingOrderKey);

            // After the finish, the station goes back to asking for the list with an empty order
            // key.
            station.StatusAfterList = Status(KonfortRequestType.ORD_GET_LIST, "");
            station.Report = new KonfortOrderReportFile { RefrigerantType = "R1234YF", LoadedRefrigerantQuantity = 650 };
            station.Status = Status(KonfortRequestType.ORD_FINISH);
            // Finishing reads the station's report and then clears it. Both commands appear in
            // Sent in that order.
            Assert.Equal(RAPP_FILE_ID.RAPP_FILE_ASA_REPORT, station.Next<KCRappFileDownload>().FileID);
            station.Next<KCClearAsaReportData>();
            // The handler and the state change both happen off the test thread, so the test waits
            // until both are visible.
            FakeKonfortConnection.WaitFor(() => device.State == KonfortState.IDLE && completedOrder != null);
            Assert.Equal("A1|1", (string)completedOrder);
            // The same instance: the report reaches OrderCompleted just as the fake returned it.
            Assert.Same(station.Report, completedReport);
            Assert.Null(device.WorkingOrderKey);

            // A second take of the same order, this time ended by a discharge request instead of a
            // finish.
            station.StatusAfterList = Status(KonfortRequestType.ORD_PROGRESS);
            station.Status = Status(KonfortRequestType.ORD_TAKE);
            FakeKonfortConnection.WaitFor(() => device.State == KonfortState.PROCESSING_ORDER);
            station.StatusAfterList = Status(KonfortRequestType.ORD_GET_LIST, "");
            station.Status = Status(KonfortRequestType.ORD_DISCHARGE);
            // A discharge is answered with an order list for that request. That list returns the
            // station to the list request.
            NextList(KonfortRequestType.ORD_DISCHARGE);
            FakeKonfortConnection.WaitFor(() => device.State == KonfortState.IDLE);
            Assert.Equal("A1|1", (string)dischargedOrder);
            device.Dispose();
        }

        [Fact]
        public void RefusedTakeLeavesTheStationIdle()
        {
            // With takeAllowed false the TakeOrder handler refuses, so the device never reaches
            // PROCESSING_ORDER and holds no working order.
            var device = StartedDevice(takeAllowed: false);
            station.Status = Status(KonfortRequestType.ORD_TAKE);
            NextList(KonfortRequestType.ORD_TAKE);
            FakeKonfortConnection.WaitFor(() => device.State == KonfortState.IDLE);
            Assert.Null(device.WorkingOrderKey);
            device.Dispose();
        }

        [Fact]
        public void PollingGoesOnWhenAnOrderCannotBeResumed()
        {
            var device = StartedDevice(takeAllowed: false, start: false);
            station.Status = Status(KonfortRequestType.ORD_TAKE);
            // Called before Start. The refused resume leaves the device IDLE at once, and the list
            // sent afterwards shows that polling runs even though Start was never called.
            device.ResumeOrder("A1|1");
            Assert.Equal(KonfortState.IDLE, device.State);
            station.Status = Status(KonfortRequestType.ORD_GET_LIST, "");
            NextList(KonfortRequestType.ORD_GET_LIST);
            device.Dispose();
        }

        /// <summary>A channel whose replies the test gives, late or not at all.</summary>
        private class ScriptedChannel : KonfortChannelClient
        {
            /// <summary>
            /// The default sends no answer, so a send waits for a reply that never comes.
            /// </summary>
            public Func<KonfortCommand, KonfortReply> Answer = command => null;
            public override void Connect() => OnChannelConnected(this);
            public override void Disconnect() => OnChannelDisConnected(this);
            public override void SendCommand(KonfortCommand command)
            {
                var reply = Answer(command);
                // Replies arrive 50 ms later on another thread, so Send has to wait for them.
                if (reply != null) Task.Run(() => { Thread.Sleep(50); Raise(reply); });
            }
            /// <summary>
            /// Tests can also call Raise directly to push a reply that no command asked for.
            /// </summary>
            public void Raise(KonfortReply reply) => OnReplyReceived(this, reply, reply.AbstractCommand);
            public void Fail(string error) => OnChannelErrorConnection(this, error);
        }

        [Fact]
        public void ConnectionSendReturnsOnlyItsOwnReply()
        {
            var channel = new ScriptedChannel();
            var connection = new KonfortConnection(channel);
            // A channel error before any connection is only logged.
            channel.Fail("late connect error");
            Assert.True(connection.Open());

            // An unrequested alarm reply comes first, and the next Send must not take it as its
            // own answer.
            channel.Raise(new ReplyKCWAlarm(0));
            channel.Answer = command => new ReplyKCGetSerialNumber(0, "AKCAT123456");
            Assert.IsType<ReplyKCGetSerialNumber>(connection.Send(new KCGetSerialNumber()));

            channel.Answer = command => null;
            // With no reply at all, Send gives up and throws SendCommandException.
            Assert.Throws<SendCommandException>(() => connection.Send(new KCGetStatus()));

            // A channel error while a send is waiting fails that send and leaves the connection
            // FAULTED. This differs from the error raised before Open, which was only logged.
            channel.Answer = command => { channel.Fail("connection lost"); return null; };
            Assert.Throws<SendCommandException>(() => connection.Send(new KCGetStatus()));
            Assert.Equal(KonfortConnectionState.FAULTED, connection.State);
        }

        [Fact]
        public void ThirdFailedPollMarksTheStationInError()
        {
            var device = StartedDevice();
            // Result 1 makes every poll fail, and the device ends in ERROR after repeated
            // failures.
            station.Status = new ReplyKCGetStatus(1, KonfortRequestType.None, "");
            FakeKonfortConnection.WaitFor(() => device.State == KonfortState.ERROR);
            device.Dispose();
        }
    }
}
