/*
 * Converts the status reply between an object and parameter bytes laid out as result code, request
 * type byte, the order id in UTF-16 little-endian, and one trailing zero byte. On a non-zero
 * result the reply carries type None and an empty id. When no bytes follow the type, the id stays
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Enums;

namespace Jalvefen.Windows.Konfort.Serializer.Command
{
    public class ReplyKCGetStatusSerializer : GenericSerializer
    {
        public ReplyKCGetStatusSerializer()
        {
            m_AbstractCommand = ReplyKCGetStatus.ABSTRACTCOMMAND;
            m_cmdID = ReplyKCGetStatus.COMMANDID;
            m_context = (byte)ReplyKCGetStatus.CONTEXT;
        }

        protected override List<byte> GetPars(KonfortCommand aCommand, byte idConn)
        {
            var serialized = new List<byte>() { (aCommand as KonfortReply).Result };

            var messageStatus = aCommand as ReplyKCGetStatus;
            // The enum is sent as a single byte, which DeSerializeCommand casts straight back to
            // KonfortRequestType.
            serialized.Add((byte)messageStatus.KonfortRequestType);
            // Encoding.Unicode gives two bytes per UTF-16 code unit, so an id of 2 characters adds
            // 4 bytes here.
            var textBytes = new List<byte>(Encoding.Unicode.GetBytes(messageStatus.ID_order));
            serialized.AddRange(textBytes);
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

            byte ret = pars[0];
            if (ret != 0)
            {
                return new ReplyKCGetStatus(ret, KonfortRequestType.None, "");
            }

            byte requestType = pars[1];

            String idOrder = null;
            if (pars.Count > 2)
            {
                // The final terminator byte is left out of the UTF-16 order id.
                var orderIDArray = pars.GetRange(2, pars.Count - 3);
                // With 7 parameter bytes, GetRange(2, 4) takes indices 2 to 5, which decode to 2
                // characters.
                idOrder = Encoding.Unicode.GetString(orderIDArray.ToArray());
            }

            return new ReplyKCGetStatus(ret, (KonfortRequestType)requestType, idOrder);
        }
    }
}
