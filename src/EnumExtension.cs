/*
 * Enum helpers: compare a value to a name by its ToString text, and parse a string into the
 * receiver's enum type.
 */
using System;

public static class EnumExtension{

	public static bool Compare(this Enum enumValue, string name)
	{
		return enumValue.ToString() == name;
	}

	public static void TryParseEnum(this Enum enumValue, string value, out Enum result)
	{
		result = (Enum)Enum.Parse(enumValue.GetType(), value);
	}
}
