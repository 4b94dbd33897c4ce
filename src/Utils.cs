/*
 * IsEmpty is true when Count is zero; a null collection throws.
 */
namespace Daldevel.Utils;

public static class CollectionExtensions
{
    public static bool IsEmpty<T>(this ICollection<T> collection) => collection.Count == 0;
}
