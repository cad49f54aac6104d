/*
 * Builds and parses the clear-ASA-report command, which has no parameters. Serializing gives the
 * seven-byte frame STX, idConn, context, command ID, a zero count, checksum, ETX. Deserializing
 * only checks that frame through IsDeserializable.
 */
using System.Collections.Generic;
using Jalvefen.Windows.Konfort.Contracts;

namespace Jalvefen.Windows.Konfort.Serializer.Command
{
    /// <summary>
    /// Classe contenente i riferimenti ai metodi per serializzare e deserializzare il comando di 
    /// eliminazione del report ASA
    /// </summary>
    public class KCClearAsaReportDataSerializer : GenericSerializer
    {
        public KCClearAsaReportDataSerializer()
        {
            m_AbstractCommand = KCClearAsaReportData.ABSTRACTCOMMAND;
            m_cmdID = KCClearAsaReportData.COMMANDID;
            m_context = (byte)KCClearAsaReportData.CONTEXT;
        }

        protected override List<byte> GetPars(KonfortCommand aCommand, byte idConn)
        {
            return new List<byte>();
        }

        public override KonfortCommand DeSerializeCommand(List<byte> serialized, ref byte idConn, ref List<byte> rawData)
        {
            if (IsDeserializable(in serialized) == false)
                return null;

            // ExtractPars is not called, so any parameter bytes in the frame are ignored. Only the
            // delimiters, the checksum, the context byte and the command-ID byte decide the match.
            return new KCClearAsaReportData();
        }
    }
}
