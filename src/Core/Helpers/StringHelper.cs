/*
 * Extension check that a string is non-null and contains a non-whitespace character.
 */
namespace Core.Helpers
{
    public static class StringHelper
    {
        public static bool StringContainsText(this string str)
        {
            return (!string.IsNullOrEmpty(str) && !string.IsNullOrWhiteSpace(str));
        }
    }
}
