/*
 * Numbers seven report fields 0 to 6 in declared order; visible only inside this assembly.
 */
namespace Jalvefen.Windows.Konfort.Contracts.Models
{
  internal enum ReportsFieldIndex
  {
    ACKSN = 0,
    CustomerName = 1,
    CustomerSurname = 2,
    VehicleBrand = 3,
    VehicleModel = 4,
    Plate = 5,
    Id = 6
  }
}
