/*
 * Write-status command codes, set explicitly to 20, 21 and 22.
 */
namespace Jalvefen.Windows.Konfort.Contracts.Enums
{
    public enum writestatus_cmd
    {
        CMND_WALARM = 20,
        CMND_CLEAR_ASA_REPORT_DATA = 21,
        CMND_UPDATE_FILE = 22,
    };
}
