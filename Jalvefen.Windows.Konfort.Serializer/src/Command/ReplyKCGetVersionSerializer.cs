/*
 * Converts the version reply between an object and ten parameter bytes. These are the result code,
 * then the major, minor and debug numbers as two-byte little-endian pairs, then three name
 * characters of one byte each. GetPars splits each number into a low and a high byte, and getUS
 * joins them back in DeSerializeCommand.
 */
using System;
using System.Collections.Generic;
using Jalvefen.Windows.Konfort.Contracts;

namespace Jalvefen.Windows.Konfort.Serializer.Command
{
    public class ReplyKCGetVersionSerializer : GenericSerializer
    {
        public ReplyKCGetVersionSerializer()
        {
            m_AbstractCommand = ReplyKCGetVersion.ABSTRACTCOMMAND;
            m_cmdID = ReplyKCGetVersion.COMMANDID;
            m_context = (byte)ReplyKCGetVersion.CONTEXT;
        }

        protected override List<byte> GetPars(KonfortCommand aCommand, byte idConn)
        {
            var serialized = new List<byte>() { (aCommand as KonfortReply).Result };

            var version = aCommand as ReplyKCGetVersion;
            byte LSB = (byte)(version.Major % 256);
            // Subtracting the low byte before dividing makes the high byte exact: Major 300 gives
            // LSB 44 and MSB (300 - 44) / 256 = 1.
            byte MSB = (byte)((version.Major - LSB) / 256);
            serialized.Add(LSB);
            serialized.Add(MSB);

            LSB = (byte)(version.Minor % 256);
            MSB = (byte)((version.Minor - LSB) / 256);
            serialized.Add(LSB);
            serialized.Add(MSB);

            LSB = (byte)(version.Debug % 256);
            MSB = (byte)((version.Debug - LSB) / 256);
            serialized.Add(LSB);
            serialized.Add(MSB);

            // Each name character is cut to its low byte, so only characters up to 255 come back
            // unchanged.
            serialized.Add((byte)version.NameRes0);
            serialized.Add((byte)version.NameRes1);
            serialized.Add((byte)version.NameRes2);

            return serialized;
        }

        private UInt16 getUS(byte LSB, byte MSB)
        {
            // Reverses the split in GetPars: LSB 44 and MSB 1 give 44 + 1 * 256 = 300.
            return (UInt16)(LSB + MSB * 256);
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
                // A failed reply reports version 0.0.0 with the fixed name characters A, B and C.
                return new ReplyKCGetVersion(ret, 0, 0, 0, 'A', 'B', 'C');
            }

            UInt16 major = getUS(pars[1], pars[2]);
            UInt16 minor = getUS(pars[3], pars[4]);
            UInt16 debug = getUS(pars[5], pars[6]);
            char name0 = (char)pars[7];
            char name1 = (char)pars[8];
            char name2 = (char)pars[9];

            return new ReplyKCGetVersion(ret, major, minor, debug, name0, name1, name2);
        }
    }
}
