/*
 * Carries an alarm as one parameter byte taken from the command's MessageType. It rebuilds a
 * KCWAlarm by casting the first parameter byte back to ALARM_TYPE.
 */
using System.Collections.Generic;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Enums;

namespace Jalvefen.Windows.Konfort.Serializer.Command
{
    /// <summary>
    /// Classe contenente i riferimenti ai metodi per serializzare e deserializzare il comando di  
    /// allarme.
    /// </summary>
    public class KCWAlarmSerializer : GenericSerializer
    {
        public KCWAlarmSerializer()
        {
            m_AbstractCommand = KCWAlarm.ABSTRACTCOMMAND;
            m_cmdID = KCWAlarm.COMMANDID;
            m_context = (byte)KCWAlarm.CONTEXT;
        }

        protected override List<byte> GetPars(KonfortCommand aCommand, byte idConn)
        {
            KCWAlarm command = aCommand as KCWAlarm;
            return new List<byte> { (byte)command.MessageType };
        }

        public override KonfortCommand DeSerializeCommand(List<byte> serialized, ref byte idConn, ref List<byte> rawData)
        {
            if (IsDeserializable(in serialized) == false)
                return null;

            List<byte> pars = ExtractPars(in serialized);
            // An empty parameter block would make pars[0] throw, so it yields null instead. Bytes
            // after the first are ignored.
            if (pars.Count < 1)
                return null;

            // The enum cast does no range check, so any byte value becomes an ALARM_TYPE.
            return new KCWAlarm((ALARM_TYPE)pars[0]);
        }
    }
}
