// Stand-in for the AxoNet ASA network client library, which no package registry serves.
// Its "network" is a folder of order files (one XML file per order, named in Services.xml under
// OrderFolder); the clients read it and write the orders' new states back to it. Only the
// members the program calls are here.
using System;
using System.IO;
using System.Xml.Serialization;
using AxoNet.AwnCore.Interfaces;

namespace AxoNet.AwnCore
{
    public enum AwnOrderState { WaitingForAssignment, Activated, Finished, Interrupted }

    public enum AwnResult { None, Completed, Interrupted }

    public enum AwnDateTimeType { DateTimeOnly }

    /// <summary>A point in time of a query; only the kind is kept.</summary>
    public class AwnDateTime
    {
        public AwnDateTime(AwnDateTimeType type) { Type = type; }

        public AwnDateTimeType Type { get; }
    }

    public class AwnReference
    {
        public string Order { get; set; }
    }

    /// <summary>One order file of the network folder.</summary>
    [XmlRoot("Order")]
    public class AwnOrder : IAwnOrder
    {
        public string Number { get; set; }
        public int Pos { get; set; }
        public AwnOrderState OrderState { get; set; }
        public string OrderRealDLoc { get; set; } = "";
        public DateTime Date { get; set; } = DateTime.Now;
        public string CustomerFirstName { get; set; } = "";
        public string CustomerLastName { get; set; } = "";
        public string VehicleLicensePlate { get; set; } = "";
        public string VehicleManufacturer { get; set; } = "";
        public string VehicleModel { get; set; } = "";
        public string VehicleTypeKey { get; set; } = "";
        public string VehicleIdentificationNumber { get; set; } = "";
        public string VehicleKbaNumber { get; set; } = "";
        public int VehicleMileage { get; set; }
        public AwnResult Result { get; set; }
        public string Message { get; set; } = "";
        public string ReportFile { get; set; } = "";

        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(AwnOrder));

        internal static AwnOrder Load(string path)
        {
            using (var stream = File.OpenRead(path)) return (AwnOrder)serializer.Deserialize(stream);
        }

        /// <summary>The whole order is written again while a reader of the folder holds the file.</summary>
        internal void Save(string path)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (var stream = File.Create(path)) serializer.Serialize(stream, this);
                    return;
                }
                catch (IOException) when (attempt < 4)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }
    }

    /// <summary>A list entry: the order's reference and position, and its data.</summary>
    public class AwnSend : IAwnSend
    {
        public AwnReference Reference { get; set; }
        public int Pos { get; set; }
        public IAwnData Data { get; set; }
        internal string FilePath { get; set; }

        internal static AwnSend For(AwnOrder order, string filePath = null) =>
            new AwnSend { Reference = new AwnReference { Order = order.Number }, Pos = order.Pos, Data = order, FilePath = filePath };
    }

    public class AwnFile : IAwnFile
    {
        public string FileName { get; set; }
    }
}

namespace AxoNet.AwnCore.Interfaces
{
    public interface IAwnData { }

    public interface IAwnOrder : IAwnData
    {
        AwnOrderState OrderState { get; }
        string OrderRealDLoc { get; }
        string CustomerFirstName { get; }
        string CustomerLastName { get; }
        string VehicleLicensePlate { get; }
        string VehicleManufacturer { get; }
        string VehicleModel { get; }
        string VehicleTypeKey { get; }
        string VehicleIdentificationNumber { get; }
        string VehicleKbaNumber { get; }
        int VehicleMileage { get; }
    }

    public interface IAwnFile : IAwnData
    {
        string FileName { get; }
    }

    public interface IAwnMemory : IAwnData
    {
        byte[] MemoryData { get; }
    }

    public interface IAwnSend
    {
        AwnReference Reference { get; }
        int Pos { get; }
        IAwnData Data { get; }
    }
}

namespace AxoNet.AwnCollection
{
    public enum AwnCollectionSortKey { Order, Date, DateTime }
}
