namespace GarreLor.Shared;

/// <summary>
/// Store product identifiers for Premium. Kept in the shared module so every
/// consumer agrees on a single set of IDs — the store consoles have to be
/// configured with these exact strings.
/// </summary>
public static class IapProductIds
{
    // --- Apple ---
    public const string AppleMonthly = "io.briverex.garrelor.premium.monthly";
    /// <summary>
    /// Store ids differ per platform, so each store has its own constants even where strings
    /// coincide.
    /// </summary>
    public const string AppleYearly = "io.briverex.garrelor.premium.annual";

    /// <summary>
    /// Earlier yearly identifier, provisioned with a one-month duration. Kept so
    /// purchases made under it are still recognised.
    /// </summary>
    public const string AppleYearlyLegacyMonthlyDuration = "io.briverex.garrelor.premium.yearly";

    // --- Google Play ---
    public const string GoogleMonthly = "garrelor_premium_monthly";
    /// <summary>
    /// Google, Amazon and Samsung share these exact strings; a SKU alone does not tell the store
    /// apart.
    /// </summary>
    public const string GoogleYearly = "garrelor_premium_yearly";

    // --- Amazon Appstore: one parent subscription with a term per period ---
    public const string AmazonParent = "garrelor_premium";
    /// <summary>
    /// Amazon terms equal the Google and Samsung ids, so IsAmazonSubscriptionTerm is true for those
    /// SKUs too.
    /// </summary>
    public const string AmazonMonthly = "garrelor_premium_monthly";
    public const string AmazonYearly = "garrelor_premium_yearly";

    // --- Samsung Galaxy Store ---
    public const string SamsungMonthly = "garrelor_premium_monthly";
    /// <summary>
    /// Changing any of these strings requires matching the store console configuration.
    /// </summary>
    public const string SamsungYearly = "garrelor_premium_yearly";

    /// <summary>
    /// True for the two concrete Amazon subscription SKUs. Not the
    /// <see cref="AmazonParent"/> family id.
    /// </summary>
    public static bool IsAmazonSubscriptionTerm(string sku) =>
        string.Equals(sku, AmazonMonthly, StringComparison.Ordinal)
        || string.Equals(sku, AmazonYearly, StringComparison.Ordinal);

    /// <summary>
    /// True for the parent subscription of the Amazon family; the terms are
    /// answered by <see cref="IsAmazonSubscriptionTerm"/>.
    /// </summary>
    public static bool IsAmazonSubscriptionParent(string sku) =>
        string.Equals(sku, AmazonParent, StringComparison.Ordinal);
}
