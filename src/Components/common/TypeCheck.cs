using System;
using System.Globalization;

namespace renrato.Components.common
{
	/// <summary>Lenient conversions of the values that pages, rowset XML and workbooks hand to the components.</summary>
	public class TypeCheck
	{
		/// <summary>The number in a value; 0 for null, DBNull, empty text and text that is not a number.</summary>
		public static double ToDouble(object value)
		{
			if (value == null || value == DBNull.Value)
				return 0;
			if (value is IConvertible && !(value is string))
			{
				try { return Convert.ToDouble(value, CultureInfo.InvariantCulture); }
				catch { return 0; }
			}
			return ToDouble(value.ToString());
		}

		/// <summary>The number in a text written with '.' as decimal point; 0 when there is none.</summary>
		public static double ToDouble(string value)
		{
			double result;
			if (value == null || !double.TryParse(value.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
				return 0;
			return result;
		}

		/// <summary>A GUID text in the form SQL Server prints it inside braces: {XXXXXXXX-...}; null stays null.</summary>
		public static string ChkSeqno(string seqno)
		{
			if (seqno == null)
				return null;
			seqno = seqno.Trim();
			if (seqno == "")
				return seqno;
			if (!seqno.StartsWith("{"))
				seqno = "{" + seqno;
			if (!seqno.EndsWith("}"))
				seqno = seqno + "}";
			return seqno.ToUpper();
		}

		/// <summary>Whether the text is a date.</summary>
		public static bool IsDate(string value)
		{
			DateTime date;
			return value != null && DateTime.TryParse(value, out date);
		}

		/// <summary>Substring that gives what there is of the text instead of throwing when it is shorter.</summary>
		public static string SubString(string value, int start, int length)
		{
			if (value == null || start >= value.Length)
				return "";
			if (start + length > value.Length)
				length = value.Length - start;
			return value.Substring(start, length);
		}
	}
}
