/*
 * Relabels a DateTime as Unspecified kind and keeps its ticks unchanged; null passes through as
 * null.
 */
using System;

namespace Core.Helpers
{
    public static class DateTimeHelper
    {
        public static DateTime? ToFloating(DateTime? dt)
        {
            if (!dt.HasValue) return null;
            return DateTime.SpecifyKind(dt.Value, DateTimeKind.Unspecified);
        }
    }
}
