using System;
using System.Globalization;

namespace GarreLor.App.Shared.Services.Iap;

/// <summary>
/// Resolves the price text shown on IAP buy actions. The store's formatted
/// price is preferred; the catalogue amount is only a formatting fallback
/// for an unresolved product.
/// </summary>
public static class IapPriceDisplay
{
    public static string Resolve(string? storeFormattedPrice, decimal fallbackAmount, string? fallbackCurrency)
    {
        if (storeFormattedPrice is not null)
        {
            // A blank or whitespace-only store price counts as unresolved and falls through to the
            // catalogue amount.
            string trimmed = storeFormattedPrice.Trim();
            if (trimmed.Length > 0)
            {
                return trimmed;
            }
        }

        return FormatCatalogue(fallbackAmount, fallbackCurrency);
    }

    /// <summary>
    /// Formats an amount from the catalogue, defaulting to EUR. The symbol
    /// covers EUR, USD and GBP; other ISO codes fall back to
    /// "<c>{ISO} {AMOUNT}</c>". Amounts carry no thousands separator.
    /// </summary>
    public static string FormatCatalogue(decimal amount, string? currency)
    {
        // The currency code is normalised: " usd " becomes USD and gives "$12.50", while "chf"
        // gives "CHF 12.50".
        string ccy = string.IsNullOrWhiteSpace(currency) ? "EUR" : currency.Trim().ToUpperInvariant();
        // The invariant culture always gives a dot as the decimal mark and exactly two places, so
        // 3.456 becomes "3.46" and 1234 becomes "1234.00".
        string value = amount.ToString("0.00", CultureInfo.InvariantCulture);
        return ccy switch
        {
            "EUR" => $"€{value}",
            "USD" => $"${value}",
            "GBP" => $"£{value}",
            _ => $"{ccy} {value}",
        };
    }

    /// <summary>
    /// Formats cents from the catalogue by converting them to units first.
    /// </summary>
    public static string FormatCatalogueCents(int priceCents, string? currency)
    {
        // The decimal divisor keeps the cents exact: 1999 becomes 19.99 and -5 becomes -0.05.
        return FormatCatalogue(priceCents / 100m, currency);
    }
}
