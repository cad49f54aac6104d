/*
 * Writable file identifiers: one real entry at 0, and NONE at 0xFF.
 */
namespace Jalvefen.Windows.Konfort.Contracts.Enums
{
    public enum WFILE_UPDATE_ID
    {
        WFILE_FILE_ASA_REPORT = 0,
        NONE = 0xFF,
    };
}
