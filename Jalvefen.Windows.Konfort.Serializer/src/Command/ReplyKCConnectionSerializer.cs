/*
 * Converts the connection reply between an object and parameter bytes laid out as the result code
 * followed by the connection id. The connection id goes back to the caller through the ref idConn
 * parameter.
 */
using System.Collections.Generic;
using Jalvefen.Windows.Konfort.Contracts;

namespace Jalvefen.Windows.Konfort.Serializer.Command
{
    public class ReplyKCConnectionSerializer : GenericSerializer
    {
        public ReplyKCConnectionSerializer()
        {
            m_AbstractCommand = ReplyKCConnection.ABSTRACTCOMMAND;
            m_cmdID = ReplyKCConnection.COMMANDID;
            m_context = (byte)ReplyKCConnection.CONTEXT;
        }

        protected override List<byte> GetPars(KonfortCommand aCommand, byte idConn)
        {
            return new List<byte>() { (aCommand as KonfortReply).Result, idConn };
        }

        public override KonfortCommand DeSerializeCommand(List<byte> serialized, ref byte idConn, ref List<byte> rawData)
        {
            if(!IsDeserializable(serialized))
            {
                return null;
            }

            var pars = ExtractPars(serialized);

            byte ret = pars[0];
            // On a non-zero result pars[1] is not read, and the caller's idConn is left as passed
            // in and echoed into the reply.
            if (ret != 0)
            {
                return new ReplyKCConnection(ret, idConn);
            }
            idConn = pars[1];//override! output param

            return new ReplyKCConnection(ret, idConn);
        }
    }
}
