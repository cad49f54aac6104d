/*
 * Exception for a failed order take, carrying only a caller-supplied message.
 */
using System;

namespace Jalvefen.Windows.ASANetwork.Exceptions
{
    internal class TakeOrderException: Exception
    {
        public TakeOrderException(string message) : base(message) { }
    }
}
