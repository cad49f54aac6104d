/*
 * Declares an empty internal model class with no members or behavior.
 */
namespace Jalvefen.Windows.ASANetwork.Models
{
    internal class ASAOrderCompletedResult
    {
    }
}
