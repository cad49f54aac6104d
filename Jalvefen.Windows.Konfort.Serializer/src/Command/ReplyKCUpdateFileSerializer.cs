/*
 * Converts the update-file reply between an object and parameter bytes laid out as result code,
 * file id and a four-byte block id. The block id is kept on the serializer instance rather than in
 * the reply. DeSerializeCommand stores it in BlockID, and GetPars writes whatever BlockID
 * currently holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Enums;

namespace Jalvefen.Windows.Konfort.Serializer.Command
{
    public class ReplyKCUpdateFileSerializer : GenericSerializer
    {
        public UInt32 BlockID { get; set; }
        public ReplyKCUpdateFileSerializer()
        {
            m_AbstractCommand = ReplyKCUpdateFile.ABSTRACTCOMMAND;
            m_cmdID = ReplyKCUpdateFile.COMMANDID;
            m_context = (byte)ReplyKCUpdateFile.CONTEXT;
        }

        protected override List<byte> GetPars(KonfortCommand aCommand, byte idConn)
        {
            var serialized = new List<byte>();

            serialized.Add((aCommand as KonfortReply).Result);

            var cmdImpl = aCommand as ReplyKCUpdateFile;
            serialized.Add((byte)cmdImpl.FileID);
            // The block id comes from this serializer's property, not from cmdImpl, so it has to
            // be set before serializing.
            serialized.AddRange(BitConverter.GetBytes(BlockID));

            return serialized;
        }

        public override KonfortCommand DeSerializeCommand(List<byte> serialized, ref byte idConn, ref List<byte> rawData)
        {
            if(!IsDeserializable(serialized))
            {
                return null;
            }

            var pars = ExtractPars(serialized);

            byte ret = pars[0];

            if (ret != 0)
            {
                // On a non-zero result BlockID keeps its earlier value.
                return new ReplyKCUpdateFile(WFILE_UPDATE_ID.NONE, ret);
            }
            BlockID = BitConverter.ToUInt32(pars.GetRange(2,4).ToArray(), 0);



            return new ReplyKCUpdateFile((WFILE_UPDATE_ID)pars[1], ret);
        }
    }
}
