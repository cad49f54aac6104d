/*
 * Frames a file-update block as a flag byte, the file ID, the block ID and, only when data is
 * supplied, a length byte followed by the data. Deserializing checks that layout, appends the data
 * to the caller's rawData and returns a KCUpdateFile carrying the file and block IDs.
 */
using System;
using System.Collections.Generic;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Enums;

namespace Jalvefen.Windows.Konfort.Serializer.Command
{
    /// <summary>
    /// Classe contenente i riferimenti ai metodi per serializzare e deserializzare il comando di  
    /// update file.
    /// </summary>
    public class KCUpdateFileSerializer : GenericSerializer
    {
        public KCUpdateFileSerializer()
        {
            m_AbstractCommand = KCUpdateFile.ABSTRACTCOMMAND;
            m_cmdID = KCUpdateFile.COMMANDID;
            m_context = (byte)KCUpdateFile.CONTEXT;
        }

        protected override List<byte> GetPars(KonfortCommand aCommand, byte idConn)
        {
            return GetPars(aCommand, idConn, null);
        }

        protected override List<byte> GetPars(KonfortCommand aCommand, byte idConn, List<byte> rawData)
        {
            KCUpdateFile command = aCommand as KCUpdateFile;

            List<byte> ret = new List<byte>();

            // The flag is 0x01 for null data or fewer than 248 bytes, otherwise 0x00. With a
            // four-byte block ID, 248 data bytes make 1+1+4+1+248 = 255 parameters, the most the
            // single count byte written by AddPars can hold.
            if (rawData == null || rawData.Count < 248)
                ret.Add(0x01);
            else
                ret.Add(0x00);

            ret.Add((byte)command.FileID);

            ret.AddRange(BitConverter.GetBytes(command.BlockID));

            if (rawData != null)
            {
                ret.Add((byte)rawData.Count);
                ret.AddRange(rawData);
            }

            return ret;
        }

        public override KonfortCommand DeSerializeCommand(List<byte> serialized, ref byte idConn, ref List<byte> rawData)
        {
            if (IsDeserializable(in serialized) == false)
                return null;

            List<byte> pars = ExtractPars(in serialized);
            if (pars.Count < 7)
                return null;

            byte fileId = pars[1];
            uint blockId = BitConverter.ToUInt32(pars.GetRange(2, 4).ToArray(), 0);
            byte blockLength = pars[6];
            // The length byte may not exceed the bytes after it. For example, 10 parameters leave
            // room for at most 3 data bytes.
            if (blockLength > pars.Count - 7)
                return null;

            if (blockLength > 0)
                rawData.AddRange(pars.GetRange(7, blockLength));

            return new KCUpdateFile(null, (WFILE_UPDATE_ID)fileId) { BlockID = blockId };
        }
    }
}
