/*
 * Forwards to string.IsNullOrWhiteSpace: true for null, empty or whitespace-only text.
 */
namespace FenlaVex
{
    public static class StringEx
    {
        public static bool IsNullOrWhiteSpace(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
