/*
 * Exception whose message quotes a serial number that was rejected as invalid.
 */
using System;

namespace Jalvefen.Windows.ASANetwork.Exceptions
{
    internal class InvalidSerialNumberException : Exception
    {
        public InvalidSerialNumberException(string invalidSerialNumber) : base($"Serial number '{invalidSerialNumber}' is not valid!") { }
    }
}
