/*
 * Same byte-array round trip as the read-file contract, but identified by WFILE_UPDATE_ID.
 */
using Jalvefen.Windows.Konfort.Contracts.Enums;

namespace Jalvefen.Windows.Konfort.Contracts.Interfaces
{
    public interface IKonfortWriteFile
    {
        WFILE_UPDATE_ID FileId { get; }

        byte[] Serialize();

        void Deserialize(byte[] file);
    }
}
