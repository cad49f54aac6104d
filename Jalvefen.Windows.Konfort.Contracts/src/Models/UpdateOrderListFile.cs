/*
 * Converts a repair-order list request to and from a byte file and compares such requests by
 * value. Serialize writes the numeric request type as ASCII digits, then UTF-16 text made of a
 * newline, the order id and seven newline-terminated fields per order, and closes with one zero
 * byte. Deserialize checks that trailer, splits the bytes back into the two encodings and rebuilds
 * the properties line by line. Equals and GetHashCode look at the request type, the order id and
 * the orders in sequence, so the same orders in another order make a different value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Interfaces;

namespace Jalvefen.Windows.Konfort.Contracts.Models
{
    public class UpdateOrderListFile : IKonfortWriteFile
    {
        public KonfortRequestType RequestType { get; set; }
        public string OrderId { get; set; }
        public IEnumerable<RepairOrder> Orders { get; set; }

        /// <summary>
        /// Single trailing byte that Serialize appends and Deserialize requires and strips before
        /// decoding.
        /// </summary>
        public const int EOF = 0;

        public WFILE_UPDATE_ID FileId => WFILE_UPDATE_ID.WFILE_FILE_ASA_REPORT;

        /// <summary>
        /// Leaves Orders null, so Orders must be set before Serialize enumerates it.
        /// </summary>
        public UpdateOrderListFile() : this(KonfortRequestType.ORD_GET_LIST, null, null)
        {
        }

        public UpdateOrderListFile(KonfortRequestType requestType, IEnumerable<RepairOrder> orders, string orderId)
        {
            RequestType = requestType;
            OrderId = orderId;
            Orders = orders;
        }

        /// <summary>
        /// A null OrderId or Orders, as the parameterless constructor leaves them, hashes as empty.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 13;             // A prime number
            hash = (hash * 7) + RequestType.GetHashCode();   // Another prime number
            hash = (hash * 7) + (OrderId?.GetHashCode() ?? 0);    // Another prime number
            // Each order is folded in by position, so reordering the same orders changes the hash,
            // in line with the ordered comparison in Equals; the arithmetic wraps on overflow in
            // the default unchecked context.
            foreach(var order in Orders ?? Enumerable.Empty<RepairOrder>())
            {
                hash = (hash * 7) + order.GetHashCode();    // Another prime number
            }
            return hash;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as UpdateOrderListFile);
        }

        public bool Equals(UpdateOrderListFile other)
        {
            if (other == null) return false;
            if (RequestType != other.RequestType) return false;
            if (OrderId != other.OrderId) return false;
            // Two null lists are equal; a null list against a non-null one is not.
            if (Orders == null || other.Orders == null) return Orders == other.Orders;
            // Count rejects lists of different length early; SequenceEqual then compares element
            // by element in order.
            if (Orders.Count() != other.Orders.Count()) return false;
            if (!Orders.SequenceEqual(other.Orders)) return false;
            return true;
        }

        public void Deserialize(byte[] file)
        {

            if (file.Count() < 3)
            {
                throw new FormatException("Invalid File to deserialze: fie too short");
            }
            if (file.Last() != EOF)
            {
                throw new FormatException("Invalid File to deserialze: missing eof byte");
            }
            // Drops the zero byte so what remains is the digits followed by whole UTF-16 code
            // units.
            file = file.Take(file.Count() - 1).ToArray();
            // The request type's ASCII digits come ahead of the UTF-16 text, as Serialize writes
            // them; the text starts with the UTF-16 '\n' (0x0A 0x00) that ends them.
            int digits = Array.IndexOf(file, (byte)'\n');
            // For example, type 1 with id "0" gives bytes 31, 0A 00, 30 00, 0A 00, which decode to
            // "1" and "\n0\n" and split into "1", "0" and a trailing empty line.
            string[] lines = (Encoding.ASCII.GetString(file, 0, digits) + Encoding.Unicode.GetString(file, digits, file.Length - digits)).Split('\n');
            // Every group of maxFields lines after the first two makes one order, so the group
            // size follows the number of names in that enum.
            int maxFields = Enum.GetNames(typeof(ReportsFieldIndex)).Length;
            string[] fields = new string[maxFields];
            int lineIndex = 0;
            List<RepairOrder> orders = new List<RepairOrder>();
            foreach (var line in lines)
            {
                if (lineIndex == 0)
                {
                    try
                    {
                        RequestType = (KonfortRequestType)int.Parse(line);
                    } catch (Exception e)
                    {
                        throw new FormatException($"Invalid RequesType: '{line}'");
                    }
                }
                if (lineIndex == 1)
                {
                    try
                    {
                        OrderId = line;
                    }
                    catch (Exception e)
                    {
                        throw new FormatException($"Invalid OrderId: '{line}'");
                    }
                }
                else if (lineIndex >= 2)
                {
                    // Dati ORDINE
                    int shift = (lineIndex - 2) % maxFields;
                    fields[shift] = line;

                    if(shift == maxFields - 1)
                    {
                        // Fields are picked by enum value, not by the order Serialize writes them,
                        // so the enum's numbering decides which line fills which argument.
                        orders.Add(new RepairOrder(fields[(int)ReportsFieldIndex.Id],
                            fields[(int)ReportsFieldIndex.Plate],
                            fields[(int)ReportsFieldIndex.ACKSN],
                            fields[(int)ReportsFieldIndex.CustomerName],
                            fields[(int)ReportsFieldIndex.CustomerSurname],
                            fields[(int)ReportsFieldIndex.VehicleBrand],
                            fields[(int)ReportsFieldIndex.VehicleModel]));
                    }
                }
                lineIndex++;
            }
            Orders = orders.AsEnumerable();
        }

        public byte[] Serialize()
        {
            StringBuilder sb = new StringBuilder();
            // This newline ends the request-type digits that are inserted ahead of it after
            // encoding.
            sb.Append($"\n");

            if (OrderId == null)
            {
                // A null id is stored back on the object as "0", so serializing changes OrderId.
                OrderId = "0";
            }
            sb.Append(OrderId + "\n");

            foreach (var order in Orders)
            {
                // Each order writes seven lines in this fixed order, each closed by a newline.
                sb.Append($"{order.ACKSN}\n");
                sb.Append($"{order.CustomerName}\n");
                sb.Append($"{order.CustomerSurname}\n");
                sb.Append($"{order.VehicleBrand}\n");
                sb.Append($"{order.VehicleModel}\n");
                sb.Append($"{order.Plate}\n");
                sb.Append($"{order.Id}\n");
            }
            List<byte> farray = new List<byte>(Encoding.Unicode.GetBytes(sb.ToString()));
            // The numeric request type is written as ASCII digits ahead of the UTF-16 text. For
            // example, 1 gives the single byte 0x31.
            farray.InsertRange(0, Encoding.ASCII.GetBytes(((int)RequestType).ToString()));
            farray.Add(EOF);
            return farray.ToArray();
        }
    }
}
