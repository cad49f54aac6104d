/*
 * Holds a repair order's identifying strings and gives them value equality over all seven
 * properties. The constructors all chain to the seven-argument one and fill omitted values with
 * empty strings, so GetHashCode never meets a null unless a caller passes or sets one.
 */
using System;

namespace Jalvefen.Windows.Konfort.Contracts
{
    public class RepairOrder
    {
        public RepairOrder() : this(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty) { }

        /// <summary>
        /// ACKSN is left empty; in the seven-argument form acksn is the third parameter, so the
        /// arguments after plate shift by one.
        /// </summary>
        public RepairOrder(string id, string plate, string customerName, string customerSurname, string vehicleBrand, string vehicleModel)
            : this(id, plate, string.Empty, customerName, customerSurname, vehicleBrand, vehicleModel) { }

        public RepairOrder(string id, string plate, string acksn, string customerName, string customerSurname, string vehicleBrand, string vehicleModel)
        {
            Id = id;
            Plate = plate;
            ACKSN = acksn;
            CustomerName = customerName;
            CustomerSurname = customerSurname;
            VehicleBrand = vehicleBrand;
            VehicleModel = vehicleModel;
        }

        public string Id { get; set; }
        public string Plate { get; set; }
        public string ACKSN { get; set; }
        public string CustomerName { get; set; }
        public string CustomerSurname { get; set; }
        public string VehicleBrand { get; set; }
        public string VehicleModel { get; set; }

        public override int GetHashCode()
        {
            // Hashes the seven properties that Equals compares, so equal orders hash alike. Each
            // property must be non-null, and none may change while the object is in a hash-based
            // collection.
            return ((((((13 * 7 + Id.GetHashCode()) * 7 +
                ACKSN.GetHashCode()) * 7 +
                Plate.GetHashCode()) * 7 +
                CustomerName.GetHashCode()) * 7 +
                CustomerSurname.GetHashCode()) * 7 +
                VehicleBrand.GetHashCode()) * 7 +
                VehicleModel.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Objects of other types become null through 'as' and compare unequal.
            return this.Equals(obj as RepairOrder);
        }

        /// <summary>
        /// Each string is compared with ordinal, case-sensitive !=, so "abc" and "ABC" differ,
        /// while two nulls in the same property count as equal.
        /// </summary>
        public bool Equals(RepairOrder other)
        {
            // Se l'oggetto è nullo o non è della stessa tipologia, ritorna falso
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (this.Id != other.Id)
            {
                return false;
            }

            if (this.Plate != other.Plate)
            {
                return false;
            }

            if (this.ACKSN != other.ACKSN)
            {
                return false;
            }

            if (this.CustomerName != other.CustomerName)
            {
                return false;
            }

            if (this.CustomerSurname != other.CustomerSurname)
            {
                return false;
            }

            if (this.VehicleBrand != other.VehicleBrand)
            {
                return false;
            }

            if (this.VehicleModel != other.VehicleModel)
            {
                return false;
            }

            return true;
        }
    }
}
