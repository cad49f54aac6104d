/*
 * Outcome of an order take: success flag, reason and serial number.
 */
namespace Jalvefen.Windows.ASANetwork.Models
{
    internal class TakeOrderResult
    {
        public bool IsOrderTaken { get; set; }
        public string Reason { get; set; }
        public string SerialNumber { get; set; }
    }
}
