/*
 * Service command codes; the connect command, at 0, is the only one defined.
 */
namespace Jalvefen.Windows.Konfort.Contracts.Enums
{
    public enum service_cmd
    {
        CMND_CONN = 0,
    };
}
