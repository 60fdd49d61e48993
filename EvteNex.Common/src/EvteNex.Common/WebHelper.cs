/*
 * Turns an elapsed TimeSpan into a coarse Chinese "how long ago" phrase.
 */
using System;

namespace EvteNex.Common
{
    public static class WebHelper
    {
        /// <summary>把时间间隔说成"多久以前"</summary>
        public static string GetTimeSpan(TimeSpan span)
        {
            // Thresholds are checked from largest to smallest and each count is truncated, with a
            // year taken as 365 days and a month as 30. So 400 days gives 1年前, 59 days gives 1个月前,
            // and a negative span falls through to 刚刚.
            if (span.TotalDays >= 365) return (int)(span.TotalDays / 365) + "年前";
            if (span.TotalDays >= 30) return (int)(span.TotalDays / 30) + "个月前";
            if (span.TotalDays >= 1) return (int)span.TotalDays + "天前";
            if (span.TotalHours >= 1) return (int)span.TotalHours + "小时前";
            if (span.TotalMinutes >= 1) return (int)span.TotalMinutes + "分钟前";
            return "刚刚";
        }
    }
}
