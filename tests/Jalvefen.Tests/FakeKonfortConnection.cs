/*
 * Stands in for a station connection in the device tests. Send answers each command type with a
 * fixed reply and queues every command except status polls into Sent, where Next<T> reads them in
 * order and skips other types. Status is what each poll returns. An order list sent for the
 * request that Status currently shows replaces Status with StatusAfterList, so a test sets
 * StatusAfterList first and then Status to move the station one step. WaitFor polls a condition
 * for tests that watch state changed on another thread.
 */
using System.Collections.Concurrent;
using System.Threading;
using Jalvefen.Windows.ASANetwork.Delegates;
using Jalvefen.Windows.ASANetwork.Enums;
using Jalvefen.Windows.ASANetwork.Interfaces;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jalvefen.Tests
{
    /// <summary>A station connection double: answers each command and records what it was sent.</summary>
    internal class FakeKonfortConnection : IKonfortConnection
    {
        /// <summary>
        /// Blocking, so Next&lt;T&gt; on the test thread can wait for commands the device sends
        /// from another thread. Taken items are removed, so a command skipped by Next cannot be
        /// read again.
        /// </summary>
        public BlockingCollection<KonfortCommand> Sent { get; } = new BlockingCollection<KonfortCommand>();
        public string SerialNumber { get; set; } = "AKCAT123456";
        public ReplyKCGetStatus Status { get; set; } = new ReplyKCGetStatus(0, KonfortRequestType.ORD_GET_LIST, "");
        /// <summary>The station's request once it has got an order list, as a station moves on.</summary>
        public ReplyKCGetStatus StatusAfterList { get; set; } = new ReplyKCGetStatus(0, KonfortRequestType.ORD_GET_LIST, "");
        public KonfortOrderReportFile Report { get; set; } = new KonfortOrderReportFile();

        public event KonfortConnectionClosedEventHandler ConnectionClosed;
        public event KonfortConnectionErrorEventHandler ConnectionError;

        public KonfortConnectionState State { get; set; } = KonfortConnectionState.CONNECTED;

        public bool Open() => State == KonfortConnectionState.CONNECTED;

        public void Close() => ConnectionClosed?.Invoke();

        public void Fail() => ConnectionError?.Invoke();

        public KonfortReply Send(KonfortCommand command)
        {
            // Polls are left out so that Sent holds only the commands the tests look for.
            if (!(command is KCGetStatus)) Sent.Add(command);
            switch (command)
            {
                case KCConnection _: return new ReplyKCConnection(0, 1);
                case KCGetSerialNumber _: return new ReplyKCGetSerialNumber(0, SerialNumber);
                case KCGetVersion _: return new ReplyKCGetVersion(0, 2, 14, 3, 'A', 'B', 'C');
                case KCGetStatus _: return Status;
                case KCUpdateFile update:
                    // Only the list that answers the station's current request moves it on.
                    if (((UpdateOrderListFile)update.FileUpdate).RequestType == Status.KonfortRequestType) Status = StatusAfterList;
                    return new ReplyKCUpdateFile(update.FileID, 0);
                case KCRappFileDownload download: return new ReplyKCRappFileDownload(0, Report, download.FileID);
                case KCClearAsaReportData _: return new ReplyKCClearAsaReportData(0);
                // Any other command, such as an alarm, gets a plain reply with result 0.
                default: return new ReplyKCWAlarm(0);
            }
        }

        /// <summary>The next command of the given type sent after the status polls.</summary>
        public T Next<T>() where T : KonfortCommand
        {
            // Each wait lasts up to ten seconds for the next command. Commands of other types are
            // taken and dropped, so the loop ends in failure only when ten seconds pass with
            // nothing sent.
            while (Sent.TryTake(out var command, 10000))
            {
                if (command is T found) return found;
            }
            Assert.Fail($"No {typeof(T).Name} was sent.");
            return null;
        }

        public static void WaitFor(System.Func<bool> condition)
        {
            // Up to 600 checks 50 ms apart, about 30 seconds, then one last check that fails the
            // test if the condition still does not hold.
            for (int i = 0; i < 600 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }
    }
}
