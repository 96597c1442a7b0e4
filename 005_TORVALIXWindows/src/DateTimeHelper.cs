using System;
using System.Text;

namespace TORVALIX.Windows
{
	internal class DateTimeHelper
	{
		/// <summary>
		/// Converts a UTC DateTime to a string that can be displayed in the current time zone.
		/// </summary>
		public static string ConvertToString(DateTime value)
		{
			StringBuilder sb = new StringBuilder();
			DateTime now = DateTime.Now;
			DateTime valueLocal = value.ToLocalTime();

			// check for "yesterday" first
			if (valueLocal.Date != now.Date)
			{
				// Only the calendar day before today becomes "yesterday"; any older or future day
				// falls back to a short date.
				if (valueLocal.Date == now.Date.AddDays(-1))
				{
					sb.Append("yesterday");
				}
				else
				{
					// Uses the current culture's date separator, e.g. 3/7/24 for 7 March 2024.
					sb.Append(valueLocal.ToString("M/d/yy"));
				}
				sb.Append(" ");
			}

			// Today's values show only the time, e.g. "3:05pm"; other days get a prefix such as
			// "yesterday 3:05pm".
			sb.Append(valueLocal.ToString("h:mm"));

			// The designator comes from the current culture and may be empty where it has none.
			string am_pm = valueLocal.ToString("tt");
			sb.Append(am_pm.ToLower());

			return sb.ToString();
		}

		/// <summary>
		/// Converts a UTC DateTime to an elapsed time string, eg, 7 days
		/// </summary>
		public static string ConvertToElpasedTimeString(DateTime value)
		{
			StringBuilder sb = new StringBuilder();
			DateTime now = DateTime.Now;
			DateTime valueLocal = value.ToLocalTime();

			TimeSpan elapsed = now.Subtract(valueLocal);
			// Anything under one whole day is shown in hours or minutes instead.
			if (elapsed.TotalDays >= 1)
			{
				if (elapsed.TotalDays > 30)
				{
					// Months are counted as 30-day blocks and floored, so 59 days shows "1 month"
					// and 61 days "2 months".
					int months = (int)Math.Floor(elapsed.TotalDays / 30);
					sb.Append(months.ToString() + " month");
					if (months >= 2)
					{
						sb.Append("s");
					}
				}
				else
				{
					// Days are rounded, so 1.4 days shows "1 day" and 29.6 days "30 days".
					int days = (int)Math.Round(elapsed.TotalDays);
					sb.Append(days.ToString() + " day");
					if (days >= 2)
					{
						sb.Append("s");
					}
				}
			}
			else
			{
				// Exactly 60 minutes still shows as minutes; 61 to about 1439 minutes shows as
				// rounded hours, e.g. 90 minutes shows "2 hours".
				if (elapsed.TotalMinutes > 60)
				{
					int hours = (int)Math.Round(elapsed.TotalHours);
					sb.Append(hours.ToString() + " hour");
					if (hours >= 2)
					{
						sb.Append("s");
					}
				}
				else
				{
					// round up to a minimum of one minute
					sb.Append(Math.Max(1, Math.Round(elapsed.TotalMinutes)).ToString() + " minutes");
				}
			}

			return sb.ToString();
		}
	}
}
