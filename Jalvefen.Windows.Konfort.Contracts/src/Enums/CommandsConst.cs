/*
 * Holds the offset that separates reply command codes from request codes.
 */
namespace Jalvefen.Windows.Konfort.Contracts.Enums
{
    public static class CommandsConst
    {
        public const int REPLYOFFSET = 100;
    }
}
