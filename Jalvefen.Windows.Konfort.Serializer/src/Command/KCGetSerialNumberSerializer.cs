using System.Collections.Generic;
using Jalvefen.Windows.Konfort.Contracts;

namespace Jalvefen.Windows.Konfort.Serializer.Command
{
    /// <summary>
    /// Classe contenente i riferimenti ai metodi per serializzare e deserializzare il comando di  
    /// richiesta seriale connesso client.
    /// </summary>
    public class KCGetSerialNumberSerializer : GenericSerializer
    {
        /// <summary>
        /// This is a request with no parameters and a 7-byte frame.
        /// </summary>
        public KCGetSerialNumberSerializer()
        {
            m_AbstractCommand = KCGetSerialNumber.ABSTRACTCOMMAND;
            m_cmdID = KCGetSerialNumber.COMMANDID;
            m_context = (byte)KCGetSerialNumber.CONTEXT;
        }

        protected override List<byte> GetPars(KonfortCommand aCommand, byte idConn)
        {
            return new List<byte>();
        }

        public override KonfortCommand DeSerializeCommand(List<byte> serialized, ref byte idConn, ref List<byte> rawData)
        {
            if (IsDeserializable(in serialized) == false)
                return null;

            // Only the frame check and the context/command-id match decide the result.
            return new KCGetSerialNumber();
        }
    }
}
