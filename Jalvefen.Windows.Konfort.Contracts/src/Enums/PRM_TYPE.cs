/*
 * Permission kinds numbered 0 to 3; PERMISSION_TYPE_SIZE equals their count, 4.
 */
namespace Jalvefen.Windows.Konfort.Contracts.Enums
{
    public enum PRM_TYPE
    {
        PRM_READ = 0
        , PRM_MONITOR
        , PRM_WRITE
        , PRM_EXECUTION
        , PERMISSION_TYPE_SIZE
    }
}
