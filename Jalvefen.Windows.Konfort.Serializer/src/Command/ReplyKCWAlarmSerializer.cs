/*
 * Converts the alarm reply between an object and a single parameter byte, the result code.
 * DeSerializeCommand returns null for a frame the base class rejects.
 */
using System.Collections.Generic;
using Jalvefen.Windows.Konfort.Contracts;

namespace Jalvefen.Windows.Konfort.Serializer.Command
{
    public class ReplyKCWAlarmSerializer : GenericSerializer
    {
        public ReplyKCWAlarmSerializer()
        {
            m_AbstractCommand = ReplyKCWAlarm.ABSTRACTCOMMAND;
            m_cmdID = ReplyKCWAlarm.COMMANDID;
            m_context = (byte)ReplyKCWAlarm.CONTEXT;
        }

        protected override List<byte> GetPars(KonfortCommand aCommand, byte idConn)
        {
            return new List<byte>() { (aCommand as ReplyKCWAlarm).Result };
        }

        public override KonfortCommand DeSerializeCommand(List<byte> serialized, ref byte idConn, ref List<byte> rawData)
        {
            if (!IsDeserializable(serialized))
            {
                return null;
            }

            var pars = ExtractPars(serialized);

            // Any bytes after the first are ignored, and the reply is built from the result code
            // alone.
            return new ReplyKCWAlarm(pars[0]);
        }
    }
}
