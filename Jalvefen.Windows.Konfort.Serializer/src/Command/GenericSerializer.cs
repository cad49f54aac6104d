using System;
using System.Collections.Generic;
using Jalvefen.Windows.Konfort.Contracts;
using Jalvefen.Windows.Konfort.Contracts.Enums;

namespace Jalvefen.Windows.Konfort.Serializer.Command
{
    /// <summary>
    /// Classe astratta da estendere per i serializzatori delle varie commands da inviare/ricevere
    /// </summary>
    public abstract class GenericSerializer
    {
        /// <summary>
        /// Frame delimiters. The first byte must be STX and the last byte must be ETX.
        /// </summary>
        const byte STX = 0x02;
        const byte ETX = 0x03;

        /// <summary>
        /// The prefix is STX, id conn, context, cmd id and par count, which is 5 bytes. The suffix
        /// is the checksum and ETX, which is 2 bytes.
        /// </summary>
        const int SUFFIXSIZE = 2;
        const int PREFIXSIZE = 5;

        /// <summary>
        /// The par-count byte sits at index 4, and the parameters start at index 5.
        /// </summary>
        const int PARSSIZEOFFSET = 4;
        const int PARSOFFSET = 5;

        /// <summary>
        /// Each subclass constructor sets these. They decide which commands and frames this
        /// serializer accepts.
        /// </summary>
        protected AbstractCommands m_AbstractCommand;
        protected byte m_cmdID;
        protected byte m_context;

        /// <summary>
        /// Serializza un comando in un array di byte pronto per essere trasmesso su rete.
        /// Il formato generico di un comando serializzato è il seguente, ciascun campo è espresso in byte:
        /// (STX, ID CONN, CONTEXT, ID CMD, N BYTE PARS, parsx, CHECKSUM, ETX) dove:
        /// STX è STARTtext
        /// ETX è ENDtext
        /// ID CONN è l'ID della connessione del client, viene settato dal chiamante.
        /// CHECK è pari alla somma di tutti i byte dalla componente ID CONN ad i parametri.
        /// </summary>
        /// <param name="aCommand">Comando da serializzare</param>
        /// <param name="idConn">ID della connessione del client</param>
        /// <returns>Array di byte pronto per la trasmissione, null in caso di errore.</returns>
        public List<byte> SerializeCommand(KonfortCommand aCommand, byte idConn)
        {
            return SerializeCommand(aCommand, idConn, null);
        }

        /// <summary>
        /// Serializza un comando in un array di byte pronto per essere trasmesso su rete.
        /// </summary>
        /// <param name="aCommand">Comando da serializzare</param>
        /// <param name="idConn">ID della connessione del client</param>
        /// <param name="rawData">Ogni dato aggiuntivo necessario per la serializzazione</param>
        /// <returns>Array di byte pronto per la trasmissione, null in caso di errore.</returns>
        public List<byte> SerializeCommand(KonfortCommand aCommand, byte idConn, List<byte> rawData)
        {
            // A null result means the command is of another type, which lets the dispatcher move
            // on to the next serializer.
            List<byte> serializedCommand = Initialize(in aCommand, idConn);
            if (serializedCommand == null)
                return null;

            // When rawData is null, the overload without rawData is chosen.
            if (rawData == null)
                AddPars(ref serializedCommand, GetPars(aCommand, idConn));
            else
                AddPars(ref serializedCommand, GetPars(aCommand, idConn, rawData));

            Finalize(ref serializedCommand);

            return serializedCommand;
        }

        /// <summary>
        /// DeSerializza un comando in un array di byte ricevuto tramite rete in un comando KonfortCommand.
        /// </summary>
        /// <param name="serialized">Array di byte ricevuti dalla rete</param>
        /// <param name="idConn">ID della connessione ricevuto e deserializzato dalla rete per la gestione del client</param>
        /// <returns>Comando deserializzato</returns>
        public abstract KonfortCommand DeSerializeCommand(List<byte> serialized, ref byte idConn, ref List<byte> rawData);

        protected abstract List<byte> GetPars(KonfortCommand aCommand, byte idConn);
        protected virtual List<byte> GetPars(KonfortCommand aCommand, byte idConn, List<byte> rawData) { return GetPars(aCommand, idConn); }

        protected List<byte> Initialize(in KonfortCommand aCommand, byte idconn)
        {
            if (aCommand.AbstractCommand != m_AbstractCommand)
                return null;

            return (new List<byte> { STX, idconn, (byte)aCommand.m_Context, aCommand.m_CommandID });
        }

        protected void AddPars(ref List<byte> inCommand, List<byte> pars)
        {
            // The parameter count is stored in a single byte.
            inCommand.Add((byte)pars.Count);
            foreach (byte par in pars)
                inCommand.Add(par);
        }

        /// <summary>
        /// The checksum covers id conn through the last parameter, and byte addition wraps modulo
        /// 256. Example: for 02 01 00 05 00 the checksum is 01+00+05+00 = 06, so the frame ends 06
        /// 03.
        /// </summary>
        protected void Finalize(ref List<byte> inCommand)
        {
            byte checksum = 0x00;
            // The loop starts at 1 to leave STX out of the sum.
            for (int i = 1; i < inCommand.Count; i++)
                checksum += inCommand[i];

            inCommand.Add(checksum);
            inCommand.Add(ETX);
        }

        protected bool IsDeserializable(in List<byte> inCommand)
        {
            // The minimum is 7 bytes, which is a frame with no parameters. This length check must
            // come first so that the index reads below stay in range.
            if (inCommand == null || inCommand.Count < PREFIXSIZE + SUFFIXSIZE)
                return false;

            if (CheckSTARTEND(inCommand) == false)
                return false;

            if (CheckChecksum(in inCommand) == false)
                return false;

            if (inCommand[2] != m_context)
                return false;

            if (inCommand[3] != m_cmdID)
                return false;

            return true;
        }

        protected bool CheckSTARTEND(List<byte> inCommand)
        {
            if (inCommand[0] != STX)
                return false;

            if (inCommand[inCommand.Count - 1] != ETX)
                return false;

            return true;
        }

        protected bool CheckChecksum(in List<byte> inCommand)
        {
            byte checkComputed = 0x00;
            // The sum stops before the checksum and ETX. It must cover exactly the same range as
            // Finalize.
            for (int i = 1; i < inCommand.Count - 2; i++)
                checkComputed += inCommand[i];

            return checkComputed == inCommand[inCommand.Count - 2];
        }

        protected List<byte> ExtractPars(in List<byte> inCommand)
        {
            List<byte> pars = new List<byte>();
            byte parsSize = inCommand[PARSSIZEOFFSET];

            // This throws rather than returning null. Example: a par count of 2 requires a frame
            // of exactly 5+2+2 = 9 bytes.
            if ((inCommand.Count != PREFIXSIZE + parsSize + SUFFIXSIZE))
                throw (new Exception("ExtractPars failed: size missmatch"));

            for (int i = 0; i < parsSize; i++)
                pars.Add(inCommand[i + PARSOFFSET]);

            return pars;
        }
    }
}
