/*
 * Encodes a block-download request as the file ID in one byte, followed by the block ID written by
 * BitConverter. It decodes the same layout back into a KCRappFileDownload.
 */
using System;
using System.Collections.Generic;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Enums;

namespace Jalvefen.Windows.Konfort.Serializer.Command
{
    /// <summary>
    /// Classe contenente i riferimenti ai metodi per serializzare e deserializzare il comando di  
    /// download blocco dal ASA server.
    /// </summary>
    public class KCRappFileDownloadSerializer : GenericSerializer
    {
        public KCRappFileDownloadSerializer()
        {
            m_AbstractCommand = KCRappFileDownload.ABSTRACTCOMMAND;
            m_cmdID = KCRappFileDownload.COMMANDID;
            m_context = (byte)KCRappFileDownload.CONTEXT;
        }

        protected override List<byte> GetPars(KonfortCommand aCommand, byte idConn)
        {
            KCRappFileDownload command = aCommand as KCRappFileDownload;

            List<byte> ret = new List<byte>() { (byte)command.FileID };

            // BitConverter uses the host's byte order, and the deserializer reads the value back
            // as four bytes in that same order. On a little-endian host, block 258 travels as 02
            // 01 00 00.
            ret.AddRange(BitConverter.GetBytes(command.BlockID));

            return ret;
        }

        public override KonfortCommand DeSerializeCommand(List<byte> serialized, ref byte idConn, ref List<byte> rawData)
        {
            if (IsDeserializable(in serialized) == false)
                return null;

            List<byte> pars = ExtractPars(in serialized);
            if (pars.Count < 5)
                return null;

            // Parameter bytes 1 to 4 hold the block ID. Bytes after the fifth are ignored.
            uint BlockId = BitConverter.ToUInt32(pars.GetRange(1, 4).ToArray(), 0);

            return new KCRappFileDownload((RAPP_FILE_ID)pars[0]) { BlockID = BlockId };
        }
    }
}
