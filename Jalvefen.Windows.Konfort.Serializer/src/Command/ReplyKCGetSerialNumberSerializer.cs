/*
 * Converts the serial-number reply between an object and parameter bytes made of the result code,
 * the ASCII serial number and a trailing zero byte. The number is decoded only when the result is
 * zero; otherwise the reply carries an empty string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvefen.Windows.Konfort.Contracts;

namespace Jalvefen.Windows.Konfort.Serializer.Command
{
    public class ReplyKCGetSerialNumberSerializer : GenericSerializer
    {
        public ReplyKCGetSerialNumberSerializer()
        {
            m_AbstractCommand = ReplyKCGetSerialNumber.ABSTRACTCOMMAND;
            m_cmdID = ReplyKCGetSerialNumber.COMMANDID;
            m_context = (byte)ReplyKCGetSerialNumber.CONTEXT;
        }

        protected override List<byte> GetPars(KonfortCommand aCommand, byte idConn)
        {
            var serialized = new List<byte>() { (aCommand as KonfortReply).Result };

            var serialNumber = aCommand as ReplyKCGetSerialNumber;
            // Characters outside ASCII become the encoder's replacement byte, so they do not
            // survive the round trip.
            var serialNumberBytes = new List<byte>(Encoding.ASCII.GetBytes(serialNumber.SerialNumber));
            serialized.AddRange(serialNumberBytes);
            serialized.Add(0);//encoding string terminator

            return serialized;
        }

        public override KonfortCommand DeSerializeCommand(List<byte> serialized, ref byte idConn, ref List<byte> rawData)
        {
            if(!IsDeserializable(serialized))
            {
                return null;
            }

            var pars = ExtractPars(serialized);

            string deserialized = "";

            byte ret = pars[0];
            if (ret == 0)
            {
                // Skips the result byte at index 0 and the trailing terminator: with 4 parameter
                // bytes, GetRange(1, 2) takes indices 1 and 2.
                var serialNumberArray = pars.GetRange(1, pars.Count - 2);
                deserialized = Encoding.ASCII.GetString(serialNumberArray.ToArray());
            }

            return new ReplyKCGetSerialNumber(ret, deserialized);
        }
    }
}
