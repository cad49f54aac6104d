/*
 * Declares conversion between commands and byte lists tagged with a connection id, with or without
 * extra payload bytes.
 */
using System.Collections.Generic;
using Jalvefen.Windows.Konfort.Contracts.Enums;

namespace Jalvefen.Windows.Konfort.Contracts
{
    public interface IKonfortSerializer
    {
        List<byte> serialize(KonfortCommand aCommand, byte idConn);

        List<byte> serialize(KonfortCommand aCommand, byte idConn, List<byte> rawData);

        /// <summary>
        /// Returns the command; the connection id and payload bytes come back through the ref
        /// parameters.
        /// </summary>
        KonfortCommand deserialize(List<byte> aRawCommand, ref byte idConn, ref List<byte> rawData);
    }
}
