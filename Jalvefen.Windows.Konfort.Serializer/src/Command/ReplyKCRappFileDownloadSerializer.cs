/*
 * Converts the RAPP file download reply between an object and parameter bytes laid out as result
 * code, file id, a four-byte block id, a length byte and the block data. The data travels outside
 * the reply object. GetPars takes it as rawData, and DeSerializeCommand returns it by filling the
 * caller's rawData list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Enums;

namespace Jalvefen.Windows.Konfort.Serializer.Command
{
    public class ReplyKCRappFileDownloadSerializer : GenericSerializer
    {
        public ReplyKCRappFileDownloadSerializer()
        {
            m_AbstractCommand = ReplyKCRappFileDownload.ABSTRACTCOMMAND;
            m_cmdID = ReplyKCRappFileDownload.COMMANDID;
            m_context = (byte)ReplyKCRappFileDownload.CONTEXT;
        }

        protected override List<byte> GetPars(KonfortCommand aCommand, byte idConn, List<byte> rawData)
        {
            var serialized = new List<byte>();

            serialized.Add((aCommand as KonfortReply).Result);

            var cmdImpl = aCommand as ReplyKCRappFileDownload;
            serialized.Add((byte)cmdImpl.FileID);

            // BitConverter uses the machine's byte order, and BitConverter.ToUInt32 in
            // DeSerializeCommand reads it back the same way.
            var blockID = BitConverter.GetBytes(cmdImpl.BlockID);
            serialized.AddRange(blockID);

            if(rawData != null)
            {
                // The count is written as one byte, which matches the single length byte read at
                // index 6 when deserializing.
                serialized.Add((byte)rawData.Count);
                serialized.AddRange(rawData);
            }

            return serialized;
        }

        /// <summary>
        /// Without raw data the reply ends after the block id and has no length byte.
        /// </summary>
        protected override List<byte> GetPars(KonfortCommand aCommand, byte idConn)
        {
            return GetPars(aCommand, idConn, null);
        }

        public override KonfortCommand DeSerializeCommand(List<byte> serialized, ref byte idConn, ref List<byte> rawData)
        {

            if (!IsDeserializable(serialized))
            {
                return null;
            }

            var pars = ExtractPars(serialized);

            byte ret = pars[0];
            if(ret != 0)
            {
                return new ReplyKCRappFileDownload(ret, null, RAPP_FILE_ID.NONE);
            }

            byte fileID = pars[1];
            uint blockID = BitConverter.ToUInt32(pars.GetRange(2, 4).ToArray(), 0);
            byte dataLen = pars[6];


            // rawData must be a non-null list here. Its previous contents are dropped and replaced
            // by the dataLen bytes that start at index 7.
            rawData.Clear();

            rawData.AddRange(pars.GetRange(7, dataLen));

            return new ReplyKCRappFileDownload(ret, null, (RAPP_FILE_ID)fileID) { BlockID = blockID };

        }
    }
}
