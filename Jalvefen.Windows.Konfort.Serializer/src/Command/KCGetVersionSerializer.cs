/*
 * Sends the version request as one parameter byte holding the requested TVER_TYPE. On receipt it
 * rebuilds KCGetVersion from the first parameter byte, after the header, checksum, context and
 * command ID have been validated.
 */
using System.Collections.Generic;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Enums;

namespace Jalvefen.Windows.Konfort.Serializer.Command
{
    /// <summary>
    /// Classe contenente i riferimenti ai metodi per serializzare e deserializzare il comando di  
    /// richiesta versione software verso il processo CANAPI.
    /// </summary>
    public class KCGetVersionSerializer : GenericSerializer
    {
        public KCGetVersionSerializer()
        {
            m_AbstractCommand = KCGetVersion.ABSTRACTCOMMAND;
            m_cmdID = KCGetVersion.COMMANDID;
            m_context = (byte)KCGetVersion.CONTEXT;
        }

        protected override List<byte> GetPars(KonfortCommand aCommand, byte idConn)
        {
            KCGetVersion command = aCommand as KCGetVersion;
            return new List<byte> { (byte)command.Tver_Type };
        }

        public override KonfortCommand DeSerializeCommand(List<byte> serialized, ref byte idConn, ref List<byte> rawData)
        {
            if (IsDeserializable(in serialized) == false)
                return null;

            List<byte> pars = ExtractPars(in serialized);
            // A frame whose count byte is zero passes ExtractPars with an empty list. This guard
            // turns that case into null instead of an index error on pars[0].
            if (pars.Count < 1)
                return null;

            return new KCGetVersion((TVER_TYPE)pars[0]);
        }
    }
}
