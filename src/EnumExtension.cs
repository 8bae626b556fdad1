using System;

public static class EnumExtension{

	public static bool Compare(this Enum EnumCompare, string Name)
	{
		return EnumCompare.ToString() == Name;
	}

	public static void TryParseEnum(this Enum EnumStruct, string value, out Enum result)
	{
		result = (Enum)Enum.Parse(EnumStruct.GetType(), value);
	}
}
