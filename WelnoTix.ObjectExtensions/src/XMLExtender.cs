/*
 * Extension methods that read values from XML elements and attributes that may be missing,
 * returning an empty string, zero or a fixed fallback date instead of failing on null. Numeric and
 * date values that are present are parsed strictly, so malformed text throws, except in
 * DecimalElementValueNull, which goes through ParseDecimalWithUnit and falls back to zero.
 */
using System;
using System.Diagnostics;
using System.Xml.Linq;

namespace WelnoTix.ObjectExtensions
{
public static class XMLExtender
{


	public static string ElementValueNull(this XElement element)
	{
		return element != null ? element.Value : "";
	}


	public static string ElementValueNull(this XAttribute element)
	{
		if (element == null) Debug.WriteLine("");
		if (element != null) return element.Value;
		return "";
	}
	/// <summary>
	/// Unlike IntElementValueNull, an existing but empty element is not mapped to 0; long.Parse
	/// throws on it.
	/// </summary>
	public static long LongElementValueNull(this XElement element)
	{
		if (element == null) Debug.WriteLine("");
		if (element != null) return long.Parse(element.Value);
		return 0;
	}

	/// <summary>
	/// A missing element yields a fixed fallback date; DateTime.Parse reads present text with the
	/// current culture.
	/// </summary>
	public static DateTime DateTimeElementValueNull(this XElement element)
	{
		if (element == null) Debug.WriteLine("");
		if (element != null) return DateTime.Parse(element.Value);
		return new DateTime(1900, 1, 1);
	}

	/// <summary>
	/// Only exactly empty text maps to 0; whitespace or non-numeric text still throws.
	/// </summary>
	public static int IntElementValueNull(this XElement element)
	{
		if (element == null) Debug.WriteLine("");
		if (element != null && element.Value != "") return int.Parse(element.Value);
		return 0;
	}

	public static int IntElementValueNull(this XAttribute element)
	{
		if (element == null) Debug.WriteLine("");
		if (element != null && element.Value != "") return int.Parse(element.Value);
		return 0;
	}

	public static decimal DecimalElementValueNull(this XElement element)
	{
		if (element == null || string.IsNullOrWhiteSpace(element.Value))
			return 0m;

		return ParseDecimalWithUnit(element.Value);
	}

	/// <summary>
	/// Keeps only digits, commas, dots and minus signs, turns commas into dots and parses with the
	/// invariant culture, so "12,5 kg" becomes "12.5" and yields 12.5. Text with several
	/// separators, such as "1.234,5" becoming "1.234.5", does not parse and yields 0, as do blank
	/// input and any exception.
	/// </summary>
	public static decimal ParseDecimalWithUnit(string value)
	{
		if (string.IsNullOrWhiteSpace(value))
			return 0m;

		try
		{
			string cleaned = System.Text.RegularExpressions.Regex.Replace(value, @"[^\d,.\-]", "").Trim();

			if (string.IsNullOrEmpty(cleaned))
				return 0m;

			cleaned = cleaned.Replace(',', '.');

			if (decimal.TryParse(cleaned, System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign,
							  System.Globalization.CultureInfo.InvariantCulture, out decimal result))
			{
				return result;
			}

			return 0m;
		}
		catch
		{
			return 0m;
		}
	}

	/// <summary>
	/// Uses the invariant culture, so "1.5" reads as 1.5 whatever the machine culture.
	/// </summary>
	public static double DoubleElementValueNull(this XElement element)
	{
		if (element == null) Debug.WriteLine("");
		if (element != null) return double.Parse(element.Value, System.Globalization.CultureInfo.InvariantCulture);
		return 0.0;
	}

	public static string AttributeValueNull(this XElement element, string attributeName)
	{
		if (element == null)
			return "";

		var attributeValue = element.Attribute(attributeName);
		return attributeValue == null ? "" : attributeValue.Value;
	}


	/// <summary>
	/// An absent attribute gives 0, but an empty or non-numeric one throws.
	/// </summary>
	public static int IntAttributeValueNull(this XElement element, string attributeName)
	{
		if (element == null)
			return 0;

		var attributeValue = element.Attribute(attributeName);
		return attributeValue == null ? 0 : int.Parse(attributeValue.Value);
	}

	public static long LongAttributeValueNull(this XElement element, string attributeName)
	{
		if (element == null)
			return 0;

		var attributeValue = element.Attribute(attributeName);
		return attributeValue == null ? 0 : long.Parse(attributeValue.Value);
	}

	public static decimal DecimalAttributeValueNull(this XElement element, string attributeName)
	{
		if (element == null)
			return 0;

		var attributeValue = element.Attribute(attributeName);
		// decimal.Parse uses the invariant culture, like ParseDecimalWithUnit.
		return attributeValue == null ? 0 : decimal.Parse(attributeValue.Value, System.Globalization.CultureInfo.InvariantCulture);
	}


}
}
