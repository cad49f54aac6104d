/*
 * Describes a readable file that reports its RAPP_FILE_ID and converts to and from a byte array.
 */
using Jalvefen.Windows.Konfort.Contracts.Enums;

namespace Jalvefen.Windows.Konfort.Contracts.Interfaces
{
    public interface IKonfortReadFile
    {
        RAPP_FILE_ID FileId { get; }

        byte[] Serialize();

        void Deserialize(byte[] file);
    }
}
