/*
 * Gives the whole seconds between a DateTime and the Unix epoch, truncated to int.
 */
using System;

public static class DateTimeExtension
{
	public static int Timestamp(this DateTime date) 
	{
		return (int)date.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
	}
}
