/*
 * Version kinds numbered 0 to 5 in declaration order.
 */
namespace Jalvefen.Windows.Konfort.Contracts.Enums
{
    public enum TVER_TYPE
    {
        TVER_BOOT = 0,
        TVER_APP_USER,
        TVER_DB,
        TVER_LG,
        TVER_CANIO,
        TVER_CANREL,
    };
}
