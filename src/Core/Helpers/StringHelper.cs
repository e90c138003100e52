namespace Core.Helpers
{
    public static class StringHelper
    {
        public static bool StringContainsText(string str)
        {
            return (!string.IsNullOrEmpty(str) && !string.IsNullOrWhiteSpace(str));
        }
    }
}
