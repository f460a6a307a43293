/*
 * Builds the country picker list from one fixed table of ISO codes with English and German names.
 * ForCulture reads the shared All table, which is never changed, and picks German names when the
 * culture's language is German and English names otherwise. The first PinnedCount rows keep their
 * table order at the top. Every later row is sorted by its chosen name using that culture's
 * case-insensitive rules. Each call builds a new list, so callers share no mutable state and need
 * no setup beyond passing a non-null culture.
 */
using System.Globalization;

namespace GarreLor.App.Shared.Data;

/// <summary>Static ISO country shortlist; culture picks the English or German name.</summary>
public static class CountryList
{
    /// <summary>How many entries sit at the top of the list in their own order (DE/AT/CH).</summary>
    public const int PinnedCount = 3;

    /// <summary>
    /// The shortlist in presentation order for the given culture: the first <see cref="PinnedCount"/> entries in their own order, then the
    /// rest sorted by the culture's display name. Ordering is purely presentational; the emitted pairs are unchanged.
    /// </summary>
    public static IReadOnlyList<(string Code, string Name)> ForCulture(CultureInfo culture)
    {
        // A null culture throws here, before any list work starts, rather than failing later
        // inside the comparer or the property read.
        ArgumentNullException.ThrowIfNull(culture);
        // Only the two-letter language is checked, so de-DE, de-AT and de-CH all get German names.
        // Any other language, for example fr-FR, gets English names.
        var german = string.Equals(culture.TwoLetterISOLanguageName, "de", StringComparison.OrdinalIgnoreCase);
        // The comparer follows the caller's culture even when English names were chosen. So fr-FR
        // sorts the English names by French rules. Because it ignores case, names that differ only
        // in letter case compare as equal.
        var comparer = StringComparer.Create(culture, ignoreCase: true);
        // The pinned rows are never sorted. Their second tuple element takes the name Name from
        // the declared target type, so no explicit label is needed. The query is lazy and runs
        // only when AddRange enumerates it below.
        IEnumerable<(string Code, string Name)> pinned = All.Take(PinnedCount).Select(c => (c.Code, german ? c.De : c.En));
        // Here the Name label must be written out, because OrderBy reads c.Name before any target
        // type applies. Culture-aware sorting places umlauts among their base letters. With German
        // names, Afghanistan comes before Ägypten, which comes before Albanien. An ordinal sort
        // would push Ägypten after every name starting with A to Z. OrderBy is stable, so rows
        // whose names compare equal keep their table order.
        var rest = All.Skip(PinnedCount).Select(c => (c.Code, Name: german ? c.De : c.En)).OrderBy(c => c.Name, comparer);
        // A fresh list for each call means one caller's result can never affect another's.
        var ordered = new List<(string Code, string Name)>();
        // Adding the pinned rows first gives the output its order: DE, AT and CH at indexes 0 to
        // 2, then the sorted rest. No row is filtered out, so the result holds exactly All.Count
        // entries.
        ordered.AddRange(pinned);
        // This is where the deferred sort actually runs, once per call, over all rows after the
        // pinned ones.
        ordered.AddRange(rest);
        // The read-only wrapper stops callers from adding, removing or replacing entries through
        // the returned list. Each caller still gets its own underlying list.
        return ordered.AsReadOnly();
    }

    /// <summary>Code, English name, German name.</summary>
    public static readonly IReadOnlyList<(string Code, string En, string De)> All =
    [
        // Pinned at the TOP of the list (always shown first, in this order, localised): DE / AT / CH.
        ("DE", "Germany", "Deutschland"),
        ("AT", "Austria", "Österreich"),
        ("CH", "Switzerland", "Schweiz"),
        ("AF", "Afghanistan", "Afghanistan"), ("AL", "Albania", "Albanien"), ("DZ", "Algeria", "Algerien"),
        ("AD", "Andorra", "Andorra"), ("AO", "Angola", "Angola"), ("AG", "Antigua and Barbuda", "Antigua und Barbuda"),
        ("AR", "Argentina", "Argentinien"), ("AM", "Armenia", "Armenien"), ("AU", "Australia", "Australien"),
        ("AZ", "Azerbaijan", "Aserbaidschan"), ("BS", "Bahamas", "Bahamas"), ("BH", "Bahrain", "Bahrain"),
        ("BD", "Bangladesh", "Bangladesch"), ("BB", "Barbados", "Barbados"), ("BY", "Belarus", "Belarus"),
        ("BE", "Belgium", "Belgien"), ("BZ", "Belize", "Belize"), ("BJ", "Benin", "Benin"),
        ("BT", "Bhutan", "Bhutan"), ("BO", "Bolivia", "Bolivien"), ("BA", "Bosnia and Herzegovina", "Bosnien und Herzegowina"),
        ("BW", "Botswana", "Botsuana"), ("BR", "Brazil", "Brasilien"), ("BN", "Brunei", "Brunei"),
        ("BG", "Bulgaria", "Bulgarien"), ("BF", "Burkina Faso", "Burkina Faso"), ("BI", "Burundi", "Burundi"),
        ("CV", "Cabo Verde", "Kap Verde"), ("KH", "Cambodia", "Kambodscha"), ("CM", "Cameroon", "Kamerun"),
        ("CA", "Canada", "Kanada"), ("CF", "Central African Republic", "Zentralafrikanische Republik"), ("TD", "Chad", "Tschad"),
        ("CL", "Chile", "Chile"), ("CN", "China", "China"), ("CO", "Colombia", "Kolumbien"),
        ("KM", "Comoros", "Komoren"), ("CD", "Congo, Democratic Republic of the", "Demokratische Republik Kongo"),
        ("CG", "Congo, Republic of the", "Republik Kongo"), ("CR", "Costa Rica", "Costa Rica"), ("CI", "Côte d'Ivoire", "Elfenbeinküste"),
        ("HR", "Croatia", "Kroatien"), ("CU", "Cuba", "Kuba"), ("CY", "Cyprus", "Zypern"),
        ("CZ", "Czechia", "Tschechien"), ("DK", "Denmark", "Dänemark"), ("DJ", "Djibouti", "Dschibuti"),
        ("DM", "Dominica", "Dominica"), ("DO", "Dominican Republic", "Dominikanische Republik"), ("EC", "Ecuador", "Ecuador"),
        ("EG", "Egypt", "Ägypten"), ("SV", "El Salvador", "El Salvador"), ("GQ", "Equatorial Guinea", "Äquatorialguinea"),
        ("ER", "Eritrea", "Eritrea"), ("EE", "Estonia", "Estland"), ("SZ", "Eswatini", "Eswatini"),
        ("ET", "Ethiopia", "Äthiopien"), ("FJ", "Fiji", "Fidschi"), ("FI", "Finland", "Finnland"),
        ("FR", "France", "Frankreich"), ("GA", "Gabon", "Gabun"), ("GM", "Gambia", "Gambia"),
        ("GE", "Georgia", "Georgien"), ("GH", "Ghana", "Ghana"), ("GR", "Greece", "Griechenland"),
        ("GD", "Grenada", "Grenada"), ("GT", "Guatemala", "Guatemala"), ("GN", "Guinea", "Guinea"),
        ("GW", "Guinea-Bissau", "Guinea-Bissau"), ("GY", "Guyana", "Guyana"), ("HT", "Haiti", "Haiti"),
        ("VA", "Holy See", "Heiliger Stuhl"), ("HN", "Honduras", "Honduras"), ("HU", "Hungary", "Ungarn"),
        ("IS", "Iceland", "Island"), ("IN", "India", "Indien"), ("ID", "Indonesia", "Indonesien"),
        ("IR", "Iran", "Iran"), ("IQ", "Iraq", "Irak"), ("IE", "Ireland", "Irland"),
        ("IL", "Israel", "Israel"), ("IT", "Italy", "Italien"), ("JM", "Jamaica", "Jamaika"),
        ("JP", "Japan", "Japan"), ("JO", "Jordan", "Jordanien"), ("KZ", "Kazakhstan", "Kasachstan"),
        ("KE", "Kenya", "Kenia"), ("KI", "Kiribati", "Kiribati"), ("KW", "Kuwait", "Kuwait"),
        ("KG", "Kyrgyzstan", "Kirgisistan"), ("LA", "Laos", "Laos"), ("LV", "Latvia", "Lettland"),
        ("LB", "Lebanon", "Libanon"), ("LS", "Lesotho", "Lesotho"), ("LR", "Liberia", "Liberia"),
        ("LY", "Libya", "Libyen"), ("LI", "Liechtenstein", "Liechtenstein"), ("LT", "Lithuania", "Litauen"),
        ("LU", "Luxembourg", "Luxemburg"), ("MG", "Madagascar", "Madagaskar"), ("MW", "Malawi", "Malawi"),
        ("MY", "Malaysia", "Malaysia"), ("MV", "Maldives", "Malediven"), ("ML", "Mali", "Mali"),
        ("MT", "Malta", "Malta"), ("MH", "Marshall Islands", "Marshallinseln"), ("MR", "Mauritania", "Mauretanien"),
        ("MU", "Mauritius", "Mauritius"), ("MX", "Mexico", "Mexiko"), ("FM", "Micronesia", "Mikronesien"),
        ("MD", "Moldova", "Republik Moldau"), ("MC", "Monaco", "Monaco"), ("MN", "Mongolia", "Mongolei"),
        ("ME", "Montenegro", "Montenegro"), ("MA", "Morocco", "Marokko"), ("MZ", "Mozambique", "Mosambik"),
        ("MM", "Myanmar", "Myanmar"), ("NA", "Namibia", "Namibia"), ("NR", "Nauru", "Nauru"),
        ("NP", "Nepal", "Nepal"), ("NL", "Netherlands", "Niederlande"), ("NZ", "New Zealand", "Neuseeland"),
        ("NI", "Nicaragua", "Nicaragua"), ("NE", "Niger", "Niger"), ("NG", "Nigeria", "Nigeria"),
        ("KP", "North Korea", "Nordkorea"), ("MK", "North Macedonia", "Nordmazedonien"), ("NO", "Norway", "Norwegen"),
        ("OM", "Oman", "Oman"), ("PK", "Pakistan", "Pakistan"), ("PW", "Palau", "Palau"),
        ("PS", "Palestine", "Palästina"), ("PA", "Panama", "Panama"), ("PG", "Papua New Guinea", "Papua-Neuguinea"),
        ("PY", "Paraguay", "Paraguay"), ("PE", "Peru", "Peru"), ("PH", "Philippines", "Philippinen"),
        ("PL", "Poland", "Polen"), ("PT", "Portugal", "Portugal"), ("QA", "Qatar", "Katar"),
        ("RO", "Romania", "Rumänien"), ("RU", "Russia", "Russland"), ("RW", "Rwanda", "Ruanda"),
        ("KN", "Saint Kitts and Nevis", "St. Kitts und Nevis"), ("LC", "Saint Lucia", "St. Lucia"),
        ("VC", "Saint Vincent and the Grenadines", "St. Vincent und die Grenadinen"), ("WS", "Samoa", "Samoa"),
        ("SM", "San Marino", "San Marino"), ("ST", "Sao Tome and Principe", "São Tomé und Príncipe"),
        ("SA", "Saudi Arabia", "Saudi-Arabien"), ("SN", "Senegal", "Senegal"), ("RS", "Serbia", "Serbien"),
        ("SC", "Seychelles", "Seychellen"), ("SL", "Sierra Leone", "Sierra Leone"), ("SG", "Singapore", "Singapur"),
        ("SK", "Slovakia", "Slowakei"), ("SI", "Slovenia", "Slowenien"), ("SB", "Solomon Islands", "Salomonen"),
        ("SO", "Somalia", "Somalia"), ("ZA", "South Africa", "Südafrika"), ("KR", "South Korea", "Südkorea"),
        ("SS", "South Sudan", "Südsudan"), ("ES", "Spain", "Spanien"), ("LK", "Sri Lanka", "Sri Lanka"),
        ("SD", "Sudan", "Sudan"), ("SR", "Suriname", "Suriname"), ("SE", "Sweden", "Schweden"),
        ("SY", "Syria", "Syrien"), ("TW", "Taiwan", "Taiwan"), ("TJ", "Tajikistan", "Tadschikistan"),
        ("TZ", "Tanzania", "Tansania"), ("TH", "Thailand", "Thailand"), ("TL", "Timor-Leste", "Osttimor"),
        ("TG", "Togo", "Togo"), ("TO", "Tonga", "Tonga"), ("TT", "Trinidad and Tobago", "Trinidad und Tobago"),
        ("TN", "Tunisia", "Tunesien"), ("TR", "Turkey", "Türkei"), ("TM", "Turkmenistan", "Turkmenistan"),
        ("TV", "Tuvalu", "Tuvalu"), ("UG", "Uganda", "Uganda"), ("UA", "Ukraine", "Ukraine"),
        ("AE", "United Arab Emirates", "Vereinigte Arabische Emirate"), ("GB", "United Kingdom", "Vereinigtes Königreich"),
        ("US", "United States", "Vereinigte Staaten"), ("UY", "Uruguay", "Uruguay"), ("UZ", "Uzbekistan", "Usbekistan"),
        ("VU", "Vanuatu", "Vanuatu"), ("VE", "Venezuela", "Venezuela"), ("VN", "Vietnam", "Vietnam"),
        ("YE", "Yemen", "Jemen"), ("ZM", "Zambia", "Sambia"), ("ZW", "Zimbabwe", "Simbabwe"),
    ];
}
