// Stand-in for the AxoNet ASA network clients (see AwnCore.cs): the order client and the history
// client read the folder of order files named in the config file and raise their events as the
// network would; the display adapters fill their DataGrid on the grid's thread.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using AxoNet.AwnClient.Interface;
using AxoNet.AwnCollection;
using AxoNet.AwnCore;
using AxoNet.AwnCore.Interfaces;

namespace AxoNet.AwnClient.Interface
{
    public class AwnClientUpdateEventArgs : EventArgs
    {
        public IAwnSend Send { get; set; }
        public IAwnOrder Order { get; set; }
    }

    public class AwnClientDeleteEventArgs : EventArgs
    {
        public IAwnSend Send { get; set; }
    }

    public delegate void AwnClientUpdateEventHandler(object sender, AwnClientUpdateEventArgs e);

    public delegate void AwnClientDeleteEventHandler(object sender, AwnClientDeleteEventArgs e);
}

namespace AxoNet.AwnClient
{
    public class AwnClientQueryEventArgs : EventArgs
    {
        public int Count { get; set; }
    }

    public delegate void AwnClientQueryEventHandler(object sender, AwnClientQueryEventArgs e);

    /// <summary>What both clients share: the config file, activation and the order folder.</summary>
    public abstract class AwnClientBase : Component, ISupportInitialize
    {
        private bool active;
        private bool initializing;
        private bool connectPending;

        protected AwnClientBase() { }

        protected AwnClientBase(IContainer container) { container.Add(this); }

        public string Address { get; set; }
        public string ConfigFile { get; set; }
        public string License { get; set; }
        public string ListSaveDir { get; set; }
        public AwnCollectionSortKey SortKey { get; set; }
        public string DLoc { get; private set; }
        protected string OrderFolder { get; private set; }

        public event EventHandler ConnectEvent;
        public event EventHandler DisconnectEvent;

        public bool Active
        {
            get { return active; }
            set
            {
                if (value == active) return;
                active = value;
                if (value)
                {
                    var config = new XmlDocument();
                    config.Load(ConfigFile);
                    DLoc = config.SelectSingleNode("//DLoc")?.InnerText ?? "";
                    var folder = config.SelectSingleNode("//OrderFolder")?.InnerText ?? "AsaNetwork";
                    OrderFolder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(ConfigFile)), folder);
                    Directory.CreateDirectory(OrderFolder);
                    Activate();
                    if (initializing) connectPending = true;
                    else Connected();
                }
                else
                {
                    Deactivate();
                    DisconnectEvent?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public void BeginInit() { initializing = true; }

        public void EndInit()
        {
            initializing = false;
            if (connectPending)
            {
                connectPending = false;
                Connected();
            }
        }

        protected abstract void Activate();

        protected abstract void Deactivate();

        protected virtual void Connected() => ConnectEvent?.Invoke(this, EventArgs.Empty);

        /// <summary>Every order file of the folder; a file being written is read again.</summary>
        protected List<AwnSend> ReadFolder()
        {
            var orders = new List<AwnSend>();
            foreach (var path in Directory.GetFiles(OrderFolder, "*.xml").OrderBy(p => p))
            {
                for (int attempt = 0; attempt < 5; attempt++)
                {
                    try
                    {
                        orders.Add(AwnSend.For(AwnOrder.Load(path), path));
                        break;
                    }
                    catch (Exception ex) when (ex is IOException || ex is InvalidOperationException)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            return orders;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Active = false;
            base.Dispose(disposing);
        }
    }

    public class AwnOrderClient : AwnClientBase
    {
        private static readonly XmlSerializer listSerializer = new XmlSerializer(typeof(List<AwnOrder>));
        private readonly object listLock = new object();
        private List<AwnSend> list = new List<AwnSend>();
        private System.Threading.Timer folderWatch;
        private string folderSignature;
        private bool crashed;
        private int selectedOrderIndex = -1;

        public AwnOrderClient() { }

        public AwnOrderClient(IContainer container) : base(container) { }

        public AwnOrderDisplayAdapter DisplayAdapter { get; set; }
        public string Filter { get; set; }
        public bool UseMultipleOrders { get; set; }
        public bool DeleteOnQuery { get; set; }
        public bool QueryOnStart { get; set; }

        public event EventHandler DataChangedEvent;
        public event AwnClientDeleteEventHandler DeletingEvent;
        public event AwnClientUpdateEventHandler TerminatingEvent;
        public event AwnClientUpdateEventHandler ResumedEvent;
        public event AwnClientUpdateEventHandler CrashedEvent;

        /// <summary>A copy of the list, so callers may enumerate it while the network changes it.</summary>
        public IList<IAwnSend> OrderList
        {
            get { lock (listLock) return list.Cast<IAwnSend>().ToList(); }
        }

        public int SelectedOrderIndex
        {
            get { return selectedOrderIndex; }
            set { lock (listLock) selectedOrderIndex = value >= 0 && value < list.Count ? value : -1; }
        }

        private string LocalListFile => Path.Combine(ListSaveDir ?? OrderFolder, "AwnOrderList.xml");

        private string RunningMarkFile => Path.Combine(ListSaveDir ?? OrderFolder, "AwnOrderClient.running");

        protected override void Activate()
        {
            crashed = File.Exists(RunningMarkFile);
            File.WriteAllText(RunningMarkFile, DLoc);
            if (File.Exists(LocalListFile))
            {
                using (var stream = File.OpenRead(LocalListFile))
                {
                    var saved = (List<AwnOrder>)listSerializer.Deserialize(stream);
                    lock (listLock) list = saved.Select(o => AwnSend.For(o)).ToList();
                }
            }
            if (QueryOnStart) QueryOrder("*", -5);
            folderWatch = new System.Threading.Timer(_ => WatchFolder(), null, 1000, 1000);
        }

        /// <summary>Orders still activated for this DLoc are resumed, or reported crashed when the last run did not close.</summary>
        protected override void Connected()
        {
            base.Connected();
            foreach (var send in OrderList.Where(s => s.Data is IAwnOrder o && o.OrderState == AwnOrderState.Activated && o.OrderRealDLoc == DLoc))
            {
                var args = new AwnClientUpdateEventArgs { Send = send, Order = (IAwnOrder)send.Data };
                (crashed ? CrashedEvent : ResumedEvent)?.Invoke(this, args);
            }
        }

        protected override void Deactivate()
        {
            folderWatch?.Dispose();
            folderWatch = null;
            SaveLocalList();
            File.Delete(RunningMarkFile);
        }

        private void WatchFolder()
        {
            try
            {
                var signature = string.Join("|", new DirectoryInfo(OrderFolder).GetFiles("*.xml").Select(f => $"{f.Name}:{f.LastWriteTimeUtc.Ticks}:{f.Length}"));
                if (folderSignature != null && signature != folderSignature) QueryOrder("*", -5);
                folderSignature = signature;
            }
            catch (IOException)
            {
            }
        }

        /// <summary>Reads the orders whose number matches the pattern ("*" for all) from the network folder.</summary>
        public void QueryOrder(string pattern, int days)
        {
            if (!Active) return;
            var found = ReadFolder().Where(s => pattern == "*" || s.Reference.Order == pattern).ToList();
            List<AwnSend> deleted;
            lock (listLock)
            {
                deleted = list.Where(old => !found.Any(s => s.Reference.Order == old.Reference.Order && s.Pos == old.Pos)).ToList();
                list = found;
                selectedOrderIndex = -1;
            }
            foreach (var send in deleted) DeletingEvent?.Invoke(this, new AwnClientDeleteEventArgs { Send = send });
            ListChanged();
        }

        public void ClearList()
        {
            lock (listLock) list = new List<AwnSend>();
            ListChanged();
        }

        public int SearchOrder(int startIndex, string order, ref int pos, bool exact)
        {
            lock (listLock)
            {
                for (int i = Math.Max(0, startIndex); i < list.Count; i++)
                {
                    if (list[i].Reference.Order == order && list[i].Pos == pos) return i;
                }
                return -1;
            }
        }

        /// <summary>The selected order is activated for this DLoc.</summary>
        public void StartOrder() => UpdateSelected(o => { o.OrderState = AwnOrderState.Activated; o.OrderRealDLoc = DLoc; }, false);

        public void FinishOrder(AwnResult result, string message, string reportFile, object data) =>
            UpdateSelected(o => { o.OrderState = AwnOrderState.Finished; o.Result = result; o.Message = message; o.ReportFile = Path.GetFullPath(reportFile); }, true);

        public void AbortOrder(AwnResult result, string message, string reportFile) =>
            UpdateSelected(o => { o.OrderState = AwnOrderState.Interrupted; o.Result = result; o.Message = message; o.ReportFile = reportFile; }, true);

        private void UpdateSelected(Action<AwnOrder> change, bool terminating)
        {
            AwnSend send;
            lock (listLock)
            {
                if (selectedOrderIndex < 0) throw new InvalidOperationException("No order is selected.");
                send = list[selectedOrderIndex];
                var order = (AwnOrder)send.Data;
                change(order);
                order.Save(send.FilePath ?? Path.Combine(OrderFolder, $"{order.Number}_{order.Pos}.xml"));
            }
            if (terminating) TerminatingEvent?.Invoke(this, new AwnClientUpdateEventArgs { Send = send, Order = (IAwnOrder)send.Data });
            ListChanged();
        }

        private void ListChanged()
        {
            SaveLocalList();
            DisplayAdapter?.Show(OrderList);
            DataChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        private void SaveLocalList()
        {
            if (ListSaveDir == null) return;
            lock (listLock)
            {
                using (var stream = File.Create(LocalListFile)) listSerializer.Serialize(stream, list.Select(s => (AwnOrder)s.Data).ToList());
            }
        }
    }

    public class AwnHistoryClient : AwnClientBase
    {
        private volatile bool abortQuery;

        public AwnHistoryClient(IContainer container) : base(container) { }

        public AwnHistoryDisplayAdapter DisplayAdapter { get; set; }
        public string TempDir { get; set; }
        public IList<IAwnSend> ResultList { get; private set; } = new List<IAwnSend>();

        public event AwnClientQueryEventHandler QueryRunningEvent;
        public event AwnClientQueryEventHandler QueryEndedEvent;

        /// <summary>The grid is bound from the start: Mono's DataGrid throws when it loses focus unbound.</summary>
        protected override void Activate() { DisplayAdapter?.Show(ResultList); }

        protected override void Deactivate() { abortQuery = true; }

        /// <summary>Collects the results of the finished orders in the background, raising the query events on the caller's thread.</summary>
        public void QueryResult(string dLoc, string order, AwnDateTime since)
        {
            var context = SynchronizationContext.Current ?? new SynchronizationContext();
            abortQuery = false;
            Task.Run(() =>
            {
                var results = new List<IAwnSend>();
                foreach (var send in ReadFolder().Where(s => ((AwnOrder)s.Data).OrderState == AwnOrderState.Finished && (order == "*" || s.Reference.Order == order)))
                {
                    if (abortQuery) break;
                    var finished = (AwnOrder)send.Data;
                    results.Add(new AwnSend { Reference = send.Reference, Pos = send.Pos, Data = new AwnHistoryResult(finished) });
                    var running = new AwnClientQueryEventArgs { Count = results.Count };
                    context.Post(_ => QueryRunningEvent?.Invoke(this, running), null);
                }
                context.Post(_ =>
                {
                    ResultList = results;
                    DisplayAdapter?.Show(results);
                    QueryEndedEvent?.Invoke(this, new AwnClientQueryEventArgs { Count = results.Count });
                }, null);
            });
        }

        public void AbortQuery() { abortQuery = true; }
    }

    /// <summary>A finished order's result: its report file, with what the history grid shows.</summary>
    public class AwnHistoryResult : AwnFile
    {
        public AwnHistoryResult(AwnOrder order)
        {
            FileName = order.ReportFile;
            Order = order;
        }

        internal AwnOrder Order { get; }
    }

    /// <summary>Fills a DataGrid with rows, on the grid's thread.</summary>
    public abstract class AwnDisplayAdapter : Component, ISupportInitialize
    {
        public DataGrid Display { get; set; }
        public int Index { get; set; }
        public string OwnDLoc { get; set; }
        public int[] ColumnWidths { get; set; }

        public void BeginInit() { }

        public void EndInit() { }

        protected abstract string[] Headers { get; }

        protected abstract IEnumerable<object[]> Rows(IEnumerable<IAwnSend> items);

        internal void Show(IEnumerable<IAwnSend> items)
        {
            if (Display == null) return;
            var table = new DataTable("Awn");
            foreach (var header in Headers) table.Columns.Add(header);
            foreach (var row in Rows(items)) table.Rows.Add(row);
            Action fill = () =>
            {
                var style = new DataGridTableStyle { MappingName = table.TableName };
                for (int i = 0; i < Headers.Length; i++)
                {
                    style.GridColumnStyles.Add(new DataGridTextBoxColumn { MappingName = Headers[i], HeaderText = Headers[i], Width = ColumnWidths?.ElementAtOrDefault(i) ?? 75 });
                }
                Display.TableStyles.Clear();
                Display.TableStyles.Add(style);
                Display.DataSource = new DataView(table) { AllowNew = false }; // without a new-row line Mono's DataGrid takes focus while empty
            };
            if (Display.IsHandleCreated && Display.InvokeRequired) Display.BeginInvoke(fill);
            else fill();
        }
    }

    public class AwnOrderDisplayAdapter : AwnDisplayAdapter
    {
        public string ColumnHeaderOrder { get; set; } = "Order";
        public string ColumnHeaderPos { get; set; } = "Pos";
        public string ColumnHeaderPlate { get; set; } = "Plate";
        public string ColumnHeaderState { get; set; } = "State";
        public string ColumnHeaderDescription { get; set; } = "Description";
        public bool ShowAllOrders { get; set; }
        public bool ShowVehicle { get; set; }

        protected override string[] Headers => new[] { ColumnHeaderOrder, ColumnHeaderPos, ColumnHeaderPlate, ColumnHeaderState, ColumnHeaderDescription };

        protected override IEnumerable<object[]> Rows(IEnumerable<IAwnSend> items) => items
            .Select(s => (AwnOrder)s.Data)
            .Where(o => ShowAllOrders || o.OrderState == AwnOrderState.WaitingForAssignment || o.OrderState == AwnOrderState.Activated)
            .Select(o => new object[] { o.Number, o.Pos, o.VehicleLicensePlate, o.OrderState,
                $"{o.CustomerFirstName} {o.CustomerLastName}" + (ShowVehicle ? $" - {o.VehicleManufacturer} {o.VehicleModel}" : "") });
    }

    public class AwnHistoryDisplayAdapter : AwnDisplayAdapter
    {
        public string ColumnHeaderDateTime { get; set; } = "Date/Time";
        public string ColumnHeaderResult { get; set; } = "Result";
        public string ColumnHeaderService { get; set; } = "Service";
        public string ColumnHeaderVehicle { get; set; } = "Vehicle";

        protected override string[] Headers => new[] { ColumnHeaderDateTime, ColumnHeaderResult, ColumnHeaderService, ColumnHeaderVehicle };

        protected override IEnumerable<object[]> Rows(IEnumerable<IAwnSend> items) => items
            .Select(s => ((AwnHistoryResult)s.Data).Order)
            .Select(o => new object[] { o.Date, o.Result, $"{o.Number}/{o.Pos}", $"{o.VehicleLicensePlate} {o.VehicleManufacturer} {o.VehicleModel}" });
    }
}
