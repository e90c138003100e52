/*
 * Abbreviates numbers for display: 12,345 becomes 12.3K, 250,000 becomes 250K and 15,000,000
 * becomes 15M. Values under 10,000, including negatives, are shown as whole numbers with group
 * separators.
 */
namespace Core.Helpers
{
    public static class NumberHelper
    {
        public static string KiloFormat(double value)
        {
            if (value >= 100000000)
                return (value / 1000000).ToString("#,0M");

            if (value >= 10000000)
                return (value / 1000000).ToString("0.#") + "M";

            if (value >= 100000)
                return (value / 1000).ToString("#,0K");

            if (value >= 10000)
                return (value / 1000).ToString("0.#") + "K";

            return value.ToString("#,0");
        }
    }
}
