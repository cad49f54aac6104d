/*
 * Encodes the connection request as two parameter bytes, the action and then the permission, each
 * cast from its enum to a byte. It rebuilds a KCConnection from those two bytes once the shared
 * frame checks in GenericSerializer pass.
 */
using System;
using System.Collections.Generic;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Enums;

namespace Jalvefen.Windows.Konfort.Serializer.Command
{
    /// <summary>
    /// Classe contenente i riferimenti ai metodi per serializzare e deserializzare il comando di  
    /// richiesta connessione al koonecta server.
    /// </summary>
    public class KCConnectionSerializer : GenericSerializer
    {
        public KCConnectionSerializer()
        {
            m_AbstractCommand = KCConnection.ABSTRACTCOMMAND;
            m_cmdID = KCConnection.COMMANDID;
            m_context = (byte)KCConnection.CONTEXT;
        }

        protected override List<byte> GetPars(KonfortCommand aCommand, byte idConn)
        {
            KCConnection command = aCommand as KCConnection;
            return new List<byte> { (byte)command.Action, (byte)command.Permission };
        }

        public override KonfortCommand DeSerializeCommand(List<byte> serialized, ref byte idConn, ref List<byte> rawData)
        {
            if (IsDeserializable(in serialized) == false)
                return null;

            // ExtractPars throws when the count byte disagrees with the frame length. A malformed
            // frame that passed IsDeserializable therefore raises an exception here instead of
            // returning null.
            List<byte> pars = ExtractPars(in serialized);
            if (pars.Count < 2)
                return null;

            // Enum casts do no range check, so any byte value gives an action or permission,
            // whether it is a named member or not.
            return new KCConnection((CONN_ACTION)pars[0], (PRM_TYPE)pars[1]);
        }
    }
}
