/*
 * Byte helpers used by the client and server sockets: copying the first bytes of a receive buffer,
 * cutting a payload into blocks of MAXBLOCKSIZE, and printing a buffer to the console in hex.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvefen.Windows.Konfort.ChannelSocket {
    public class ChannelUtils {
        /// <summary>
        /// Size of one file block; both sockets treat a block shorter than this as the end of a
        /// transfer.
        /// </summary>
        public const int MAXBLOCKSIZE = 248;
        public static List<byte> GetSub(byte[] inArray, int count) {
            var outArray = new List<byte>();
            var sub = inArray.Take(count);
            foreach (var value in sub) {
                outArray.Add(value);
            }

            return outArray;
        }

        public static IEnumerable<List<T>> SplitList<T>(List<T> locations, int nSize) {
            for (var i = 0; i < locations.Count; i += nSize) {
                // The last range is shorter: 600 bytes with nSize 248 give 248, 248 and 104, and
                // an empty list gives no ranges at all.
                yield return locations.GetRange(i, Math.Min(nSize, locations.Count - i));
            }
        }

        public static void PrintDebug(string trailer, byte[] rawMessage, int length) {
            Console.WriteLine(trailer);
            if (rawMessage.Length < length) {
                Console.WriteLine("Error: array tio short");
                return;
            }
            Console.WriteLine(BitConverter.ToString(rawMessage, 0, length));
        }

    }
}
