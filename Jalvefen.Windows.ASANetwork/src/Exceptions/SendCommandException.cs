/*
 * Exception for a command that could not be sent, naming the command id and the connection state
 * in its message.
 */
using System;
using Jalvefen.Windows.ASANetwork.Enums;

namespace Jalvefen.Windows.ASANetwork.Exceptions
{
    internal class SendCommandException : Exception
    {
        public SendCommandException(int commandId, KonfortConnectionState currentState) : base($"Cannot send command '{commandId}' with connection in state '{currentState}'!")
        { }

        /// <summary>
        /// Keeps the underlying send failure as the inner exception.
        /// </summary>
        public SendCommandException(int commandId, KonfortConnectionState currentState, Exception ex) : base($"Cannot send command '{commandId}' with connection in state '{currentState}'. See the inner exception for details.", ex)
        { }
    }
}
