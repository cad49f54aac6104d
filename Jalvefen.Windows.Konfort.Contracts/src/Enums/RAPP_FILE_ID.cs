/*
 * File identifiers numbered from 0, with NONE at -1; RAPP_MAX_FILES, value 5, counts the real
 * identifiers.
 */
namespace Jalvefen.Windows.Konfort.Contracts.Enums
{
    public enum RAPP_FILE_ID
    {
        NONE = -1,
        RAPP_FILE_INFO = 0,
        RAPP_FILE_REPORT,
        RAPP_FILE_REPORT_OFFSET,
        RAPP_FILE_ASA_REPORT,
        RAPP_FILE_ASA_LIST,
        RAPP_MAX_FILES
    };
}
