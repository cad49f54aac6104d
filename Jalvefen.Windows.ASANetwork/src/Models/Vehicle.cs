/*
 * Vehicle model and brand, settable only within this assembly.
 */
namespace Jalvefen.Windows.ASANetwork.Models
{
    public class Vehicle
    {
        public string Model { get; internal set; }
        public string Brand { get; internal set; }
    }
}
