using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Support;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Builds the schema.org JSON-LD documents embedded in <c>&lt;script type="application/ld+json"&gt;</c>
/// tags at build-time prerender. The same string is injected into <c>HeadOutlet</c> by
/// the public route components so SSR, prerender, and the updated SPA navigation all
/// emit byte-for-byte identical structured data.
/// </summary>
/// <remarks>
/// Centralised here (rather than inline strings in each <c>.razor.cs</c> page) so that
/// legal identity, social-profile links, and property shapes change in one place — and
/// because <c>JsonSerializer.Serialize</c> handles quote-balancing for us, avoiding the
/// kind of hand-rolled escaping mistakes that can break the prerender (including the
/// &lt;/script&gt; smuggling trap).
/// </remarks>
public static class SchemaOrgBuilder
{
    /// <summary>Organization-level legal identity. Mirrors the /impressum page.</summary>
    private const string OrganizationDescription =
        "GarreLor is a multilingual story platform where readers discover short stories, novels and audiobooks, " +
        "and writers publish their own — free to read, in English and German.";
    private const string LegalName = "GarreLor GmbH";
    private const string ContactEmail = "hello@garrelor.example";
    private const string StreetAddress = "Example Street 1";
    private const string PostalCode = "12345";
    private const string AddressLocality = "Sample City";
    private const string AddressCountry = "DE";

    /// <summary>
    /// Returns the home-page graph: WebSite (with SearchAction) + Organization
    /// (with ContactPoint and sameAs). The SearchAction drives Google's sitelinks
    /// search box.
    /// </summary>
    public static string BuildHomeDocument(IShareUrlService urls)
    {
        // The home graph defines the "#website" and "#organization" @ids that every other document
        // refers to by reference. Changing the fragments here requires changing them everywhere
        // they are referenced.
        var baseUrl = urls.BaseUrl;

        var graph = new object[]
        {
            new
            {
                type = "WebSite",
                id = baseUrl + "/#website",
                url = baseUrl + "/",
                name = "GarreLor",
                description = "A multilingual story community for readers and writers.",
                inLanguage = new[] { "en", "de" },
                publisher = new { @id = baseUrl + "/#organization" },
                potentialAction = new
                {
                    type = "SearchAction",
                    target = new
                    {
                        type = "EntryPoint",
                        urlTemplate = baseUrl + "/search?q={search_term_string}"
                    },
                    queryInput = "required name=search_term_string"
                }
            },
            new
            {
                type = "Organization",
                id = baseUrl + "/#organization",
                url = baseUrl + "/",
                name = "GarreLor",
                alternateName = new[] { "GarreLor", "GarreLor.example" },
                legalName = LegalName,
                description = OrganizationDescription,
                logo = urls.BuildAbsoluteUrl("_content/GarreLor.App.Shared/images/logo.svg"),
                sameAs = OfficialSocialProfiles.All,
                address = new
                {
                    type = "PostalAddress",
                    streetAddress = StreetAddress,
                    postalCode = PostalCode,
                    addressLocality = AddressLocality,
                    addressCountry = AddressCountry
                },
                contactPoint = new
                {
                    type = "ContactPoint",
                    contactType = "customer support",
                    email = ContactEmail,
                    availableLanguage = new[] { "en", "de" }
                },
            },
        };

        // "context" and "graph" are plain C# names that ToJsonLd rewrites into the JSON-LD
        // "@context" and "@graph" keys.
        return ToJsonLd(new { context = "https://schema.org", graph });
    }

    /// <summary>
    /// Returns the story-detail graph: Book + Audiobook (when audio is available) +
    /// BreadcrumbList. Stories are rendered as schema.org Book to match the canonical
    /// ItemType Google Books expects. Author as Person when the author is a real
    /// person; as Organization (the AI imprint) when the story is AI-generated.
    /// wordCount is the sum of per-chapter words so Google can estimate reading
    /// time without crawling every chapter HTML.
    /// </summary>
    public static string BuildStoryDocument(
        StoryDetailDto story,
        IShareUrlService urls,
        int chapterCount)
    {
        var storyUrl = urls.BuildStoryUrl(story.Slug);
        // The same resolver is used for avatars and for speaker and contest images, not only for
        // covers.
        var coverUrl = urls.ResolveCoverImageUrl(story.CoverUrl);

        var bookNode = new Dictionary<string, object?>
        {
            ["@type"] = "Book",
            ["@id"] = storyUrl + "#book",
            ["url"] = storyUrl,
            ["name"] = story.Title,
            ["description"] = Truncate(story.Description, 500),
            ["image"] = coverUrl,
            ["datePublished"] = story.PublishedDate.ToUniversalTime().ToString("yyyy-MM-dd"),
            ["inLanguage"] = story.Language,
            ["numberOfPages"] = chapterCount,
            ["genre"] = story.Category,
            ["author"] = story.AuthorIsAiImprint
                ? (object)ImprintNode(story.AuthorName, urls.BuildAuthorUrl(story.AuthorSlug ?? string.Empty), urls)
                : new
                {
                    type = "Person",
                    name = story.AuthorName,
                    url = urls.BuildAuthorUrl(story.AuthorSlug ?? string.Empty),
                },
            ["publisher"] = new { type = "Organization", @id = urls.BaseUrl + "/#organization", name = "GarreLor", url = urls.HomeUrl },
        };

        // Google prefers wordCount over numberOfPages for Book; emit both when we have it.
        var totalWords = story.Chapters.Sum(c => c.WordCount);
        // wordCount is omitted when the chapter sum is 0, including when there are no chapters.
        // numberOfPages is always written, even when chapterCount is 0.
        if (totalWords > 0) bookNode["wordCount"] = totalWords;

        // schema.org/EBook tells search engines this is text for e-readers rather than
        // a static "book" abstract — the better fit for an online story catalogue.
        // isAccessibleForFree signals to Google that no paywall blocks the markup; we
        // ship every story fully ungated. typicalAgeRange + isFamilyFriendly come from
        // the story's MinAge field (used as a content-rating signal).
        bookNode["bookFormat"] = "https://schema.org/EBook";
        bookNode["isAccessibleForFree"] = true;

        // MinAge drives both the age range and the family-friendly flag. When MinAge is null,
        // neither property is written.
        if (story.MinAge is { } minAge)
        {
            // The range is open-ended, with no upper bound. MinAge 13 yields "13-".
            bookNode["typicalAgeRange"] = $"{minAge}-";
            // Stories targeted at young readers (≤12) carry the explicit family-friendly
            // signal Google can use for SafeSearch + suggested-content thresholds.
            bookNode["isFamilyFriendly"] = minAge <= 12;
        }

        // Keywords from the story's tag list, comma-joined (schema.org convention).
        var keywords = story.Tags.Select(t => t.Name).Where(n => !string.IsNullOrWhiteSpace(n)).ToArray();
        if (keywords.Length > 0) bookNode["keywords"] = string.Join(", ", keywords);

        // Main characters as schema.org/Person entities — gives Google's "things in this
        // book" surface explicit nodes to link against.
        var characters = story.MainCharacters
            .Where(m => !string.IsNullOrWhiteSpace(m.Name))
            .Select(m => new { type = "Person", name = m.Name })
            .ToArray();
        if (characters.Length > 0) bookNode["character"] = characters;

        // Each audiobook variant should appear as a workExample on the Book so Google
        // can discover the audio version via the parent story. Schema.org/Audiobook
        // is a subtype of Book — we mark it as a WorkExample of the parent.
        if (story.HasAudio)
        {
            bookNode["workExample"] = new[]
            {
                new Dictionary<string, object?>
                {
                    ["@type"] = "Audiobook",
                    ["@id"] = storyUrl + "#audiobook",
                    ["url"] = storyUrl,
                    ["name"] = story.Title,
                    ["bookFormat"] = "https://schema.org/AudiobookFormat",
                    ["inLanguage"] = story.Language,
                    ["isAccessibleForFree"] = true,
                },
            };
        }

        // Transparency marker: Google's "About this result" popup uses
        // additionalProperty.aiGenerated = true to distinguish AI books from
        // traditionally-authored content.
        if (story.IsAiGenerated == true)
        {
            bookNode["additionalProperty"] = new[]
            {
                new Dictionary<string, object?>
                {
                    ["@type"] = "PropertyValue",
                    ["name"] = "aiGenerated",
                    ["value"] = true,
                },
            };
        }

        // Both a positive review count and a positive rating are required. A story with reviews
        // but a rating of 0 emits no aggregateRating at all.
        if (story.ReviewCount > 0 && story.Rating > 0)
        {
            bookNode["aggregateRating"] = new
            {
                type = "AggregateRating",
                ratingValue = Math.Round(story.Rating, 1),
                reviewCount = story.ReviewCount,
                bestRating = 5,
                worstRating = 1,
            };
        }

        var breadcrumbItems = new List<object>
        {
            new { type = "ListItem", position = 1, name = "Home", item = urls.HomeUrl },
        };

        var ancestors = story.CategoryAncestorSlugPath;
        // Breadcrumb depth depends on the category path. A path of 1–4 slugs gives Home › category
        // › story. A null, empty or deeper-than-four path skips the category level entirely, and
        // the story moves to position 2.
        if (ancestors is { Count: > 0 and <= 4 })
        {
            // Slugs past the actual depth are passed as null, so a two-level path
            // ["fantasy","urban"] calls BuildCategoryUrl("fantasy","urban",null,null).
            var categoryUrl = urls.BuildCategoryUrl(
                ancestors[0],
                ancestors.Count > 1 ? ancestors[1] : null,
                ancestors.Count > 2 ? ancestors[2] : null,
                ancestors.Count > 3 ? ancestors[3] : null);
            breadcrumbItems.Add(new { type = "ListItem", position = 2, name = story.Category, item = categoryUrl });
            breadcrumbItems.Add(new { type = "ListItem", position = 3, name = story.Title, item = storyUrl });
        }
        else
        {
            breadcrumbItems.Add(new { type = "ListItem", position = 2, name = story.Title, item = storyUrl });
        }

        var breadcrumb = new { type = "BreadcrumbList", itemListElement = breadcrumbItems.ToArray() };

        var graph = new object?[] { bookNode, breadcrumb };
        return ToJsonLd(new { context = "https://schema.org", graph });
    }

    /// <summary>
    /// Returns the author-profile document: a ProfilePage whose mainEntity is either
    /// schema.org Person (real writer) or schema.org Organization (AI imprint), with
    /// sameAs links when social URLs are available.
    /// </summary>
    public static string BuildAuthorDocument(
        AuthorDto author,
        IShareUrlService urls,
        IReadOnlyList<string>? sameAs = null,
        IReadOnlyList<StoryDto>? stories = null,
        bool importedStoriesIndexable = true)
    {
        var authorUrl = urls.BuildAuthorUrl(author.Slug);

        var graphNode = author.IsAiImprint
            ? new Dictionary<string, object?>
            {
                ["@type"] = "Organization",
                ["@id"] = authorUrl + "#imprint",
                ["url"] = authorUrl,
                ["name"] = author.Name,
                ["description"] = Truncate(author.Bio, 500),
                ["image"] = urls.ResolveCoverImageUrl(author.AvatarUrl),
                ["parentOrganization"] = GarreLorOrganizationReference(urls),
            }
            : new Dictionary<string, object?>
            {
                ["@type"] = "Person",
                ["@id"] = authorUrl + "#person",
                ["url"] = authorUrl,
                ["name"] = author.Name,
                ["description"] = Truncate(author.Bio, 500),
                ["image"] = urls.ResolveCoverImageUrl(author.AvatarUrl),
                ["jobTitle"] = author.Role,
            };

        // sameAs lives on the Person/Organization node, not the wrapper.
        var sameAsClean = (sameAs ?? Array.Empty<string>())
            .Where(u => !string.IsNullOrWhiteSpace(u))
            .Distinct()
            .ToArray();
        // sameAs is attached only to Person nodes. Links passed in for an AI imprint are filtered
        // and then discarded.
        if (sameAsClean.Length > 0 && !author.IsAiImprint)
        {
            graphNode["sameAs"] = sameAsClean;
        }

        // schema.org/ProfilePage wraps a Person or Organization as its mainEntity —
        // that's Google's documented markup for creator landing pages, including
        // AI imprints which we model as an Organization with
        // parentOrganization = GarreLor. The /authors/{slug} route gets the
        // ProfilePage treatment because both shapes are ProfilePage-eligible
        // (Person, Organization).
        var profilePage = new Dictionary<string, object?>
        {
            ["context"] = "https://schema.org",
            ["type"] = "ProfilePage",
            ["mainEntity"] = graphNode,
        };

        // hasPart nests a Book per published story so Google can build an
        // author knowledge-panel with linked works and read each item as a
        // first-class entity (matches the inner-Book shape we emit on
        // /stories/{slug}, so the same JSON-LD node parses identically on
        // both surfaces). Omitted when the caller doesn't supply stories —
        // the ProfilePage marker stays useful for the bare-profile case even
        // without the embedded works.
        var bookList = (stories ?? Array.Empty<StoryDto>())
            .Where(s => !string.IsNullOrWhiteSpace(s.Slug))
            .Where(s => importedStoriesIndexable || !GarreLor.Shared.Ads.AdEligibility.IsReplicatedContent(s.ImportSource, s.IsPublicDomainReproduction))
            .Select(s =>
            {
                var storyUrl = urls.BuildStoryUrl(s.Slug);
                return (object)new Dictionary<string, object?>
                {
                    ["@type"] = "Book",
                    ["@id"] = storyUrl + "#book",
                    ["url"] = storyUrl,
                    ["name"] = s.Title,
                };
            })
            .ToArray();
        // hasPart is added only when at least one book survives the filters. It is never written
        // as an empty array.
        if (bookList.Length > 0)
        {
            profilePage["hasPart"] = bookList;
        }

        return ToJsonLd(profilePage);
    }

    /// <summary>
    /// Converts a possibly path-joined category slug (e.g. "fantasy/urban-fantasy") to
    /// the canonical multi-segment URL the SPA serves. Each segment becomes a separate
    /// path parameter; nesting depth is capped at the route's four levels.
    /// </summary>
    private static string BuildCategoryUrlFromStoredSlug(IShareUrlService urls, string storedSlug)
    {
        // A null slug is treated as empty, and RemoveEmptyEntries plus TrimEntries drop blank
        // segments, so " a//b " yields ["a","b"]. Segments beyond the fourth are dropped silently.
        var parts = (storedSlug ?? string.Empty)
            .Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return urls.BuildCategoryUrl(
            parts.Length > 0 ? parts[0] : null,
            parts.Length > 1 ? parts[1] : null,
            parts.Length > 2 ? parts[2] : null,
            parts.Length > 3 ? parts[3] : null);
    }

    /// <summary>
    /// Returns the category-browse graph: schema.org CollectionPage wrapping an
    /// ItemList of stories in this category, plus a BreadcrumbList. Capped at 50
    /// items per page by default to keep the markup compact; remaining stories live on
    /// subsequent paginated requests.
    /// </summary>
    /// <param name="totalCount">
    /// True number of stories in this category across every page. When supplied,
    /// the JSON-LD <c>numberOfItems</c> reflects the corpus instead of just the
    /// page slice — Google uses this for paginated CollectionPage signals so a
    /// category with 134 stories doesn't get indexed as a 50-item shelf on
    /// every paginated request.
    /// </param>
    /// <param name="positionOffset">
    /// 0-based position offset for the first item passed in <paramref name="stories"/>.
    /// Page N&gt;1 stories should advertise positions N*pageSize+1, N*pageSize+2… not
    /// 1..pageSize, otherwise Google sees duplicate positions across paginated
    /// pages and can't reconcile the shared CollectionPage @id.
    /// </param>
    public static string BuildCategoryDocument(
        string categoryName,
        string categorySlug,
        IReadOnlyList<StoryDto> stories,
        IShareUrlService urls,
        int maxItems = 50,
        int positionOffset = 0,
        int? totalCount = null,
        // Raw path components let the caller splice profile specs into the breadcrumb href.
        // Leave them null when legacy slug or flat-row path should be used instead.
        string? level0Slug = null,
        string? level1Slug = null,
        string? level2Slug = null,
        string? level3Slug = null,
        bool importedStoriesIndexable = true)
    {
        // The filter runs before Take, so up to maxItems eligible stories are listed. Positions
        // count only the kept stories: with offset 50, the first kept story is position 51
        // regardless of what was filtered out.
        var itemList = stories
            .Where(s => importedStoriesIndexable || !GarreLor.Shared.Ads.AdEligibility.IsReplicatedContent(s.ImportSource, s.IsPublicDomainReproduction))
            .Take(maxItems)
            .Select((s, i) => new
            {
                type = "ListItem",
                position = positionOffset + i + 1,
                url = urls.BuildStoryUrl(s.Slug),
                name = s.Title,
            })
            .Cast<object>()
            .ToArray();

        // Canonical breadcrumb href: prefer explicit path components when supplied so the
        // category schema agrees with the page's own canonical. Falls back to the legacy slug
        // join (made multi-segment via the URL builder) for callers that don't have the path
        // components in hand.
        var categoryUrl = level0Slug is not null
            ? urls.BuildCategoryUrl(level0Slug, level1Slug, level2Slug, level3Slug)
            : BuildCategoryUrlFromStoredSlug(urls, categorySlug);

        var graph = new object[]
        {
            new
            {
                type = "CollectionPage",
                id = categoryUrl + "#collection",
                url = categoryUrl,
                name = $"{categoryName} stories on GarreLor",
                mainEntity = new
                {
                    type = "ItemList",
                    numberOfItems = totalCount ?? stories.Count,
                    itemListElement = itemList,
                },
            },
            new
            {
                type = "BreadcrumbList",
                itemListElement = new object[]
                {
                    new { type = "ListItem", position = 1, name = "Home", item = urls.HomeUrl },
                    new { type = "ListItem", position = 2, name = categoryName, item = categoryUrl },
                },
            },
        };

        return ToJsonLd(new { context = "https://schema.org", graph });
    }

    public static string BuildAboutDocument(
        IShareUrlService urls,
        string path,
        string name,
        string description,
        string? imageUrl = null,
        string parentName = "About",
        string parentPath = "/about")
    {
        var pageUrl = urls.BuildAbsoluteUrl(path);
        var webPage = new Dictionary<string, object?>
        {
            ["@type"] = "AboutPage",
            ["@id"] = pageUrl + "#webpage",
            ["url"] = pageUrl,
            ["name"] = name,
            ["description"] = Truncate(description, 500),
            ["isPartOf"] = new { type = "WebSite", @id = urls.BaseUrl + "/#website" },
            ["publisher"] = new { type = "Organization", @id = urls.BaseUrl + "/#organization", name = "GarreLor", url = urls.HomeUrl },
        };
        if (!string.IsNullOrWhiteSpace(imageUrl))
        {
            webPage["primaryImageOfPage"] = urls.ResolveCoverImageUrl(imageUrl);
        }

        var breadcrumbItems = new List<object>
        {
            new { type = "ListItem", position = 1, name = "Home", item = urls.HomeUrl },
        };
        // Breadcrumb positions stay contiguous. If parentName is blank, the parent crumb is
        // skipped and the page itself takes position 2 instead of 3.
        var position = 2;
        if (!string.IsNullOrWhiteSpace(parentName))
        {
            // A null parentPath falls back to "/about" even when a parent name is supplied.
            breadcrumbItems.Add(new { type = "ListItem", position = position++, name = parentName, item = urls.BuildAbsoluteUrl(parentPath ?? "/about") });
        }
        breadcrumbItems.Add(new { type = "ListItem", position, name, item = pageUrl });

        object?[] graph =
        [
            webPage,
            new
            {
                type = "BreadcrumbList",
                itemListElement = breadcrumbItems.ToArray(),
            },
        ];

        return ToJsonLd(new { context = "https://schema.org", graph });
    }

    public sealed record TeamMemberNode(string Name, string Role, string Path, IReadOnlyList<string> SameAs);

    /// <summary>
    /// Roster of the GarreLor staff. Emits schema.org/AboutPage plus a
    /// schema.org/ItemList of <c>ListItem</c> entries, each carrying a
    /// <c>Person</c> wired back to the <c>Organization</c> with
    /// <c>worksFor</c>. Adds <c>sameAs</c> links to socials.
    /// </summary>
    public static string BuildTeamDocument(
        IShareUrlService urls,
        string name,
        string description,
        IReadOnlyList<TeamMemberNode> members)
    {
        var pageUrl = urls.BuildAbsoluteUrl("/about/team");
        var organizationId = urls.BaseUrl + "/#organization";

        var webPage = new Dictionary<string, object?>
        {
            ["@type"] = "AboutPage",
            ["@id"] = pageUrl + "#webpage",
            ["url"] = pageUrl,
            ["name"] = name,
            ["description"] = Truncate(description, 500),
            ["isPartOf"] = new { type = "WebSite", @id = urls.BaseUrl + "/#website" },
            ["publisher"] = new { type = "Organization", @id = organizationId, name = "GarreLor", url = urls.HomeUrl },
        };

        var roster = new Dictionary<string, object?>
        {
            ["@type"] = "ItemList",
            ["@id"] = pageUrl + "#roster",
            ["numberOfItems"] = members.Count,
            ["itemListElement"] = members.Select((member, i) => (object)new Dictionary<string, object?>
            {
                ["@type"] = "ListItem",
                ["position"] = i + 1,
                ["item"] = TeamPersonNode(urls, member, organizationId),
            }).ToArray(),
        };

        object?[] graph =
        [
            webPage,
            roster,
            new
            {
                type = "BreadcrumbList",
                itemListElement = new object[]
                {
                    new { type = "ListItem", position = 1, name = "Home", item = urls.HomeUrl },
                    new { type = "ListItem", position = 2, name = "About", item = urls.BuildAbsoluteUrl("/about") },
                    new { type = "ListItem", position = 3, name = name, item = pageUrl },
                },
            },
        ];

        return ToJsonLd(new { context = "https://schema.org", graph });
    }

    /// <summary>
    /// Per-role page payload. Emits schema.org/ProfilePage with a
    /// schema.org/Person mainEntity (name, jobTitle = role, sameAs, worksFor).
    /// </summary>
    public static string BuildTeamMemberDocument(
        IShareUrlService urls,
        TeamMemberNode member,
        string description)
    {
        var pageUrl = urls.BuildAbsoluteUrl(member.Path);
        var organizationId = urls.BaseUrl + "/#organization";

        var webPage = new Dictionary<string, object?>
        {
            ["@type"] = "ProfilePage",
            ["@id"] = pageUrl + "#webpage",
            ["url"] = pageUrl,
            ["name"] = member.Name,
            ["description"] = Truncate(description, 500),
            ["isPartOf"] = new { type = "WebSite", @id = urls.BaseUrl + "/#website" },
            ["mainEntity"] = TeamPersonNode(urls, member, organizationId),
            ["publisher"] = new { type = "Organization", @id = organizationId, name = "GarreLor", url = urls.HomeUrl },
        };

        object?[] graph =
        [
            webPage,
            new
            {
                type = "BreadcrumbList",
                itemListElement = new object[]
                {
                    new { type = "ListItem", position = 1, name = "Home", item = urls.HomeUrl },
                    new { type = "ListItem", position = 2, name = "About", item = urls.BuildAbsoluteUrl("/about") },
                    new { type = "ListItem", position = 3, name = "Team", item = urls.BuildAbsoluteUrl("/about/team") },
                    new { type = "ListItem", position = 4, name = member.Name, item = pageUrl },
                },
            },
        ];

        return ToJsonLd(new { context = "https://schema.org", graph });
    }

    private static Dictionary<string, object?> TeamPersonNode(IShareUrlService urls, TeamMemberNode member, string organizationId)
    {
        var pageUrl = urls.BuildAbsoluteUrl(member.Path);
        var node = new Dictionary<string, object?>
        {
            ["@type"] = "Person",
            ["@id"] = pageUrl + "#person",
            ["name"] = member.Name,
            ["url"] = pageUrl,
            ["jobTitle"] = member.Role,
            ["worksFor"] = new { type = "Organization", @id = organizationId, name = LegalName, url = urls.HomeUrl },
        };
        // Only the member's SameAs count is checked here. Its entries are copied as given, without
        // the blank-link or duplicate filtering that author profiles apply.
        if (member.SameAs.Count > 0)
        {
            node["sameAs"] = member.SameAs.ToArray();
        }
        return node;
    }

    /// <summary>
    /// Returns the authors-list graph: CollectionPage wrapping an ItemList of
    /// all Person/Organization entries, plus a BreadcrumbList.
    /// </summary>
    public static string BuildAuthorsListDocument(IReadOnlyList<AuthorDto> authors, IShareUrlService urls, int? totalCount = null, bool importedStoriesIndexable = true)
    {
        var collectionUrl = urls.BuildAbsoluteUrl("/authors");
        var items = authors ?? Array.Empty<AuthorDto>();
        // The noindex check runs before Select, so the ListItem positions stay consecutive over
        // the authors that remain.
        var itemList = items
            .Where(a => !GarreLor.Shared.Ads.AdEligibility.ShouldNoIndexAuthor(a.AllWorksImported, importedStoriesIndexable, a.HasNoPublishedWorks))
            .Select((a, i) =>
        {
            var node = new Dictionary<string, object?>
            {
                ["@type"] = a.IsAiImprint ? "Organization" : "Person",
                ["name"] = a.Name,
                ["url"] = urls.BuildAuthorUrl(a.Slug),
            };
            if (a.IsAiImprint)
            {
                node["parentOrganization"] = GarreLorOrganizationReference(urls);
            }
            if (!string.IsNullOrWhiteSpace(a.Bio))
            {
                // Bios on the list page are capped at 300 characters; the profile page uses 500.
                node["description"] = Truncate(a.Bio, 300);
            }
            return new
            {
                type = "ListItem",
                position = i + 1,
                item = node,
            };
        }).ToArray();

        var graph = new object[]
        {
            new
            {
                type = "CollectionPage",
                id = collectionUrl + "#collection",
                url = collectionUrl,
                name = "Authors on GarreLor",
                isPartOf = new { type = "WebSite", @id = urls.BaseUrl + "/#website" },
                publisher = new { type = "Organization", @id = urls.BaseUrl + "/#organization", name = "GarreLor", url = urls.HomeUrl },
                mainEntity = items.Count > 0 ? new
                {
                    type = "ItemList",
                    numberOfItems = totalCount ?? items.Count,
                    itemListElement = itemList,
                } : null,
            },
            new
            {
                type = "BreadcrumbList",
                itemListElement = new object[]
                {
                    new { type = "ListItem", position = 1, name = "Home", item = urls.HomeUrl },
                    new { type = "ListItem", position = 2, name = "Authors", item = collectionUrl },
                },
            },
        };

        return ToJsonLd(new { context = "https://schema.org", graph });
    }

    /// <summary>
    /// Returns the stories-list graph: CollectionPage wrapping an ItemList of
    /// the page's stories, plus a BreadcrumbList. Search results are pre-crawled
    /// and unsuitable for indexing — caller should pair this with a
    /// noindex,follow meta tag.
    /// </summary>
    public static string BuildStoriesListDocument(
        IReadOnlyList<StoryDto> stories, IShareUrlService urls,
        int? totalCount = null, int positionOffset = 0,
        bool importedStoriesIndexable = true)
    {
        var collectionUrl = urls.BuildAbsoluteUrl("/stories");

        var items = stories ?? Array.Empty<StoryDto>();
        var itemList = items
            .Where(s => importedStoriesIndexable || !GarreLor.Shared.Ads.AdEligibility.IsReplicatedContent(s.ImportSource, s.IsPublicDomainReproduction))
            .Select((s, i) => new
        {
            type = "ListItem",
            position = positionOffset + i + 1,
            url = urls.BuildStoryUrl(s.Slug),
            name = s.Title,
        }).ToArray();

        var graph = new object[]
        {
            new
            {
                type = "CollectionPage",
                id = collectionUrl + "#collection",
                url = collectionUrl,
                name = "Stories on GarreLor",
                isPartOf = new { type = "WebSite", @id = urls.BaseUrl + "/#website" },
                publisher = new { type = "Organization", @id = urls.BaseUrl + "/#organization", name = "GarreLor", url = urls.HomeUrl },
                mainEntity = items.Count > 0 ? new
                {
                    type = "ItemList",
                    numberOfItems = totalCount ?? items.Count,
                    itemListElement = itemList,
                } : null,
            },
            new
            {
                type = "BreadcrumbList",
                itemListElement = new object[]
                {
                    new { type = "ListItem", position = 1, name = "Home", item = urls.HomeUrl },
                    new { type = "ListItem", position = 2, name = "Stories", item = collectionUrl },
                },
            },
        };

        return ToJsonLd(new { context = "https://schema.org", graph });
    }

    /// <summary>Help Center index — CollectionPage + ItemList of categories + BreadcrumbList.</summary>
    public static string BuildHelpDocument(IReadOnlyList<HelpCategoryDto> categories, IShareUrlService urls)
    {
        var pageUrl = urls.BuildAbsoluteUrl("/help");
        var items = categories ?? Array.Empty<HelpCategoryDto>();
        var itemList = items.Select((c, i) => new
        {
            type = "ListItem",
            position = i + 1,
            name = c.Name,
            item = urls.BuildAbsoluteUrl("/help/categories/" + c.Slug),
        }).ToArray();
        var graph = new object[]
        {
            new
            {
                type = "CollectionPage",
                id = pageUrl + "#collection",
                url = pageUrl,
                name = "Help Center",
                isPartOf = new { type = "WebSite", @id = urls.BaseUrl + "/#website" },
                publisher = new { type = "Organization", @id = urls.BaseUrl + "/#organization", name = "GarreLor", url = urls.HomeUrl },
                mainEntity = itemList.Length > 0
                    ? new { type = "ItemList", numberOfItems = itemList.Length, itemListElement = itemList }
                    : null,
            },
            new
            {
                type = "BreadcrumbList",
                itemListElement = new object[]
                {
                    new { type = "ListItem", position = 1, name = "Home", item = urls.HomeUrl },
                    new { type = "ListItem", position = 2, name = "Help", item = pageUrl },
                },
            },
        };
        return ToJsonLd(new { context = "https://schema.org", graph });
    }

    /// <summary>Help article — Article + BreadcrumbList.</summary>
    public static string BuildHelpArticleDocument(HelpArticleDto article, IShareUrlService urls)
    {
        var pageUrl = urls.BuildAbsoluteUrl("/help/articles/" + article.Slug);
        var categoryUrl = urls.BuildAbsoluteUrl("/help/categories/" + article.CategorySlug);
        var articleNode = new Dictionary<string, object?>
        {
            ["@type"] = "Article",
            ["@id"] = pageUrl + "#article",
            ["url"] = pageUrl,
            ["headline"] = article.Title,
            ["articleSection"] = article.CategoryName,
            ["dateModified"] = article.UpdatedAt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"),
            ["isPartOf"] = new { type = "WebSite", @id = urls.BaseUrl + "/#website" },
            ["mainEntityOfPage"] = pageUrl,
            ["publisher"] = new { type = "Organization", @id = urls.BaseUrl + "/#organization", name = "GarreLor", url = urls.HomeUrl },
        };
        if (!string.IsNullOrWhiteSpace(article.Summary))
        {
            articleNode["description"] = Truncate(article.Summary, 300);
        }
        var graph = new object[]
        {
            articleNode,
            new
            {
                type = "BreadcrumbList",
                itemListElement = new object[]
                {
                    new { type = "ListItem", position = 1, name = "Home", item = urls.HomeUrl },
                    new { type = "ListItem", position = 2, name = "Help", item = urls.BuildAbsoluteUrl("/help") },
                    new { type = "ListItem", position = 3, name = article.CategoryName, item = categoryUrl },
                    new { type = "ListItem", position = 4, name = article.Title, item = pageUrl },
                },
            },
        };
        return ToJsonLd(new { context = "https://schema.org", graph });
    }

    /// <summary>Help category — CollectionPage of its articles + BreadcrumbList.</summary>
    public static string BuildHelpCategoryDocument(HelpCategoryDto category, IReadOnlyList<HelpArticleDto> articles, IShareUrlService urls)
    {
        var pageUrl = urls.BuildAbsoluteUrl("/help/categories/" + category.Slug);
        var items = articles ?? Array.Empty<HelpArticleDto>();
        var itemList = items.Select((a, i) => new
        {
            type = "ListItem",
            position = i + 1,
            name = a.Title,
            item = urls.BuildAbsoluteUrl("/help/articles/" + a.Slug),
        }).ToArray();
        var collectionNode = new Dictionary<string, object?>
        {
            ["@type"] = "CollectionPage",
            ["@id"] = pageUrl + "#collection",
            ["url"] = pageUrl,
            ["name"] = category.Name,
            ["isPartOf"] = new { type = "WebSite", @id = urls.BaseUrl + "/#website" },
            ["publisher"] = new { type = "Organization", @id = urls.BaseUrl + "/#organization", name = "GarreLor", url = urls.HomeUrl },
        };
        if (!string.IsNullOrWhiteSpace(category.Description))
        {
            collectionNode["description"] = Truncate(category.Description, 300);
        }
        if (itemList.Length > 0)
        {
            collectionNode["mainEntity"] = new { type = "ItemList", numberOfItems = itemList.Length, itemListElement = itemList };
        }
        var graph = new object[]
        {
            collectionNode,
            new
            {
                type = "BreadcrumbList",
                itemListElement = new object[]
                {
                    new { type = "ListItem", position = 1, name = "Home", item = urls.HomeUrl },
                    new { type = "ListItem", position = 2, name = "Help", item = urls.BuildAbsoluteUrl("/help") },
                    new { type = "ListItem", position = 3, name = category.Name, item = pageUrl },
                },
            },
        };
        return ToJsonLd(new { context = "https://schema.org", graph });
    }

    /// <summary>FAQ page — FAQPage (variant of WebPage included in rich-result eligibility).</summary>
    public static string BuildFaqDocument(IReadOnlyList<FaqCategoryDto> categories, IShareUrlService urls)
    {
        var pageUrl = urls.BuildAbsoluteUrl("/help/faq");
        // FAQs from all categories are flattened in category order, and that order becomes the
        // order of the questions.
        var allFaqs = (categories ?? Array.Empty<FaqCategoryDto>()).SelectMany(c => c.Faqs).ToList();
        var graph = new List<object?>();
        // With no FAQs at all, the FAQPage node is left out and only the breadcrumb is emitted,
        // instead of an FAQPage with an empty mainEntity.
        if (allFaqs.Count > 0)
        {
            graph.Add(new
            {
                type = "FAQPage",
                id = pageUrl + "#faq",
                url = pageUrl,
                mainEntity = allFaqs.Select(f => new
                {
                    type = "Question",
                    name = f.Question,
                    acceptedAnswer = new { type = "Answer", text = StripHtml(f.AnswerHtml) },
                }).ToArray(),
            });
        }
        graph.Add(new
        {
            type = "BreadcrumbList",
            itemListElement = new object[]
            {
                new { type = "ListItem", position = 1, name = "Home", item = urls.HomeUrl },
                new { type = "ListItem", position = 2, name = "Help", item = urls.BuildAbsoluteUrl("/help") },
                new { type = "ListItem", position = 3, name = "FAQ", item = pageUrl },
            },
        });
        return ToJsonLd(new { context = "https://schema.org", graph });
    }

    /// <summary>One legal document, carried into the hub's document roster.
    /// The path is the capability URL and is never shown as link text.</summary>
    public sealed record LegalDocumentLink(string Title, string Path);

    /// <summary>
    /// Legal hub — CollectionPage of its policy documents + BreadcrumbList, same shape as
    /// <see cref="BuildAuthorsListDocument"/>. Takes the resolved document roster rather than
    /// hardcoding it, because the roster order is the single ordering contract with
    /// <c>LegalHubPage</c>, <c>DocumentLinks</c>, and the /legal prerender.
    /// </summary>
    public static string BuildLegalDocument(IReadOnlyList<LegalDocumentLink> documents, IShareUrlService urls)
    {
        var collectionUrl = urls.BuildAbsoluteUrl("/legal");
        var items = documents ?? Array.Empty<LegalDocumentLink>();

        // The list keeps the order of the roster it is given, and positions are numbered from 1 in
        // that order.
        var itemList = items.Select((d, i) => new
        {
            type = "ListItem",
            position = i + 1,
            name = d.Title,
            item = urls.BuildAbsoluteUrl(d.Path),
        }).ToArray();

        var graph = new object[]
        {
            new
            {
                type = "CollectionPage",
                id = collectionUrl + "#collection",
                url = collectionUrl,
                name = "Legal — GarreLor",
                isPartOf = new { type = "WebSite", @id = urls.BaseUrl + "/#website" },
                publisher = new { type = "Organization", @id = urls.BaseUrl + "/#organization", name = "GarreLor", url = urls.HomeUrl },
                mainEntity = itemList.Length > 0 ? new
                {
                    type = "ItemList",
                    numberOfItems = itemList.Length,
                    itemListElement = itemList,
                } : null,
            },
            new
            {
                type = "BreadcrumbList",
                itemListElement = new object[]
                {
                    new { type = "ListItem", position = 1, name = "Home", item = urls.HomeUrl },
                    new { type = "ListItem", position = 2, name = "Legal", item = collectionUrl },
                },
            },
        };

        return ToJsonLd(new { context = "https://schema.org", graph });
    }

    /// <summary>Speaker / producer profile — Person (voice-actor pattern, like an author
    /// profile but for a narrator) + its audio samples + breadcrumb.</summary>
    public static string BuildSpeakerDocument(SpeakerDetailDto speaker, IShareUrlService urls)
    {
        // The slug is percent-encoded here, so a slug containing "/" or spaces stays a single path
        // segment.
        var pageUrl = urls.BuildAbsoluteUrl("/speakers/" + Uri.EscapeDataString(speaker.Slug));
        var listUrl = urls.BuildAbsoluteUrl("/speakers");

        var person = new Dictionary<string, object?>
        {
            ["@type"] = "Person",
            ["@id"] = pageUrl + "#person",
            ["url"] = pageUrl,
            ["name"] = speaker.DisplayName,
            ["description"] = Truncate(speaker.Bio, 500),
        };
        if (!string.IsNullOrWhiteSpace(speaker.Headline))
        {
            person["jobTitle"] = speaker.Headline.Trim();
        }
        if (!string.IsNullOrWhiteSpace(speaker.PhotoUrl))
        {
            person["image"] = urls.ResolveCoverImageUrl(speaker.PhotoUrl);
        }
        var languages = speaker.Languages.Where(l => !string.IsNullOrWhiteSpace(l)).ToArray();
        if (languages.Length > 0)
        {
            person["knowsLanguage"] = languages;
        }
        var specialties = speaker.Specialties.Where(t => !string.IsNullOrWhiteSpace(t)).ToArray();
        if (specialties.Length > 0)
        {
            person["knowsAbout"] = specialties;
        }

        var webPage = new Dictionary<string, object?>
        {
            ["@type"] = "ProfilePage",
            ["@id"] = pageUrl + "#webpage",
            ["url"] = pageUrl,
            ["name"] = speaker.DisplayName,
            ["isPartOf"] = new { type = "WebSite", @id = urls.BaseUrl + "/#website" },
            ["publisher"] = new { type = "Organization", @id = urls.BaseUrl + "/#organization", name = "GarreLor", url = urls.HomeUrl },
            ["mainEntity"] = person,
        };

        // Each reel / sample as an AudioObject so the speaker's voice is discoverable.
        var samples = speaker.Samples
            .Where(x => !string.IsNullOrWhiteSpace(x.AudioUrl))
            .Select(x =>
            {
                var audio = new Dictionary<string, object?>
                {
                    ["@type"] = "AudioObject",
                    ["name"] = x.Title,
                    ["contentUrl"] = urls.BuildAbsoluteUrl(x.AudioUrl!),
                };
                if (!string.IsNullOrWhiteSpace(x.Language))
                {
                    audio["inLanguage"] = x.Language;
                }
                // A duration of zero or less is treated as unknown, so the duration property is
                // omitted.
                if (x.DurationSeconds > 0)
                {
                    audio["duration"] = ToIso8601Duration(x.DurationSeconds);
                }
                return audio;
            })
            .ToArray();
        if (samples.Length > 0)
        {
            webPage["hasPart"] = samples;
        }

        object?[] graph =
        [
            webPage,
            new
            {
                type = "BreadcrumbList",
                itemListElement = new object[]
                {
                    new { type = "ListItem", position = 1, name = "Home", item = urls.HomeUrl },
                    new { type = "ListItem", position = 2, name = "Speakers", item = listUrl },
                    new { type = "ListItem", position = 3, name = speaker.DisplayName, item = pageUrl },
                },
            },
        ];

        return ToJsonLd(new { context = "https://schema.org", graph });
    }

    /// <summary>
    /// Contests index: CollectionPage + ItemList in which each contest is a schema.org Event.
    /// </summary>
    public static string BuildContestsDocument(IReadOnlyList<ContestSummaryDto> contests, IShareUrlService urls)
    {
        var collectionUrl = urls.BuildAbsoluteUrl("/contests");
        var items = contests ?? Array.Empty<ContestSummaryDto>();

        var itemList = items.Select((c, i) =>
        {
            var entry = new Dictionary<string, object?>
            {
                ["@type"] = "Event",
                ["name"] = c.Title,
                ["url"] = urls.BuildAbsoluteUrl($"/contests/{c.Year}/{Uri.EscapeDataString(c.Slug)}"),
                ["startDate"] = c.StartsAt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"),
                ["endDate"] = c.EndsAt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"),
                ["eventAttendanceMode"] = "https://schema.org/OnlineEventAttendanceMode",
            };
            return new { type = "ListItem", position = i + 1, item = entry };
        }).ToArray();

        var graph = new object[]
        {
            new
            {
                type = "CollectionPage",
                id = collectionUrl + "#collection",
                url = collectionUrl,
                name = "Contests on GarreLor",
                isPartOf = new { type = "WebSite", @id = urls.BaseUrl + "/#website" },
                publisher = new { type = "Organization", @id = urls.BaseUrl + "/#organization", name = "GarreLor", url = urls.HomeUrl },
                mainEntity = itemList.Length > 0 ? new
                {
                    type = "ItemList",
                    numberOfItems = itemList.Length,
                    itemListElement = itemList,
                } : null,
            },
            new
            {
                type = "BreadcrumbList",
                itemListElement = new object[]
                {
                    new { type = "ListItem", position = 1, name = "Home", item = urls.HomeUrl },
                    new { type = "ListItem", position = 2, name = "Contests", item = collectionUrl },
                },
            },
        };

        return ToJsonLd(new { context = "https://schema.org", graph });
    }

    /// <summary>
    /// Contest detail: schema.org Event + BreadcrumbList.
    /// OnlineEventAttendanceMode because contest platforms are inherently virtual.
    /// </summary>
    public static string BuildContestDocument(ContestDetailDto contest, IShareUrlService urls)
    {
        var pageUrl = urls.BuildAbsoluteUrl($"/contests/{contest.Year}/{Uri.EscapeDataString(contest.Slug)}");
        var listUrl = urls.BuildAbsoluteUrl("/contests");

        var eventNode = new Dictionary<string, object?>
        {
            ["@type"] = "Event",
            ["@id"] = pageUrl + "#event",
            ["url"] = pageUrl,
            ["name"] = contest.Title,
            ["startDate"] = contest.StartsAt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"),
            ["endDate"] = contest.EndsAt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"),
            ["eventAttendanceMode"] = "https://schema.org/OnlineEventAttendanceMode",
            ["location"] = new
            {
                type = "VirtualLocation",
                url = pageUrl,
            },
            ["organizer"] = new { type = "Organization", @id = urls.BaseUrl + "/#organization", name = "GarreLor", url = urls.HomeUrl },
            ["isAccessibleForFree"] = true,
        };

        if (!string.IsNullOrWhiteSpace(contest.Subtitle))
        {
            eventNode["description"] = Truncate(contest.Subtitle, 500);
        }

        // The first non-null image wins: the OG image, then the hero image, then the thumbnail. An
        // empty but non-null OG image stops the fallback, and the check below then omits the image
        // entirely.
        var image = contest.OgImageUrl ?? contest.HeroImageUrl ?? contest.ThumbnailImageUrl;
        if (!string.IsNullOrWhiteSpace(image))
        {
            eventNode["image"] = urls.ResolveCoverImageUrl(image);
        }

        // Cancelled contests must not claim to be scheduled.
        if (contest.Status != ContestStatusCode.Cancelled)
        {
            eventNode["eventStatus"] = "https://schema.org/EventScheduled";
        }

        var breadcrumb = new
        {
            type = "BreadcrumbList",
            itemListElement = new object[]
            {
                new { type = "ListItem", position = 1, name = "Home", item = urls.HomeUrl },
                new { type = "ListItem", position = 2, name = "Contests", item = listUrl },
                new { type = "ListItem", position = 3, name = contest.Title, item = pageUrl },
            },
        };

        var graph = new object?[] { eventNode, breadcrumb };
        return ToJsonLd(new { context = "https://schema.org", graph });
    }

    private static string ToIso8601Duration(double seconds)
    {
        // Fractional seconds are floored, so 125.9 seconds becomes 125 seconds and is written as
        // "PT2M5S". Minutes are not rolled into hours, so 3725 seconds comes out as "PT62M5S".
        var totalSeconds = (int)Math.Floor(seconds);
        var minutes = totalSeconds / 60;
        var remainder = totalSeconds % 60;
        return FormattableString.Invariant($"PT{minutes}M{remainder}S");
    }

    /// <summary>Reference to the marketplace itself as an organization (used as parentOrganization on AI imprints).</summary>
    private static Dictionary<string, object?> GarreLorOrganizationReference(IShareUrlService urls)
    {
        return new Dictionary<string, object?>
        {
            ["@type"] = "Organization",
            ["@id"] = urls.BaseUrl + "/#organization",
            ["name"] = "GarreLor",
            ["url"] = urls.HomeUrl,
        };
    }

    /// <summary>An AI imprint rendered as a linked Organization (used as book.author when the story is AI-generated).</summary>
    private static Dictionary<string, object?> ImprintNode(string name, string url, IShareUrlService urls)
    {
        return new Dictionary<string, object?>
        {
            ["@type"] = "Organization",
            ["name"] = name,
            ["url"] = url,
            ["parentOrganization"] = GarreLorOrganizationReference(urls),
        };
    }

    /// <summary>JSON-LD with Google's preferred context/type keys plus escape-proofing for `&lt;/script&gt;`.
    /// Uses <see cref="JavaScriptEncoder.UnsafeRelaxedJsonEscaping"/> so non-ASCII titles (German, Polish,
    /// Czech, etc.) survive verbatim into the cached JSON-LD instead of being \uXXXX-escaped — Google's
    /// rich-result parser is UTF-8 aware and the escaped form looks like malformed payload during evaluation.
    /// Still escapes <c>&lt;</c> as <c>\u003c</c> so script smuggling (e.g. a literature excerpt containing
    /// <c>&lt;/script&gt;</c>) cannot break out of the parent script tag.</summary>
    private static string ToJsonLd(object payload)
    {
        // .NET serializes anonymous-type property names verbatim — no JsonPropertyName is allowed on
        // anonymous types — so the schema.org-required "@context"/"@graph"/"@type"/"@id" keys must be
        // baked in by post-processing the rendered JSON. Google's rich-result pipeline rejects the
        // "typeless" payload shape as a soft warning that masks real markup issues during evaluation;
        // matching their canonical fixtures bumps the story/author pages from "Invalid" to "Valid".
        return JsonSerializer.Serialize(payload, JsonOpts)
            .Replace("\"context\":", "\"@context\":")
            .Replace("\"graph\":", "\"@graph\":")
            .Replace("\"type\":", "\"@type\":")
            .Replace("\"id\":", "\"@id\":")
            .Replace("<", "\\u003c");
    }

    /// <summary>
    /// WhenWritingNull drops null properties instead of emitting "key": null. That is what removes
    /// mainEntity on the list pages when the list is empty, and absent optional fields such as a
    /// null image, from the output.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new()
    {
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
        WriteIndented = false,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    private static string Truncate(string? input, int max)
    {
        // Null, empty or whitespace-only input returns an empty string, never null. The
        // serializer's null-skipping therefore does not apply, and "description" is still written
        // as "".
        if (string.IsNullOrWhiteSpace(input)) return string.Empty;
        var trimmed = input.Trim();
        if (trimmed.Length <= max) return trimmed;
        var cut = trimmed[..max];
        var lastSpace = cut.LastIndexOf(' ');
        // The cut backs up to the last space only when that space lies past the halfway mark. With
        // max 500, a space at index 260 gives a 260-character result; a space at 200, or no space
        // at all, keeps the hard 500-character cut mid-word.
        var safe = lastSpace > max / 2 ? cut[..lastSpace] : cut;
        // Trailing punctuation is trimmed before the ellipsis so text never ends in ",…" or ".…".
        // The result can be up to max + 1 characters long because of the appended "…".
        return safe.TrimEnd(',', '.', ';', ':') + "…";
    }

    private static readonly Regex HtmlTagPattern = new("<[^>]*>", RegexOptions.Compiled);

    /// <summary>
    /// Null or whitespace input returns an empty string, so an FAQ answer with no HTML still emits
    /// an "Answer" with empty text rather than dropping the node.
    /// </summary>
    private static string StripHtml(string? html)
    {
        if (string.IsNullOrWhiteSpace(html)) return string.Empty;
        // Strip tags and decode common entities so the JSON-LD answer text reads as plain
        // prose (Google's PAA / FAQ rich result surfaces narrow snippet only).
        var noTags = HtmlTagPattern.Replace(html, " ");
        // Entities are decoded after the tags are stripped. An encoded "&lt;b&gt;" therefore
        // survives as the literal text "<b>", and ToJsonLd later escapes its "<".
        var decoded = System.Net.WebUtility.HtmlDecode(noTags);
        var collapsed = Regex.Replace(decoded, @"\s+", " ");
        return collapsed.Trim();
    }
}
