/*
 * Builds a date entry pattern from the current culture's short date pattern, then uses it to
 * format and parse dates typed by the user. InputPattern falls back to yyyy-MM-dd when the culture
 * pattern cannot be reduced to numeric day, month and year. Literal then quotes every other
 * character so that separators are matched exactly.
 */
using System.Globalization;
using System.Text;

namespace LorsaLio.LocalMoney.Features.Data
{
	public static class DateText
	{
		private const string IsoPattern = "yyyy'-'MM'-'dd";
		public static string InputPattern
		{
			get
			{
				string pattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
				var normalized = new StringBuilder(pattern.Length);
				bool hasDay = false;
				bool hasMonth = false;
				bool hasYear = false;
				foreach (char c in pattern)
				{
					switch (c)
					{
						case '"':
						case '\'':
							continue;
						case 'd':
							hasDay = true;
							break;
						case 'M':
							hasMonth = true;
							break;
						case 'y':
							hasYear = true;
							break;
						default:
							// Any other letter, even one the culture had put inside quotes, forces
							// the ISO fallback.
							if (char.IsLetter(c)) return "yyyy-MM-dd";
							break;
					}
					normalized.Append(c);
				}
				string result = normalized.ToString().Trim();
				// Patterns that use day or month names are rejected. For example, dd.MM.yyyy is
				// kept, while d MMM yyyy becomes yyyy-MM-dd.
				return hasDay && hasMonth && hasYear && !result.Contains("ddd") && !result.Contains("MMM") ? result : "yyyy-MM-dd";
			}
		}
		public static string FormatInput(DateTime date)
		{
			return date.ToString(Literal(InputPattern), CultureInfo.CurrentCulture);
		}
		public static string FormatInput(DateTime? date)
		{
			return date.HasValue ? FormatInput(date.Value) : string.Empty;
		}
		public static bool TryParse(string? value, out DateTime date)
		{
			date = default;
			if (string.IsNullOrWhiteSpace(value)) return false;
			value = value.Trim();
			// Parsing is tried in this order: the culture entry pattern, then ISO under the
			// invariant culture, then a lenient parse whose time part is dropped.
			if (DateTime.TryParseExact(value, Literal(InputPattern), CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out date)) return true;
			if (DateTime.TryParseExact(value, IsoPattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)) return true;
			if (DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out date))
			{
				date = date.Date;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Quoting keeps separators such as / or . literal, instead of letting the culture
		/// substitute its own date separator.
		/// </summary>
		private static string Literal(string pattern)
		{
			var result = new StringBuilder(pattern.Length * 2);
			foreach (char c in pattern)
			{
				if (c == 'd' || c == 'M' || c == 'y')
					result.Append(c);
				else
					result.Append('\'').Append(c).Append('\'');
			}
			return result.ToString();
		}
	}
}
