/*
 * Order request kinds numbered 0 to 4, with None set apart at 0xFF.
 */
namespace Jalvefen.Windows.Konfort.Contracts.Enums
{
    public enum KonfortRequestType
    {
        ORD_GET_LIST,
        ORD_TAKE,
        ORD_PROGRESS,
        ORD_FINISH,
        ORD_DISCHARGE,
        None = 0xFF,
    };
}
