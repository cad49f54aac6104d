/*
 * Converts the reply to the clear-ASA-report-data command between a reply object and its parameter
 * bytes, which hold only the one-byte result code. The constructor sets the identifiers that the
 * GenericSerializer base uses, GetPars supplies the bytes when sending, and DeSerializeCommand
 * rebuilds the reply.
 */
using System.Collections.Generic;
using Jalvefen.Windows.Konfort.Contracts;


namespace Jalvefen.Windows.Konfort.Serializer.Command
{
    public class ReplyKCClearAsaReportDataSerializer : GenericSerializer
    {
        public ReplyKCClearAsaReportDataSerializer()
        {
            m_AbstractCommand = ReplyKCClearAsaReportData.ABSTRACTCOMMAND;
            m_cmdID = ReplyKCClearAsaReportData.COMMANDID;
            m_context = (byte)ReplyKCClearAsaReportData.CONTEXT;
        }

        protected override List<byte> GetPars(KonfortCommand aCommand, byte idConn)
        {
            return new List<byte>() { (aCommand as KonfortReply).Result };
        }

        public override KonfortCommand DeSerializeCommand(List<byte> serialized, ref byte idConn, ref List<byte> rawData)
        {
            // A frame the base class rejects yields null instead of a reply.
            if(!IsDeserializable(serialized))
            {
                return null;
            }

            var pars = ExtractPars(serialized);

            byte ret = pars[0];

            return new ReplyKCClearAsaReportData(ret);
        }
    }
}
