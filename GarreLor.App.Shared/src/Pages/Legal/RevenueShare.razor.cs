/*
 * Renders a fixed, two-language author revenue-share policy page as a hand-built render tree
 * rather than a markup file. OnInitialized sets a language flag from the current UI culture, and
 * BuildRenderTree reads that flag on every render. It emits the browser title, a header whose
 * title and subtitle come from the localizer, and a content container, and it hands the body to
 * one of two static builders. Each builder opens an intro section with a revision-date paragraph
 * formatted in its own language, then appends nineteen numbered policy sections as raw markup
 * blocks. The builders share only the scope constant and the revision date, and they write
 * straight into the caller's open content element.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using System.Globalization;

namespace GarreLor.App.Shared.Pages.Legal;

/// <summary>
/// Public author-revenue-share policy page, shown in German or English
/// depending on the current UI culture.
/// </summary>
[Route("/legal/revenue-share")]
public class RevenueShare : ComponentBase
{
    /// <summary>
    /// Every element this component renders carries this attribute, so scoped CSS selectors for the
    /// page can match it. The raw markup strings below repeat the same attribute name as a literal,
    /// so if this value changes, every one of those literals must change with it.
    /// </summary>
    private const string CssScope = "b-ioritjq22a";

    /// <summary>
    /// The month the policy text below was last revised, shown as "Stand" / "Last updated" in both
    /// languages. Change it together with the text.
    /// </summary>
    private static readonly DateTime LastRevised = new(2026, 5, 1);

    /// <summary>
    /// Supplies only the page title and subtitle. The policy body is hard-coded markup in two
    /// languages and does not go through the localizer.
    /// </summary>
    [Inject] private IStringLocalizer<LegalResource> L { get; set; } = default!;

    /// <summary>
    /// Starts as false, so English is the default until OnInitialized runs. Blazor calls
    /// OnInitialized before the first BuildRenderTree, so the flag is always set before it is read.
    /// Nothing else writes it.
    /// </summary>
    private bool _isGerman;

    /// <summary>
    /// The language is chosen once, when the component is first initialised. A culture change after
    /// that does not switch the text until the component is created again.
    /// </summary>
    protected override void OnInitialized()
    {
        // Matching on the two-letter code sends every German-speaking culture (for example de-DE,
        // de-AT, de-CH) to the German text. Every other culture, including the invariant culture,
        // gets English.
        _isGerman = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de";
    }

    /// <summary>
    /// Sequence numbers are constant literals, unique across the whole component, and they rise in
    /// source order. Blazor's diffing relies on them to match frames between renders, so keep each
    /// number tied to its position rather than computing it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence 0 is the first frame of the tree. Every OpenComponent needs a matching
        // CloseComponent, and the only parameter passed is the child fragment added next.
        builder.OpenComponent<PageTitle>(0);
        // The title is built as a child fragment of PageTitle, so it sets the document title
        // rather than rendering inside the page body.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            // AddContent HTML-encodes the localized string. AddMarkupContent, used for the fixed
            // suffix on the next line, inserts raw markup without encoding.
            title.AddContent(2, L["Legal_RevenueShareTitle"].Value);
            // The suffix has no characters that HTML treats as markup, so adding it unencoded
            // still shows it as plain text. If the localized title were "Revenue share", the title
            // would read "Revenue share" followed by this suffix.
            title.AddMarkupContent(3, " — GarreLor");
        }));
        // Ends the PageTitle component. Its ChildContent attribute had to be added before this
        // call, because attributes can only be attached while a component or element frame is
        // still open.
        builder.CloseComponent();
        // The whitespace-only markup frames keep the same spacing between elements that the markup
        // template would produce. They affect only whitespace in the rendered HTML.
        builder.AddMarkupContent(4, "\r\n\r\n");

        // Opens the outer page wrapper. It stays open across the header and the content block and
        // is closed by the final CloseElement in this method.
        builder.OpenElement(5, "div");
        // Two class tokens in one attribute: one names this page only, and one is shared by the
        // os-page__ classes used on the inner header, title, subtitle, content and section
        // elements.
        builder.AddAttribute(6, "class", "legal-revenue-share os-page");
        // The value is fixed and does not depend on language or class names, so the same selector
        // finds the page whether the German or the English branch rendered.
        builder.AddAttribute(7, "data-testid", "legal-revenue-share-page");
        // This is added as a name-only attribute: no value, only the scope marker the scoped CSS
        // matches on.
        builder.AddAttribute(8, CssScope);

        // The header is built the same way for both languages. Only the localized strings inside
        // it differ, so it stays outside the language branch.
        builder.OpenElement(9, "header");
        builder.AddAttribute(10, "class", "os-page__header");
        builder.AddAttribute(11, CssScope);
        // Inner wrapper holding the heading and subtitle. It is closed first by the pair of
        // CloseElement calls after the subtitle.
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "os-page__header-text");
        builder.AddAttribute(14, CssScope);
        // Shows the same localized title as the browser title above. The key is looked up again
        // here, so both places change together when the resource changes.
        builder.OpenElement(15, "h1");
        builder.AddAttribute(16, "class", "os-page__title");
        builder.AddAttribute(17, CssScope);
        // Added through AddContent, so any angle brackets in the resource text are encoded and
        // appear literally rather than as tags.
        builder.AddContent(18, L["Legal_RevenueShareTitle"].Value);
        builder.CloseElement();
        // Whitespace between the heading and the subtitle. It has its own sequence number even
        // though it renders nothing visible inside the header.
        builder.AddMarkupContent(19, "\r\n            ");
        builder.OpenElement(20, "p");
        builder.AddAttribute(21, "class", "os-page__subtitle");
        builder.AddAttribute(22, CssScope);
        // The subtitle resource goes through the same encoding as the title, so the resource
        // cannot add emphasis or links. Those exist only in the raw body markup.
        builder.AddContent(23, L["Legal_RevenueShareSubtitle"].Value);
        builder.CloseElement();
        // Closes the inner header-text div and then the header, in that order. The two
        // CloseElement calls after the language branch close the content div and then the outer
        // page div.
        builder.CloseElement();
        builder.CloseElement();
        // Separating whitespace between the closed header and the content block. It is emitted at
        // the same nesting level as the header, directly inside the outer page div.
        builder.AddMarkupContent(24, "\r\n\r\n    ");

        // Opens the content container. Its children come only from the language builder, and it is
        // closed by the first of the last two CloseElement calls in this method.
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "os-page__content");
        // Carries the same scope marker as the other elements, so scoped rules written for the
        // content container apply here as well.
        builder.AddAttribute(27, CssScope);

        // Only one language branch renders. The German frames use sequence numbers 28–56 and the
        // English frames 57–85, so the two branches never share numbers, and a switch between them
        // is diffed as a replacement instead of an in-place text patch.
        if (_isGerman)
        {
            // The same builder is passed down, so the frames BuildGerman writes become children of
            // the content div opened above. The method must leave Open and Close calls balanced,
            // or the two closing calls below would end the wrong elements.
            BuildGerman(builder);
        }
        else
        {
            // Runs for every culture whose two-letter language name is not "de", including English
            // ones and the invariant culture.
            BuildEnglish(builder);
        }

        // CloseElement takes no element name and always closes the innermost open element. This
        // one ends the content div, and the next ends the page div, only because the builders left
        // their nesting balanced.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Static because it reads only the CssScope and LastRevised statics and the builder argument.
    /// It opens one section that is closed at the end of the date paragraph; each later block is a
    /// complete, self-closed section passed as raw markup.
    /// </summary>
    private static void BuildGerman(RenderTreeBuilder builder)
    {
        // The intro section is opened as a real element rather than written as raw markup, because
        // the date paragraph inside it needs a separately encoded date frame between two markup
        // frames.
        builder.OpenElement(28, "section");
        builder.AddAttribute(29, "class", "os-page__section");
        // Unlike the raw sections below, this attribute comes from the constant. The literal
        // attribute name in the markup strings has to match it by hand.
        builder.AddAttribute(30, CssScope);
        // Raw markup is not encoded. Entities such as &nbsp; and &quot; must therefore stay
        // written as entities, and each element must carry the literal scope attribute by hand to
        // pick up the page's scoped styles.
        builder.AddMarkupContent(31, """
            <p class="legal-revenue-share__intro" b-ioritjq22a>
                Diese Seite fasst die Regeln für die Beteiligung an Werbe- und Premium-Erlösen
                zusammen — die Teile, die dich als Autor:in betreffen. Die Paragraphen-Nummern
                auf dieser Seite stimmen mit den Verweisen in der App überein (z.&nbsp;B.
                „§&nbsp;8 der Autoren-Beteiligungsrichtlinie&quot; in deinen Story-Insights), damit
                jeder Verweis zu einem konkreten Abschnitt führt.
            </p>

            """);
        // The date paragraph is built from element frames so the formatted month can be inserted
        // with AddContent. The fixed text before and after it stays raw markup.
        builder.OpenElement(32, "p");
        builder.AddAttribute(33, "class", "legal-revenue-share__intro");
        // The class matches the intro paragraph inside the markup above, so both intro paragraphs
        // get the same styling even though one is raw and one is built.
        builder.AddAttribute(34, CssScope);
        // The leading line break and indentation reproduce template whitespace. Inside the
        // paragraph, HTML collapses it to a single space before the label.
        builder.AddMarkupContent(35, "\r\n                    Stand: ");
        // The month is the fixed revision date in LastRevised. The de-DE culture gives German month
        // names whatever the server culture is, for example "März 2025" rather than "March 2025".
        builder.AddContent(36, LastRevised.ToString("MMMM yyyy", new CultureInfo("de-DE")));
        // This text starts with the period that ends the date sentence, so no markup may be added
        // between it and the date frame above.
        builder.AddMarkupContent(37, """
            . Wesentliche
                Änderungen kündigen wir 30 Tage vorher per E-Mail an (siehe §&nbsp;18).

            """);
        // Ends the date paragraph. Since closing goes by nesting, this must be the first close
        // after the trailing text. Closing twice before the text would put the text outside the
        // section.
        builder.CloseElement();
        // The first CloseElement ends the date paragraph. The second ends the section opened at
        // the start of this method, so the intro and the date share one section.
        builder.CloseElement();

        // Each section is its own frame with its own sequence number. A section can be edited in
        // place without renumbering the others, but adding a frame in the middle needs a number
        // that does not clash with either language range.
        builder.AddMarkupContent(38, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;1 — Die 55/45-Aufteilung</h2>
            <p b-ioritjq22a>
                Von jedem Euro <em b-ioritjq22a>Nettoerlös</em>, der einer Story zugeordnet werden kann,
                erhältst du <strong b-ioritjq22a>55&nbsp;%</strong>. Die übrigen <strong b-ioritjq22a>45&nbsp;%</strong>
                behält GarreLor ein, um Hosting, KI-Pipelines, Zahlungsabwicklung,
                Rechtsberatung, Steuern und Plattformbetrieb zu finanzieren.
            </p>
            <p b-ioritjq22a><em b-ioritjq22a>Nettoerlös</em> ist das, was GarreLor tatsächlich vom Werbenetzwerk
                bzw. nach Abzug von Stripe-Gebühren, Rückerstattungen und Steuern erhält.
                Wir teilen nicht den Brutto-Anzeigenwert, weil die Plattform diesen nie sieht.
            </p></section>
            """);
        // Eligibility section. It names the per-story ads setting in a code element and refers to
        // §8 for the Premium pool. These § numbers are plain text, so renumbering a section means
        // updating every textual reference in both languages.
        builder.AddMarkupContent(39, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;2 — Wer wann anspruchsberechtigt ist</h2>
            <p b-ioritjq22a>
                Sobald deine erste Story veröffentlicht ist, beginnen Erlöse aufzulaufen.
                Es gibt keinen Mindestumsatz und keine Mindest-Reichweite, die du erreichen
                musst, um angerechnet zu werden.
            </p>
            <p b-ioritjq22a>
                Pro Story kannst du Anzeigen über die Einstellung <code b-ioritjq22a>AdsEnabled</code>
                deaktivieren — du verzichtest dann auf Werbeerlöse für diese Story, bleibst
                aber an der Premium-Verteilung beteiligt (§&nbsp;8).
            </p></section>
            """);
        // Earnings-location section with an in-app link to the earnings page and a code-formatted
        // insights path. The braces in that path are literal text, because raw markup is not
        // interpolated.
        builder.AddMarkupContent(40, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;3 — Wo deine Erlöse erscheinen</h2>
            <p b-ioritjq22a>
                Auf <a href="/profile/earnings" b-ioritjq22a>/profile/earnings</a> findest du deine
                laufende und festgeschriebene Bilanz. Auf der Insights-Seite einer einzelnen
                Story (<code b-ioritjq22a>/stories/{Slug}/insights</code>) siehst du den Werbe-Anteil
                dieser Story. Premium-Erlöse erscheinen <strong b-ioritjq22a>nicht</strong> pro Story,
                weil sie über deinen gesamten Katalog gepoolt werden — siehe §&nbsp;8.
            </p></section>
            """);
        // Ad revenue per story: reported impressions times the 55 % rate, minus impressions
        // filtered out under §16. For example, impressions worth 10 € net after filtering give the
        // author 5.50 €.
        builder.AddMarkupContent(41, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;4 — Werbe-Erlös je Story</h2>
            <p b-ioritjq22a>
                Werbeerlöse werden je Story zugeordnet, weil eine Anzeigeneinblendung sich
                eindeutig einer Story zuordnen lässt. Dein Anteil entspricht den
                abgerechneten Einblendungen mal deiner 55&nbsp;%-Quote — abzüglich
                automatisch herausgefilterter Einblendungen, die unsere Plausibilitätsprüfung
                nicht passieren (siehe §&nbsp;16).
            </p></section>
            """);
        // Estimated and locked columns. This section's wording has to stay consistent with §7,
        // which defines when an estimated month becomes locked.
        builder.AddMarkupContent(42, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;5 — Geschätzte vs. festgeschriebene Werte</h2>
            <p b-ioritjq22a>
                Die Beträge auf <a href="/profile/earnings" b-ioritjq22a>/profile/earnings</a> erscheinen
                in zwei Spalten: <strong b-ioritjq22a>geschätzt</strong> für den laufenden Monat,
                <strong b-ioritjq22a>festgeschrieben</strong> für abgeschlossene Monate. Geschätzte Werte
                können sich noch ändern, weil das Werbenetzwerk seine endgültigen Zahlen erst
                Anfang des Folgemonats meldet.
            </p></section>
            """);
        // Payout terms, as a list followed by two paragraphs. The threshold is 25 € of locked
        // balance, so a locked balance of 24 € does not meet it. The list element and every list
        // item carry the scope attribute as well.
        builder.AddMarkupContent(43, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;6 — Auszahlung</h2>
            <ul b-ioritjq22a><li b-ioritjq22a><strong b-ioritjq22a>Schwelle:</strong> mindestens 25&nbsp;€ festgeschriebenes Guthaben.</li>
                <li b-ioritjq22a><strong b-ioritjq22a>Termin:</strong> jeweils der 5.&nbsp;Werktag des Folgemonats.</li>
                <li b-ioritjq22a><strong b-ioritjq22a>Währung:</strong> EUR über Stripe Connect Express auf dein hinterlegtes Bankkonto.</li>
                <li b-ioritjq22a><strong b-ioritjq22a>Abrechnung:</strong> monatliches PDF per E-Mail; jährlich eine Steuerübersicht (§&nbsp;12).</li></ul>
            <p b-ioritjq22a>
                Eine vom Autor angestoßene vorzeitige Auszahlung gibt es in Version&nbsp;1 nicht.
                Schlägt eine Auszahlung fehl (Bankablehnung, fehlende KYC-Daten, Sanktionstreffer),
                bleibt das Guthaben erhalten und wird beim nächsten Termin erneut versucht, sobald
                die Ursache geklärt ist.
            </p>
            <p b-ioritjq22a>
                Vor der ersten Auszahlung erheben wir die für eine Auszahlung gesetzlich
                erforderlichen Daten über Stripe Connect Express (Name, Anschrift, Geburtsdatum,
                Steueridentifikationsnummer bzw. USt-IdNr., Bankverbindung). Bis dahin sammelt
                sich dein Guthaben sicher an und verfällt nicht.
            </p></section>
            """);
        // The heading writes the ampersand as &amp;, because the markup is inserted without
        // encoding. The §7.3 subsection uses the shared sub-heading class. Worked case for the 5 %
        // rule: an estimate of 106 € against a reconciled 100 € differs by 6 %, so it goes to
        // review.
        builder.AddMarkupContent(44, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;7 — Abstimmung &amp; Festschreibung</h2>
            <p b-ioritjq22a>
                Werbeerlöse durchlaufen jeden Monat eine Abstimmung mit den Berichten des
                Werbenetzwerks. Der abgestimmte Wert wird <strong b-ioritjq22a>festgeschrieben</strong>
                — danach ändert er sich nicht mehr (§&nbsp;7.3), auch nicht bei späteren
                Einsprüchen seitens des Werbenetzwerks gegenüber GarreLor: das Risiko
                dieses Schritts trägt die Plattform.
            </p>
            <h3 class="legal-revenue-share__sub-heading" b-ioritjq22a>§&nbsp;7.3 — Festgeschriebene Werte sind endgültig</h3>
            <p b-ioritjq22a>
                Sobald ein Monat festgeschrieben ist, ist dein 55&nbsp;%-Anteil dieses
                Monats <strong b-ioritjq22a>final</strong>. Er ändert sich nur noch durch
                Rückerstattungen oder Rückbuchungen aus diesem Zeitraum (§&nbsp;11). Die
                endgültigen Werte erscheinen im monatlichen Statement und auf deiner
                Erlös-Seite.
            </p>
            <p b-ioritjq22a>
                Wenn die laufende Schätzung um mehr als 5&nbsp;% vom abgestimmten Wert
                abweicht, geht der Vorgang in eine separate Prüfung — du wirst per Banner
                auf der Erlös-Seite informiert.
            </p></section>
            """);
        // Premium pooling section. It explains why per-story insights show only the ad share, and
        // it ends with an in-app link to the earnings page. The same link appears in §3 and §5, so
        // a route change touches three sections per language.
        builder.AddMarkupContent(45, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;8 — Premium-Erlöse: gepoolt, nicht pro Story</h2>
            <p b-ioritjq22a>
                Premium-Abo-Erlöse werden <strong b-ioritjq22a>über deinen gesamten Katalog gepoolt</strong>,
                weil Abonnent:innen unbegrenzt lesen — eine einzelne Anzeigeneinblendung
                lässt sich klar einer Story zuordnen, eine Premium-Lesesession nicht.
            </p>
            <p b-ioritjq22a>
                Die Verteilung richtet sich nach dem, was Abonnent:innen in einem Monat
                tatsächlich konsumiert haben — gewichtet nach <em b-ioritjq22a>Lesezeit</em> und mit
                einem Bonus für abgeschlossene Stories. Wenn niemand deine Stories liest,
                bekommst du in dem Monat keinen Premium-Anteil; der Betrag verbleibt bei
                der Plattform und wird <strong b-ioritjq22a>nicht</strong> an andere Autor:innen
                umverteilt.
            </p>
            <p b-ioritjq22a>
                Deshalb zeigt die Insights-Seite einer einzelnen Story nur deinen
                <em b-ioritjq22a>Werbe</em>-Anteil pro Story. Den Premium-Anteil siehst du gepoolt unter
                <a href="/profile/earnings" b-ioritjq22a>/profile/earnings</a>.
            </p></section>
            """);
        // Currency conversion section. It refers to §17 for disputes and describes the audit log
        // that §15 defines.
        builder.AddMarkupContent(46, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;9 — Währung und Wechselkurs</h2>
            <p b-ioritjq22a>
                Auszahlungen erfolgen in Euro. Erträge in anderen Währungen (z.&nbsp;B.
                USD-Berichte einzelner Werbenetzwerke) werden zu dem von der EZB
                veröffentlichten Tagessatz des Buchungstags umgerechnet. Wir geben die
                eingesetzten Wechselkurse pro Buchung im Audit-Log aus, das bei einem
                Einspruch (§&nbsp;17) eingesehen werden kann.
            </p></section>
            """);
        // Account-closure section. It refers back to §6 for the payout threshold that the last
        // transfer after closure still has to reach.
        builder.AddMarkupContent(47, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;10 — Schließung deines Kontos</h2>
            <p b-ioritjq22a>
                Wenn du dein Konto schließt, bleiben deine veröffentlichten Geschichten
                weiter verfügbar und generieren weiterhin Erlöse — sofern du dem nicht
                aktiv widersprichst. Die fortlaufenden Erlöse fließen in dein
                Auszahlungsguthaben, bis das Mindest-Auszahlungs-Threshold (§&nbsp;6)
                erreicht ist und der reguläre Zyklus die letzte Überweisung durchführt.
            </p>
            <p b-ioritjq22a>
                Möchtest du eine oder alle deiner Stories nach der Schließung zurückziehen,
                kannst du die jeweilige Story vor dem Schließen auf <em b-ioritjq22a>unpublish</em>
                setzen oder uns nach der Schließung schreiben — eine Rücknahme stoppt
                künftige Erlöse für die betreffenden Stories.
            </p></section>
            """);
        // Clawback section. Refunds or chargebacks within 60 days of the charge reclaim the
        // author's share. For example, a 10 € net charge refunded on day 59 reclaims the 5.50 €
        // share from later earnings, while the same refund on day 61 falls outside the window.
        builder.AddMarkupContent(48, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;11 — Negativsaldo &amp; Rückforderung</h2>
            <p b-ioritjq22a>
                Wird ein Premium-Abo innerhalb von <strong b-ioritjq22a>60&nbsp;Tagen</strong> nach der
                Buchung erstattet oder per Chargeback zurückgebucht, wird dein anteiliger
                Erlös aus dieser Buchung zurückgefordert. Praktisch heißt das: künftige
                Erlöse zahlen den Negativsaldo ab, bevor wieder ausgezahlt wird. Du musst
                nie aus eigener Tasche zahlen.
            </p>
            <p b-ioritjq22a>
                Stripe-Rückbuchungsgebühren trägt ausschließlich die Plattform — die werden
                nie an dich weitergegeben.
            </p></section>
            """);
        // Tax section. It refers to the annual tax summary also promised in §6, so the two
        // sections must stay in step.
        builder.AddMarkupContent(49, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;12 — Steuern und Mitwirkung</h2>
            <p b-ioritjq22a>
                Die Einnahmen aus GarreLor sind für dich <strong b-ioritjq22a>steuerpflichtige
                Einkünfte</strong>. Wir können dafür keine individuelle Steuerberatung
                leisten.
            </p>
            <p b-ioritjq22a>
                Wenn du in Deutschland ansässig bist, gilt die Mitwirkungspflicht nach
                PStTG. Wir melden grenzüberschreitende Erlöse über DAC7 an die zuständige
                Behörde, sobald die gesetzlichen Schwellen überschritten werden, und stellen
                dir am Jahresende eine Steuerübersicht zur Verfügung.
            </p></section>
            """);
        // VAT section with two h3 subsections. §13.1 is the default when no VAT ID is entered, and
        // §13.2 applies when one is present. The legend text inside the strong element is shown
        // exactly as written.
        builder.AddMarkupContent(50, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;13 — Umsatzsteuer im Detail</h2>
            <h3 class="legal-revenue-share__sub-heading" b-ioritjq22a>§&nbsp;13.1 — Standardpfad: Kleinunternehmer-Regel</h3>
            <p b-ioritjq22a>
                Die meisten Autor:innen lassen das USt-IdNr.-Feld in ihrem Stripe-Connect-
                Profil leer — wir behandeln deine Auszahlung dann standardmäßig als
                nicht-unternehmerischen Umsatz. In deinen Statements wird keine
                Umsatzsteuer ausgewiesen.
            </p>
            <h3 class="legal-revenue-share__sub-heading" b-ioritjq22a>§&nbsp;13.2 — Reverse-Charge nach §&nbsp;13b UStG</h3>
            <p b-ioritjq22a>
                Bist du unternehmerisch tätig und hast eine gültige EU-USt-IdNr., trag sie
                in deinem Stripe-Connect-Profil ein. Wir stellen dir dann zu jedem
                Monatsabschluss eine Gutschrift mit dem Hinweis
                <strong b-ioritjq22a>„Steuerschuldnerschaft des Leistungsempfängers nach §&nbsp;13b UStG&quot;</strong>
                aus. Die Anschrift, die §&nbsp;14 UStG für Gutschriften verlangt, holen wir
                in deinem Auszahlungs-Profil ab.
            </p></section>
            """);
        // Statement-format section. It refers to §11 for corrections carried over from earlier
        // months and names the retention period of at least 10 years.
        builder.AddMarkupContent(51, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;14 — Statement-Format</h2>
            <p b-ioritjq22a>
                Das monatliche Statement enthält pro Story (sofern Werbung freigeschaltet
                ist) deinen Werbe-Anteil, deinen Premium-Anteil aus dem Pool, etwaige
                Korrekturbuchungen aus früheren Monaten (§&nbsp;11) und den daraus
                resultierenden Auszahlungsbetrag. Wir bewahren diese Statements als PDF
                für mindestens 10&nbsp;Jahre auf (§&nbsp;147 AO).
            </p></section>
            """);
        // Audit-log section. §9, §16 and §17 point back to it, so its number must not change
        // without updating those references.
        builder.AddMarkupContent(52, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;15 — Buchungs-Integrität</h2>
            <p b-ioritjq22a>
                Wir führen ein vollständiges, append-only Audit-Log über alle
                erlös-relevanten Vorgänge: Einblendungen, Premium-Allokationen,
                Korrekturen, Rückforderungen und Auszahlungen. Bei einem Einspruch
                (§&nbsp;17) kannst du eine Aufstellung anfordern.
            </p></section>
            """);
        // Impression check section with a §16.3 subsection. §4 and §17 point to this numbering,
        // and the intro promises that § numbers match references elsewhere in the app.
        builder.AddMarkupContent(53, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;16 — Plausibilitätsprüfung von Einblendungen</h2>
            <p b-ioritjq22a>
                Damit erfundene oder kopierte Einblendungen deinen 55&nbsp;%-Anteil nicht
                verwässern, prüfen wir jede gemeldete Einblendung auf einfache
                Plausibilität (z.&nbsp;B. realistische Lesedauer, plausible Zahlungswert,
                keine wiederholten Duplikate aus identischen Sessions).
            </p>
            <h3 class="legal-revenue-share__sub-heading" b-ioritjq22a>§&nbsp;16.3 — Markierte Einblendungen</h3>
            <p b-ioritjq22a>
                Eine Einblendung, die diese Prüfung nicht passiert, wird nicht für deine
                Berechnung herangezogen. Werden viele Einblendungen einer Story markiert
                und du hältst das für falsch, kannst du das wie jede Statement-Differenz
                über §&nbsp;17 anfechten.
            </p></section>
            """);
        // Dispute section. It numbers its only subsection §17.3, which is the number
        // cross-references use. It sets a 90-day window after a statement and a 14-day response
        // time.
        builder.AddMarkupContent(54, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;17 — Streitbeilegung</h2>
            <h3 class="legal-revenue-share__sub-heading" b-ioritjq22a>§&nbsp;17.3 — Wie du einen Einspruch einlegst</h3>
            <p b-ioritjq22a>
                Du hast <strong b-ioritjq22a>90&nbsp;Tage</strong> nach Erhalt einer monatlichen
                Abrechnung Zeit, diese anzufechten. Schreib an
                <a href="mailto:revenue@story-platform.example" b-ioritjq22a>revenue@story-platform.example</a> mit dem
                betroffenen Statement und einer kurzen Begründung. Wir prüfen den Vorgang
                auf Basis des Audit-Logs (§&nbsp;15) und antworten innerhalb von 14&nbsp;Tagen
                mit einer nachvollziehbaren Aufstellung.
            </p>
            <p b-ioritjq22a>
                Anwendbares Recht ist das Recht der Bundesrepublik Deutschland; eine
                außergerichtliche Streitbeilegung gemäß §&nbsp;36 VSBG ist möglich.
            </p></section>
            """);
        // Policy-changes section. Its 30-day notice period is repeated in the intro date
        // paragraph, so a change here must also change that trailing text.
        builder.AddMarkupContent(55, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;18 — Änderungen dieser Richtlinie</h2>
            <p b-ioritjq22a>
                Wesentliche Änderungen an der Erlös-Aufteilung (§&nbsp;1), der
                Auszahlungs-Schwelle (§&nbsp;6) oder der Abrechnungs-Frequenz kündigen wir
                mindestens <strong b-ioritjq22a>30&nbsp;Tage im Voraus</strong> per E-Mail an. Du
                kannst innerhalb dieser Frist deinen Zugang ohne weitere Verpflichtungen
                schließen — bereits aufgelaufene Erlöse werden zum nächsten regulären
                Auszahlungstermin überwiesen (§&nbsp;6).
            </p>
            <p b-ioritjq22a>
                Klarstellungen, Tippfehler-Korrekturen und Änderungen, die nur die
                Plattformseite betreffen (z.&nbsp;B. neue Zahlungsdienstleister), gelten
                nicht als wesentlich.
            </p></section>
            """);
        // Last German section, at sequence 56. The English branch starts at 57, so a section added
        // after this one in German has no free number within the German range. The next unused
        // number anywhere in the component is 86.
        builder.AddMarkupContent(56, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;19 — Anwendbares Recht</h2>
            <p b-ioritjq22a>
                Es gilt das Recht der Bundesrepublik Deutschland. Gerichtsstand für
                kaufmännische Streitigkeiten ist Hamburg, soweit gesetzlich zulässig.
            </p></section>
            """);
    }

    /// <summary>
    /// Mirrors BuildGerman frame for frame: the same structure, section count and § numbering.
    /// In-app cross-references point to section numbers, so both languages must keep them in step.
    /// </summary>
    private static void BuildEnglish(RenderTreeBuilder builder)
    {
        // Opens the English intro section, the same way the German builder does, but with numbers
        // from the English range. The two branches are never rendered together, yet they still
        // must not share numbers.
        builder.OpenElement(57, "section");
        builder.AddAttribute(58, "class", "os-page__section");
        // Same scope marker as everywhere else. The raw markup below repeats its literal name.
        builder.AddAttribute(59, CssScope);
        // Raw markup, as in the German branch. The straight quotes here are plain text content,
        // not attribute delimiters.
        builder.AddMarkupContent(60, """
            <p class="legal-revenue-share__intro" b-ioritjq22a>
                This page summarises the rules for ad and premium revenue sharing — the parts
                that affect you as an author. Section numbers on this page mirror the
                cross-references you'll see elsewhere in the app (e.g. "§&nbsp;8 of the
                Author Revenue Share policy" in your story insights), so every link points
                to a real section here.
            </p>

            """);
        // Built as element frames for the same reason as in the German builder: the date sits
        // between two raw markup frames.
        builder.OpenElement(61, "p");
        builder.AddAttribute(62, "class", "legal-revenue-share__intro");
        builder.AddAttribute(63, CssScope);
        // The trailing space separates the label from the date frame that follows. The date frame
        // adds no leading space of its own.
        builder.AddMarkupContent(64, "\r\n                    Last updated: ");
        // The invariant culture gives English month names with four-digit years, for example
        // "March 2025", independent of the server or request culture.
        builder.AddContent(65, LastRevised.ToString("MMMM yyyy", CultureInfo.InvariantCulture));
        // Starts with the period that ends the "Last updated" sentence, so it has to follow the
        // date frame directly.
        builder.AddMarkupContent(66, """
            .
                Material changes are announced 30 days in advance by email (see §&nbsp;18).

            """);
        // Ends the date paragraph. The next close ends the intro section, so the order of these
        // two calls sets the nesting.
        builder.CloseElement();
        // Closes the date paragraph, then the intro section opened at the start of this method.
        builder.CloseElement();

        // English §1: 55 % of net revenue goes to the author and 45 % is retained. For example,
        // 200 € net gives 110 € to the author and keeps 90 €.
        builder.AddMarkupContent(67, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;1 — The 55 / 45 split</h2>
            <p b-ioritjq22a>
                For every euro of <em b-ioritjq22a>net revenue</em> attributable to a story, you receive
                <strong b-ioritjq22a>55&nbsp;%</strong>. The remaining <strong b-ioritjq22a>45&nbsp;%</strong> is
                retained by GarreLor to fund hosting, AI pipelines, payment processing,
                legal, taxes, and platform operations.
            </p>
            <p b-ioritjq22a><em b-ioritjq22a>Net revenue</em> means: what GarreLor actually receives from the ad
                network, or after Stripe fees, refunds, and taxes are deducted, from a
                Premium subscription. We do not split gross billed amounts because the
                platform never sees that money.
            </p></section>
            """);
        // English eligibility section. It uses the same code element for the per-story ads setting
        // and the same §8 reference as the German text.
        builder.AddMarkupContent(68, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;2 — Eligibility</h2>
            <p b-ioritjq22a>
                As soon as your first story is published, earnings start accruing. There
                is no minimum revenue or audience threshold to be counted in.
            </p>
            <p b-ioritjq22a>
                Per story you can disable ads via the <code b-ioritjq22a>AdsEnabled</code> setting —
                you forfeit ad revenue for that story but stay in the Premium pool
                (§&nbsp;8).
            </p></section>
            """);
        // English earnings-location section, with the same in-app link and code-formatted insights
        // path as the German §3.
        builder.AddMarkupContent(69, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;3 — Where your earnings appear</h2>
            <p b-ioritjq22a><a href="/profile/earnings" b-ioritjq22a>/profile/earnings</a> shows your running and
                locked balance. The insights page of an individual story
                (<code b-ioritjq22a>/stories/{Slug}/insights</code>) shows the ad share for that story.
                Premium subscription revenue does <strong b-ioritjq22a>not</strong> appear per story
                because it's pooled across your entire catalogue — see §&nbsp;8.
            </p></section>
            """);
        // English per-story ad section. It uses the × sign and the 55 % rate, with a non-breaking
        // space between the number and the percent sign, as in the German text.
        builder.AddMarkupContent(70, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;4 — Ad revenue per story</h2>
            <p b-ioritjq22a>
                Ad revenue is attributed per story because an impression cleanly maps to
                one story. Your share equals reported impressions × your 55&nbsp;% rate,
                minus impressions our sanity check filters out (see §&nbsp;16).
            </p></section>
            """);
        // English estimated-versus-locked section. It links to the same earnings page as §3 and
        // §8.
        builder.AddMarkupContent(71, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;5 — Estimated vs locked</h2>
            <p b-ioritjq22a>
                The amounts on <a href="/profile/earnings" b-ioritjq22a>/profile/earnings</a> appear in
                two columns: <strong b-ioritjq22a>estimated</strong> for the current month,
                <strong b-ioritjq22a>locked</strong> for closed months. Estimated values can still
                change because the ad network finalises its numbers only at the start of
                the following month.
            </p></section>
            """);
        // English payout section. The euro sign comes before the amount here, while the German
        // text puts it after, but the threshold is the same 25 €.
        builder.AddMarkupContent(72, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;6 — Payout</h2>
            <ul b-ioritjq22a><li b-ioritjq22a><strong b-ioritjq22a>Threshold:</strong> at least €25 of locked balance.</li>
                <li b-ioritjq22a><strong b-ioritjq22a>Schedule:</strong> the 5th business day of the following month.</li>
                <li b-ioritjq22a><strong b-ioritjq22a>Currency:</strong> EUR via Stripe Connect Express to your bank account on file.</li>
                <li b-ioritjq22a><strong b-ioritjq22a>Statement:</strong> monthly PDF by email; annual tax summary at year end (§&nbsp;12).</li></ul>
            <p b-ioritjq22a>
                Author-initiated early payouts are not supported in v1. If a payout fails
                (bank rejection, missing KYC, sanctions hit), your balance stays intact
                and we retry on the next scheduled date once the underlying cause is
                resolved.
            </p>
            <p b-ioritjq22a>
                Before the first payout we collect the data legally required to pay you
                out via Stripe Connect Express (name, address, date of birth, tax ID or
                VAT number, bank details). Until you complete that, your balance accrues
                safely and does not expire.
            </p></section>
            """);
        // English reconciliation section. The heading encodes its ampersand for the same reason as
        // the German one, and the §7.3 subsection keeps the shared sub-heading class.
        builder.AddMarkupContent(73, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;7 — Reconciliation &amp; locking</h2>
            <p b-ioritjq22a>
                Every month, ad revenue is reconciled against the ad-network's reports.
                The reconciled value is <strong b-ioritjq22a>locked</strong> — after that, it does not
                change (§&nbsp;7.3), even if the ad network later disputes its own report
                against GarreLor: that risk is absorbed by the platform.
            </p>
            <h3 class="legal-revenue-share__sub-heading" b-ioritjq22a>§&nbsp;7.3 — Locked figures don't drift</h3>
            <p b-ioritjq22a>
                Once a month is locked, your 55&nbsp;% share for that month is
                <strong b-ioritjq22a>final</strong>. It only changes in response to refunds or
                chargebacks from that period (§&nbsp;11). Locked figures appear in your
                monthly statement and on your earnings page.
            </p>
            <p b-ioritjq22a>
                If our running estimate diverges by more than 5&nbsp;% from the reconciled
                figure, the case is queued for separate review — you'll see a banner on
                the earnings page if any of your stories are affected.
            </p></section>
            """);
        // English Premium pooling section. Its closing link repeats the earnings route used in §3
        // and §5.
        builder.AddMarkupContent(74, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;8 — Premium revenue is pooled, not per story</h2>
            <p b-ioritjq22a>
                Premium subscription revenue is <strong b-ioritjq22a>pooled across your full
                catalogue</strong>, because subscribers read without limit — a single
                impression cleanly maps to one story; a Premium reading session does not.
            </p>
            <p b-ioritjq22a>
                The split reflects what subscribers actually consumed in a given month —
                weighted by <em b-ioritjq22a>reading minutes</em> with a bonus for completions. If
                nobody read your stories that month, you do not receive a Premium share;
                the money stays with the platform and is <strong b-ioritjq22a>not</strong> redistributed
                to other authors.
            </p>
            <p b-ioritjq22a>
                That is why a single story's insights page only shows your
                <em b-ioritjq22a>ad</em> share for that story. Your Premium share appears pooled at
                <a href="/profile/earnings" b-ioritjq22a>/profile/earnings</a>.
            </p></section>
            """);
        // English currency section. It refers to §17 and encodes the ampersand in its heading.
        builder.AddMarkupContent(75, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;9 — Currency &amp; FX</h2>
            <p b-ioritjq22a>
                Payouts are in euros. Earnings reported in other currencies (e.g. USD
                network reports) are converted at the ECB's daily reference rate for the
                booking date. The exchange rate used per booking is recorded in the
                audit log, which can be inspected during a dispute (§&nbsp;17).
            </p></section>
            """);
        // English account-closure section, referring to §6 for the payout threshold.
        builder.AddMarkupContent(76, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;10 — Closing your account</h2>
            <p b-ioritjq22a>
                When you close your account, your published stories stay live and continue
                earning — unless you opt out. Continuing earnings flow into your payout
                balance until they reach the payout threshold (§&nbsp;6) and the regular
                cycle wires the final amount.
            </p>
            <p b-ioritjq22a>
                To withdraw one or all of your stories at closure time, unpublish the
                story before closing or contact us afterwards — withdrawing stops further
                earnings for the affected stories.
            </p></section>
            """);
        // English clawback section, with the same 60-day window and the same §11 number that §7.3
        // and §14 refer to.
        builder.AddMarkupContent(77, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;11 — Negative balance &amp; clawback</h2>
            <p b-ioritjq22a>
                If a Premium subscription is refunded or charged back within
                <strong b-ioritjq22a>60&nbsp;days</strong> of the original charge, your share of that
                charge is clawed back. In practice, future earnings pay down the negative
                balance before any further payout resumes. You will never owe out of
                pocket.
            </p>
            <p b-ioritjq22a>
                Stripe chargeback fees are absorbed entirely by the platform — they are
                never passed on to you.
            </p></section>
            """);
        // English tax section. It keeps the German legal term unchanged inside the English
        // sentence, so there is no translation to keep in sync.
        builder.AddMarkupContent(78, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;12 — Tax &amp; reporting</h2>
            <p b-ioritjq22a>
                GarreLor earnings are <strong b-ioritjq22a>taxable income</strong> on your side. We
                cannot provide individual tax advice.
            </p>
            <p b-ioritjq22a>
                If you are resident in Germany, the Mitwirkungspflicht under PStTG
                applies. We file cross-border earnings via DAC7 with the relevant
                authority once the statutory thresholds are crossed, and provide an
                annual tax summary at year end.
            </p></section>
            """);
        // English VAT section. Its straight double quotes are text content, because the markup
        // contains no attribute delimiters at those points.
        builder.AddMarkupContent(79, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;13 — VAT in detail</h2>
            <h3 class="legal-revenue-share__sub-heading" b-ioritjq22a>§&nbsp;13.1 — Default path: small-business rule</h3>
            <p b-ioritjq22a>
                Most authors leave the VAT-ID field in their Stripe Connect profile blank
                — we then treat your payout as non-business (consumer) revenue by default.
                Your statements omit VAT in that case.
            </p>
            <h3 class="legal-revenue-share__sub-heading" b-ioritjq22a>§&nbsp;13.2 — Reverse charge under §&nbsp;13b UStG</h3>
            <p b-ioritjq22a>
                If you operate as a business and hold a valid EU VAT ID, enter it in your
                Stripe Connect profile. We then issue a credit note ("Gutschrift") at
                every monthly close with the legend
                <strong b-ioritjq22a>"reverse charge under §&nbsp;13b UStG"</strong>. The address that
                §&nbsp;14 UStG requires on credit notes is captured from your payout
                profile.
            </p></section>
            """);
        // English statement-format section, with the same §11 and retention references as the
        // German §14.
        builder.AddMarkupContent(80, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;14 — Statement format</h2>
            <p b-ioritjq22a>
                The monthly statement carries, per story (if ads are enabled), your ad
                share, your share of the Premium pool, any corrective entries from
                earlier months (§&nbsp;11), and the resulting payout amount. We retain
                these statements as PDFs for at least 10&nbsp;years (§&nbsp;147 AO).
            </p></section>
            """);
        // English audit-log section, with the same §17 reference as the German §15.
        builder.AddMarkupContent(81, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;15 — Ledger integrity</h2>
            <p b-ioritjq22a>
                We maintain a complete, append-only audit log of every revenue-relevant
                event: impressions, Premium allocations, corrections, clawbacks, and
                payouts. During a dispute (§&nbsp;17) you can request a breakdown.
            </p></section>
            """);
        // English impression check section, including the §16.3 subsection that §4 and §17 point
        // to.
        builder.AddMarkupContent(82, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;16 — Impression sanity checks</h2>
            <p b-ioritjq22a>
                To stop fabricated or duplicate impressions from diluting your 55&nbsp;%
                share, every reported impression is run through a basic sanity check
                (e.g. realistic dwell time, plausible payment values, no repeated
                duplicates from identical sessions).
            </p>
            <h3 class="legal-revenue-share__sub-heading" b-ioritjq22a>§&nbsp;16.3 — Flagged impressions</h3>
            <p b-ioritjq22a>
                An impression that fails this check is excluded from your calculation. If
                many impressions on a story are flagged and you believe that's wrong, you
                can dispute it like any other statement difference — see §&nbsp;17.
            </p></section>
            """);
        // English dispute section, with the same §17.3 subsection number and the same 90-day and
        // 14-day periods as the German text.
        builder.AddMarkupContent(83, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;17 — Disputes</h2>
            <h3 class="legal-revenue-share__sub-heading" b-ioritjq22a>§&nbsp;17.3 — How to file a dispute</h3>
            <p b-ioritjq22a>
                You have <strong b-ioritjq22a>90&nbsp;days</strong> from receipt of a monthly
                statement to dispute it. Email
                <a href="mailto:revenue@story-platform.example" b-ioritjq22a>revenue@story-platform.example</a> with the
                affected statement and a short explanation. We review the case against the
                audit log (§&nbsp;15) and respond within 14&nbsp;days with a reproducible
                breakdown.
            </p>
            <p b-ioritjq22a>
                Governing law is the law of the Federal Republic of Germany; out-of-court
                resolution under §&nbsp;36 VSBG is available.
            </p></section>
            """);
        // English policy-changes section. Its 30-day notice must match the trailing text of the
        // English date paragraph.
        builder.AddMarkupContent(84, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;18 — Changes to this policy</h2>
            <p b-ioritjq22a>
                Material changes to the revenue split (§&nbsp;1), the payout threshold
                (§&nbsp;6), or the settlement frequency are announced by email at least
                <strong b-ioritjq22a>30&nbsp;days in advance</strong>. You may close your account
                inside that window without further obligation — already-accrued earnings
                are paid out on the next regular payout date (§&nbsp;6).
            </p>
            <p b-ioritjq22a>
                Clarifications, typo fixes, and changes that only affect the platform
                side (e.g. new payment processors) are not considered material.
            </p></section>
            """);
        // Last frame of the English branch and of the whole component, at sequence 85. It ends the
        // nineteen-section mirror of the German builder, and nothing after it is closed here,
        // because the content div and page div are closed back in BuildRenderTree.
        builder.AddMarkupContent(85, """
            <section class="os-page__section" b-ioritjq22a><h2 class="os-page__section-heading" b-ioritjq22a>§&nbsp;19 — Governing law</h2>
            <p b-ioritjq22a>
                This policy is governed by the law of the Federal Republic of Germany.
                The venue for commercial disputes is Hamburg, to the extent permitted by
                statute.
            </p></section>
            """);
    }
}
