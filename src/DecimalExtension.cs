/*
 * Formats a decimal amount as a price string for a currency code by looking up a composite format
 * pattern in a fixed table. Each pattern places the symbol before or after a single {0}
 * placeholder and sets the decimals: "0.##" rounds to at most two places and drops trailing zeros,
 * "0.000" always shows three, and "#" rounds to a whole number. Codes missing from the table fall
 * back to the bare number with no symbol. Numbers use the current culture, so the decimal
 * separator follows the device locale.
 */
using System.Collections.Generic;

public static class DecimalExtension {

    /// <summary>
    /// Keys match with the default case-sensitive comparison, so "usd" misses the table and takes
    /// the fallback. With the "#" patterns a zero amount prints no digits, because that specifier
    /// omits an insignificant zero.
    /// </summary>
    private static readonly Dictionary<string, string> FormatByCurrencyCode = new Dictionary<string, string>
    {
        {"ETB", "Br{0:0.##}"},
        {"BYN", "{0:0.##} руб."},
        {"BYR", "{0:0.##} руб."},
        {"RUB", "{0:0.##} руб."},
        {"ZAR", "R{0:0.##}"},
        {"AED", "{0:0.##} د.إ.\u200F"},
        {"BHD", "{0:0.000} د.ب.\u200F"},
        {"DZD", "{0:0.##} د.ج.\u200F"},
        {"EGP", "{0:0.##} ج.م.\u200F"},
        {"IQD", "{0:0.##} د.ع.\u200F"},
        {"JOD", "{0:0.000} د.ا.\u200F"},
        {"KWD", "{0:0.000} د.ك.\u200F"},
        {"LBP", "{0:0.##} ل.ل.\u200F"},
        {"LYD", "{0:0.000} د.ل.\u200F"},
        {"MAD", "{0:0.##} د.م.\u200F"},
        {"OMR", "{0:0.000} ر.ع.\u200F"},
        {"QAR", "{0:0.##} ر.ق.\u200F"},
        {"SAR", "{0:0.##} ر.س.\u200F"},
        {"SYP", "{0:0.##} ل.س.\u200F"},
        {"TND", "{0:0.000} د.ت.\u200F"},
        {"YER", "{0:0.##} ر.ي.\u200F"},
        {"CLP", "$ {0:0.##}"},
        {"INR", "₹ {0:0.##}"},
        {"AZN", "₼ {0:0.##}"},
        {"NGN", "₦ {0:0.##}"},
        {"CNY", "¥{0:0.##}"},
        {"USD", "${0:0.##}"},
        {"GBP", "£{0:0.##}"},
        {"EUR", "€ {0:0.##}"},
        {"CHF", "CHF {0:0.##}"},
        {"MVR", "{0:0.##} ރ."},
        {"BTN", "Nu.{0:0.##}"},
        {"XCD", "EC${0:0.##}"},
        {"AUD", "${0:0.##}"},
        {"BZD", "${0:0.##}"},
        {"CAD", "${0:0.##}"},
        {"HKD", "${0:0.##}"},
        {"IDR", "Rp{0:#}"},
        {"JMD", "${0:0.##}"},
        {"MYR", "RM{0:0.##}"},
        {"NZD", "${0:0.##}"},
        {"PHP", "₱{0:0.##}"},
        {"SGD", "${0:0.##}"},
        {"TTD", "${0:0.##}"},
        {"XDR", "XDR{0:0.##}"},
        {"ARS", "$ {0:0.##}"},
        {"BOB", "Bs{0:0.##}"},
        {"COP", "$ {0:#}"},
        {"CRC", "₡{0:#}"},
        {"CUP", "${0:0.##}"},
        {"DOP", "${0:0.##}"},
        {"GTQ", "Q{0:0.##}"},
        {"HNL", "L{0:0.##}"},
        {"MXN", "${0:0.##}"},
        {"NIO", "C${0:0.##}"},
        {"PAB", "B/.{0:0.##}"},
        {"PEN", "S/.{0:0.##}"},
        {"PYG", "₲ {0:#}"},
        {"UYU", "$ {0:0.##}"},
        {"VEF", "Bs.{0:0.##}"},
        {"IRR", "{0:#/00}ريال"},
        {"JPY", "¥{0:#}"},
        {"DKK", "kr.{0:0.##}"},
        {"KRW", "₩{0:#}"},
        {"LAK", "₭{0:#}"},
        {"MKD", "ден {0:0.##}"},
        {"MNT", "₮ {0:#}"},
        {"BND", "$ {0:0.##}"},
        {"MMK", "K {0:#}"},
        {"NOK", "kr {0:0.##}"},
        {"NPR", "रु {0:0.##}"},
        {"AFN", "{0:#} ؋"},
        {"BRL", "R${0:0.##}"},
        {"RWF", "RF {0:#}"},
        {"LKR", "රු.{0:0.##}"},
        {"SOS", "S{0:#}"},
        {"KES", "Ksh{0:0.##}"},
        {"THB", "฿{0:0.##}"},
        {"ERN", "Nfk{0:0.##}"},
        {"BWP", "P{0:0.##}"},
        {"UZS", "сўм {0:#}"},
        {"MOP", "MOP{0:0.##}"},
        {"TWD", "NT${0:0.##}"},            
    };


    /// <summary>
    /// Example: 4.50m with "USD" gives "$4.5", 1.5m with "BHD" gives "1.500" followed by that
    /// entry's suffix, and 4.50m with an unknown code gives "4.5". A null currencyCode makes
    /// TryGetValue throw ArgumentNullException.
    /// </summary>
    public static string FormatCurrency(this decimal amount, string currencyCode)
    {
        var format = string.Empty;
        if (FormatByCurrencyCode.TryGetValue(currencyCode, out format))
        {
            return string.Format(format, amount);
        }
        else
        {
            // Fallback for unknown codes: the same two-decimal rounding, with no symbol.
            return string.Format("{0:0.##}", amount);
        }
    }

}
