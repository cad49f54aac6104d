/*
 * Turns a KonfortDevice and an optional RepairOrder into display strings; Plate stays null when no
 * order is given.
 */
using Jalvefen.Windows.Konfort.Contracts;

namespace Jalvefen.Windows.ASANetwork.ViewModels
{
    public class KonfortViewModel
    {
        public string Model { get; set; }

        public string Status { get; set; }

        public string SerialNumber { get; set; }

        public string Plate { get; set; }

        public KonfortViewModel(KonfortDevice device, RepairOrder order = null)
        {
            Status = device.State.ToString();
            SerialNumber = device.SerialNumber;
            Plate = order?.Plate;
            Model = device.Model;
        }
    }
}
