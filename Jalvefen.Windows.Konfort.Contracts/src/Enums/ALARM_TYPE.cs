/*
 * Lists alarm kinds; the unnumbered second member implicitly takes value 1.
 */
namespace Jalvefen.Windows.Konfort.Contracts.Enums
{
    public enum ALARM_TYPE
    {
        WALARM_NEW_FW_AVAIBLE = 0,
        WALARM_ASANETWORK_ABORT_ORDER
    };
}
