/*
 * Identifies an order line by an order number and a position, and acts as its own equality
 * comparer. Equality and hashing both go through the text form "number|pos", so two keys match
 * when those texts match. A key also converts to and from that text implicitly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvefen.Windows.ASANetwork.Models
{
    public class OrderKey : IEqualityComparer<OrderKey>
    {
        public string Number { get; private set; }
        public int Pos { get; private set; }

        public OrderKey(string number, int pos)
        {
            Number = number;
            Pos = pos;
        }

        public override bool Equals(object obj)
        {
            // An argument that is not an OrderKey becomes null and so compares unequal.
            return Equals(this, obj as OrderKey);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return $"{Number}|{Pos}";
        }

        public bool Equals(OrderKey x, OrderKey y)
        {
            // Shortcut for the same instance; otherwise new OrderKey("A", 3) and another key with
            // "A" and 3 both give "A|3" and match.
            if (ReferenceEquals(x, y))
                return true;
            return x?.ToString() == y?.ToString();
        }

        public int GetHashCode(OrderKey obj)
        {
            return obj.GetHashCode();
        }

        #region Implicit conversion operators

        /// <summary>
        /// Convert <see cref="OrderKey" /> implicitly to <see cref="string" />.
        /// </summary>
        public static implicit operator string(OrderKey order)
        {
            // A null key becomes an empty string, not null.
            return order?.ToString() ?? "";
        }

        public static implicit operator OrderKey(string orderKey)
        {
            // Only the first and last segments are read, so "A|x|3" parses as number "A", pos 3.
            // A text with no separator, such as "7", has no pos and is refused.
            string number = orderKey.Split('|').FirstOrDefault();
            if (string.IsNullOrEmpty(number))
                throw new ArgumentException($"Invalid order key '{orderKey}'. The key does not have a valid order number.");
            // The pos may be negative: "A|-2" gives pos -2.
            if (orderKey.IndexOf('|') < 0 || !int.TryParse(orderKey.Split('|').LastOrDefault(), out int pos))
                throw new ArgumentException($"Invalid order key '{orderKey}'. The key does not have a valid pos.");
            return new OrderKey(number, pos);
        }

        #endregion

        public static bool operator ==(OrderKey orderA, OrderKey orderB)
        {
            // Null-aware, so comparing a key with null never calls Equals on a null instance.
            if (orderA is null)
                return orderB is null;
            return orderA.Equals(orderB);
        }

        public static bool operator !=(OrderKey orderA, OrderKey orderB)
        {
            if (orderA is null)
                return !(orderB is null);
            return !orderA.Equals(orderB);
        }
    }
}
