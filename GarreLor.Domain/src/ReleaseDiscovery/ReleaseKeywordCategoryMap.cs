/*
 * Maps free-text theme tags to weighted catalog leaf paths and scores those leaves within one
 * top-level subtree. A static table pairs each key phrase with a slash-separated leaf path and a
 * weight of 2 or 1, and each row tokenises its phrase once when the table is built.
 * ScoreCandidates tokenises the incoming tags with the same Tokenize, keeps only rows whose path
 * lies under the requested slug, and uses ContainsPhrase to test each row against the tags,
 * summing weights per leaf. Entries and AllPaths expose that same table, so no second list has to
 * be kept in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarreLor.Domain.ReleaseDiscovery;

/// <summary>
/// Keyword → pricing catalog leaf map for <c>dominant_themes</c> terms.
/// Forward direction: raw tag → catalog leaf, weighted by specificity.
/// Each entry carries a <see cref="Entry.Weight"/>:
/// 2 for a definitive/core tag, 1 for supporting/evidential
/// categories. A hit's score contribution is its entry's weight;
/// hits of several entries on the same leaf accumulate. Reverse
/// direction — catalog-leaf enumeration — reads
/// <see cref="AllPaths"/>, which derives from these same entries so
/// the forward map and the enumeration stay synchronized by
/// construction.
///
/// Every cited path begins <c>{topLevelSlug}/</c>; scoring only
/// considers entries under the requested top-level slug.
///
/// <para>Two consumers share this resource:</para>
/// <list type="bullet">
///   <item>The forward map, <see cref="ScoreCandidates"/> /
///     <see cref="Entries"/> — tokenises each <c>dominant_themes</c>
///     term and checks, for every entry of the top-level subtree,
///     whether a term contains the entry's key phrase. An empty
///     <c>dominant_themes</c> set scores nothing.</item>
///   <item>The reverse direction, <see cref="AllPaths"/> — the
///     distinct set of paths the forward map cites; a path's
///     presence here means only that some tag maps to it.</item>
/// </list>
/// </summary>
public static class ReleaseKeywordCategoryMap
{
    /// <summary>Definitive/core tag.</summary>
    public const int WeightDefinitional = 2;

    /// <summary>Supporting/evidential category.</summary>
    public const int WeightEvidential = 1;

    /// <summary>
    /// Short aliases keep the table rows compact. Because they are constants, they need no static
    /// initialisation order and can be used safely in the array initialiser below.
    /// </summary>
    private const int D = WeightDefinitional;
    /// <summary>
    /// Same aliasing as D: every row in the table uses either D or E as its weight.
    /// </summary>
    private const int E = WeightEvidential;

    /// <summary>
    /// Row order matters only to AllPaths, which lists leaves in first-seen order; scoring visits
    /// every row whatever its position. A key phrase may repeat under different top-level slugs:
    /// "space opera" appears under sci-fi with weight 2 and under romance with weight 1, and
    /// "biography" appears under historical-fiction and non-fiction. The slug filter in
    /// ScoreCandidates keeps these apart. Phrases are tokenised just like tags, so only their
    /// sequence of letter/digit runs affects matching, not their casing or punctuation.
    /// </summary>
    private static readonly Entry[] s_entries =
    [
        // ---- sci-fi ----
        new("space opera", "sci-fi/sci-fi-space-cosmic/space-opera", D),
        new("spaceship", "sci-fi/sci-fi-space-cosmic/space-opera", E),
        new("starship", "sci-fi/sci-fi-space-cosmic/space-opera", E),
        new("space travel", "sci-fi/sci-fi-space-cosmic/space-opera", E),
        new("interstellar travel", "sci-fi/sci-fi-space-cosmic/space-opera", E),
        new("first contact", "sci-fi/sci-fi-space-cosmic/first-contact", D),
        new("alien invasion", "sci-fi/sci-fi-space-cosmic/first-contact", D),
        new("extraterrestrial", "sci-fi/sci-fi-space-cosmic/first-contact", E),
        new("ufo", "sci-fi/sci-fi-space-cosmic/first-contact", E),
        new("generation ship", "sci-fi/sci-fi-space-cosmic/generation-ship", D),
        new("colony ship", "sci-fi/sci-fi-space-cosmic/generation-ship", E),
        new("cryosleep", "sci-fi/sci-fi-space-cosmic/generation-ship", E),
        new("galactic empire", "sci-fi/sci-fi-space-cosmic/galactic-empire", D),
        new("space rebellion", "sci-fi/sci-fi-space-cosmic/galactic-empire", E),
        new("space western", "sci-fi/sci-fi-space-cosmic/space-western", D),
        new("military science fiction", "sci-fi/sci-fi-space-cosmic/military-sf", D),
        new("space marine", "sci-fi/sci-fi-space-cosmic/military-sf", E),
        new("interstellar war", "sci-fi/sci-fi-space-cosmic/military-sf", E),
        new("space battle", "sci-fi/sci-fi-space-cosmic/military-sf", E),
        new("time travel", "sci-fi/sci-fi-time-reality/time-travel", D),
        new("time loop", "sci-fi/sci-fi-time-reality/time-travel", D),
        new("time machine", "sci-fi/sci-fi-time-reality/time-travel", E),
        new("time paradox", "sci-fi/sci-fi-time-reality/time-travel", E),
        new("alternate history", "sci-fi/sci-fi-time-reality/alternate-history", D),
        new("alternate timeline", "sci-fi/sci-fi-time-reality/alternate-history", E),
        new("multiverse", "sci-fi/sci-fi-time-reality/parallel-worlds", D),
        new("parallel world", "sci-fi/sci-fi-time-reality/parallel-worlds", D),
        new("parallel universe", "sci-fi/sci-fi-time-reality/parallel-worlds", D),
        new("alternate dimension", "sci-fi/sci-fi-time-reality/parallel-worlds", E),
        new("dystopia", "sci-fi/sci-fi-societies-futures/dystopia", D),
        new("dystopian", "sci-fi/sci-fi-societies-futures/dystopia", D),
        new("totalitarian", "sci-fi/sci-fi-societies-futures/dystopia", E),
        new("surveillance state", "sci-fi/sci-fi-societies-futures/dystopia", E),
        new("utopia", "sci-fi/sci-fi-societies-futures/utopia", D),
        new("post apocalyptic", "sci-fi/sci-fi-societies-futures/post-apocalyptic", D),
        new("postapocalyptic", "sci-fi/sci-fi-societies-futures/post-apocalyptic", D),
        new("wasteland", "sci-fi/sci-fi-societies-futures/post-apocalyptic", E),
        new("climate fiction", "sci-fi/sci-fi-societies-futures/climate-fiction", D),
        new("climate change", "sci-fi/sci-fi-societies-futures/climate-fiction", E),
        new("global warming", "sci-fi/sci-fi-societies-futures/climate-fiction", E),
        new("rising sea levels", "sci-fi/sci-fi-societies-futures/climate-fiction", E),
        new("near future", "sci-fi/sci-fi-societies-futures/near-future", D),
        new("apocalypse", "sci-fi/sci-fi-societies-futures/apocalyptic", D),
        new("end of the world", "sci-fi/sci-fi-societies-futures/apocalyptic", D),
        new("extinction event", "sci-fi/sci-fi-societies-futures/apocalyptic", E),
        new("asteroid impact", "sci-fi/sci-fi-societies-futures/apocalyptic", E),
        new("cyberpunk", "sci-fi/sci-fi-technology/cyberpunk", D),
        new("megacorporation", "sci-fi/sci-fi-technology/cyberpunk", E),
        new("cybernetic", "sci-fi/sci-fi-technology/cyberpunk", E),
        new("neon noir", "sci-fi/sci-fi-technology/cyberpunk", E),
        new("steampunk", "sci-fi/sci-fi-technology/steampunk", D),
        new("solarpunk", "sci-fi/sci-fi-technology/solarpunk", D),
        new("biopunk", "sci-fi/sci-fi-technology/biopunk", D),
        new("artificial intelligence", "sci-fi/sci-fi-technology/robots-ai", D),
        new("robot", "sci-fi/sci-fi-technology/robots-ai", E),
        new("android", "sci-fi/sci-fi-technology/robots-ai", E),
        new("cyborg", "sci-fi/sci-fi-technology/robots-ai", E),
        new("genetic engineering", "sci-fi/sci-fi-technology/genetic-engineering", D),
        new("human cloning", "sci-fi/sci-fi-technology/genetic-engineering", D),
        new("gene manipulation", "sci-fi/sci-fi-technology/genetic-engineering", E),
        new("genetic experiment", "sci-fi/sci-fi-technology/genetic-engineering", E),
        new("virtual reality", "sci-fi/sci-fi-technology/virtual-reality", D),
        new("simulated reality", "sci-fi/sci-fi-technology/virtual-reality", D),
        new("cyberspace", "sci-fi/sci-fi-technology/virtual-reality", E),
        new("metaverse", "sci-fi/sci-fi-technology/virtual-reality", E),
        new("hard science fiction", "sci-fi/sci-fi-rigour/hard-sf", D),
        new("soft science fiction", "sci-fi/sci-fi-rigour/soft-sf", D),

        // ---- fantasy ----
        new("epic fantasy", "fantasy/fantasy-scope/epic-fantasy", D),
        new("high fantasy", "fantasy/fantasy-scope/epic-fantasy", D),
        new("dark fantasy", "fantasy/fantasy-scope/dark-fantasy", D),
        new("grimdark", "fantasy/fantasy-scope/grimdark", D),
        new("sword and sorcery", "fantasy/fantasy-scope/sword-and-sorcery", D),
        new("barbarian", "fantasy/fantasy-scope/sword-and-sorcery", E),
        new("low fantasy", "fantasy/fantasy-scope/low-fantasy", D),
        new("urban fantasy", "fantasy/fantasy-setting/urban-fantasy", D),
        new("historical fantasy", "fantasy/fantasy-setting/historical-fantasy", D),
        new("isekai", "fantasy/fantasy-setting/portal-fantasy", D),
        new("portal fantasy", "fantasy/fantasy-setting/portal-fantasy", D),
        new("gaslamp fantasy", "fantasy/fantasy-setting/gaslamp-fantasy", D),
        new("progression fantasy", "fantasy/fantasy-progression/progression-fantasy", D),
        new("litrpg", "fantasy/fantasy-progression/litrpg", D),
        new("gamelit", "fantasy/fantasy-progression/gamelit", D),
        new("cultivation", "fantasy/fantasy-progression/cultivation", D),
        new("xianxia", "fantasy/fantasy-progression/cultivation", D),
        new("dungeon core", "fantasy/fantasy-progression/dungeon-core", D),
        new("system apocalypse", "fantasy/fantasy-progression/system-apocalypse", D),
        new("wuxia", "fantasy/fantasy-progression/wuxia", D),
        new("mythology", "fantasy/fantasy-myth-lore/mythic-fantasy", D),
        new("greek mythology", "fantasy/fantasy-myth-lore/mythic-fantasy", D),
        new("norse mythology", "fantasy/fantasy-myth-lore/mythic-fantasy", D),
        new("fairy tale", "fantasy/fantasy-myth-lore/fairy-tales", D),
        new("fairytale", "fantasy/fantasy-myth-lore/fairy-tales", D),
        new("fae", "fantasy/fantasy-myth-lore/fae", D),
        new("faerie", "fantasy/fantasy-myth-lore/fae", D),
        new("dragon", "fantasy/fantasy-myth-lore/dragons", D),
        new("magical realism", "fantasy/fantasy-myth-lore/magical-realism", D),
        new("new weird", "fantasy/fantasy-myth-lore/new-weird", D),
        new("king arthur", "fantasy/fantasy-myth-lore/arthurian", D),
        new("arthurian legend", "fantasy/fantasy-myth-lore/arthurian", D),
        new("holy grail", "fantasy/fantasy-myth-lore/arthurian", E),
        new("merlin", "fantasy/fantasy-myth-lore/arthurian", E),
        new("cozy fantasy", "fantasy/fantasy-tone/cozy-fantasy", D),
        new("dark academia", "fantasy/fantasy-tone/dark-academia", D),
        new("cottagecore", "fantasy/fantasy-tone/cottagecore", D),
        new("hopepunk", "fantasy/fantasy-tone/hopepunk", D),
        new("whimsical", "fantasy/fantasy-tone/whimsical-fantasy", D),

        // ---- horror ----
        new("psychological horror", "horror/psychological-horror", D),
        new("supernatural horror", "horror/supernatural-horror", D),
        new("gothic horror", "horror/gothic", D),
        new("southern gothic", "horror/gothic", D),
        new("cosmic horror", "horror/cosmic-horror", D),
        new("lovecraftian", "horror/cosmic-horror", D),
        new("cthulhu", "horror/cosmic-horror", E),
        new("eldritch", "horror/cosmic-horror", E),
        new("folk horror", "horror/folk-horror", D),
        new("body horror", "horror/body-horror", D),
        new("slasher", "horror/slasher", D),
        new("splatter", "horror/slasher", D),
        new("masked killer", "horror/slasher", E),
        new("found footage", "horror/found-footage", D),
        new("zombie", "horror/zombie-horror", D),
        new("undead", "horror/zombie-horror", E),
        new("viral outbreak", "horror/zombie-horror", E),
        new("eco horror", "horror/eco-horror", D),
        new("kaiju", "horror/monster-horror", D),
        new("creature feature", "horror/monster-horror", D),
        new("giant monster", "horror/monster-horror", D),
        new("sea monster", "horror/monster-horror", E),
        new("occult", "horror/occult-horror", D),
        new("demonic possession", "horror/occult-horror", D),
        new("exorcism", "horror/occult-horror", E),
        new("demon", "horror/occult-horror", E),
        new("witchcraft", "horror/occult-horror", E),
        new("haunted house", "horror/haunted-house", D),
        new("haunting", "horror/haunted-house", E),
        new("poltergeist", "horror/haunted-house", E),

        // ---- mystery ----
        new("detective", "mystery/detective", D),
        new("private investigator", "mystery/detective", D),
        new("amateur sleuth", "mystery/amateur-sleuth", D),
        new("cozy mystery", "mystery/cozy-mystery", D),
        new("culinary mystery", "mystery/culinary-mystery", D),
        new("organized crime", "mystery/crime", D),
        new("gangster", "mystery/crime", E),
        new("mafia", "mystery/crime", E),
        new("bank robbery", "mystery/crime", E),
        new("police procedural", "mystery/police-procedural", D),
        new("police investigation", "mystery/police-procedural", D),
        new("film noir", "mystery/noir", D),
        new("neo noir", "mystery/noir", D),
        new("hard boiled", "mystery/noir", D),
        new("locked room mystery", "mystery/locked-room", D),
        new("historical mystery", "mystery/historical-mystery", D),

        // ---- thriller ----
        new("spy", "thriller/spy-thriller", D),
        new("espionage", "thriller/spy-thriller", D),
        new("secret agent", "thriller/spy-thriller", D),
        new("undercover", "thriller/spy-thriller", E),
        new("legal thriller", "thriller/legal-thriller", D),
        new("courtroom", "thriller/legal-thriller", D),
        new("lawyer", "thriller/legal-thriller", E),
        new("trial", "thriller/legal-thriller", E),
        new("psychological thriller", "thriller/psychological-thriller", D),
        new("techno thriller", "thriller/techno-thriller", D),
        new("cyber attack", "thriller/techno-thriller", E),
        new("hacker", "thriller/techno-thriller", E),
        new("domestic thriller", "thriller/domestic-thriller", D),
        new("action thriller", "thriller/action-thriller", D),
        new("car chase", "thriller/action-thriller", E),
        new("shootout", "thriller/action-thriller", E),
        new("political thriller", "thriller/political-thriller", D),
        new("political corruption", "thriller/political-thriller", E),
        new("coup d etat", "thriller/political-thriller", E),
        new("medical thriller", "thriller/medical-thriller", D),
        new("pandemic", "thriller/medical-thriller", E),
        new("epidemic", "thriller/medical-thriller", E),
        new("conspiracy", "thriller/conspiracy-thriller", D),
        new("cover up", "thriller/conspiracy-thriller", E),
        new("military", "thriller/military-thriller", D),
        new("special forces", "thriller/military-thriller", E),
        new("soldier", "thriller/military-thriller", E),

        // ---- romance ----
        new("contemporary romance", "romance/romance-setting/contemporary-romance", D),
        new("historical romance", "romance/romance-setting/historical-romance", D),
        new("small town", "romance/romance-setting/small-town-romance", D),
        new("western romance", "romance/romance-setting/western-romance", D),
        new("christmas", "romance/romance-setting/holiday-romance", D),
        new("holiday season", "romance/romance-setting/holiday-romance", E),
        new("sports romance", "romance/romance-setting/sports-romance", D),
        new("regency", "romance/romance-setting/regency-romance", D),
        new("jane austen", "romance/romance-setting/regency-romance", D),
        new("medical romance", "romance/romance-setting/medical-romance", D),
        new("billionaire", "romance/romance-setting/billionaire-romance", D),
        new("boss employee relationship", "romance/romance-setting/billionaire-romance", E),
        new("military romance", "romance/romance-setting/military-romance", D),
        new("science fiction romance", "romance/romance-setting/sci-fi-romance", D),
        new("space opera", "romance/romance-setting/sci-fi-romance", E),
        new("paranormal romance", "romance/romance-paranormal-fantasy/paranormal-romance", D),
        new("vampire", "romance/romance-paranormal-fantasy/paranormal-romance", E),
        new("shapeshifter", "romance/romance-paranormal-fantasy/paranormal-romance", E),
        new("fantasy romance", "romance/romance-paranormal-fantasy/fantasy-romance", D),
        new("romantasy", "romance/romance-paranormal-fantasy/fantasy-romance", D),
        new("romantic suspense", "romance/romance-tone-heat/romantic-suspense", D),
        new("dark romance", "romance/romance-tone-heat/dark-romance", D),
        new("romantic comedy", "romance/romance-tone-heat/rom-com", D),
        new("rom com", "romance/romance-tone-heat/rom-com", D),
        new("sweet romance", "romance/romance-tone-heat/sweet-romance", D),
        new("erotic", "romance/romance-tone-heat/erotic-romance", D),
        new("erotica", "romance/romance-tone-heat/erotic-romance", D),
        new("mafia romance", "romance/romance-tone-heat/mafia-romance", D),

        // ---- adventure ----
        new("action adventure", "adventure/action-adventure", D),
        new("survival", "adventure/survival", D),
        new("stranded", "adventure/survival", E),
        new("wilderness", "adventure/survival", E),
        new("shipwreck", "adventure/survival", E),
        new("lost world", "adventure/lost-world", D),
        new("expedition", "adventure/lost-world", E),
        new("archaeology", "adventure/lost-world", E),
        new("jungle", "adventure/lost-world", E),
        new("swashbuckler", "adventure/swashbuckler", D),
        new("musketeer", "adventure/swashbuckler", E),
        new("sword fight", "adventure/swashbuckler", E),
        new("high seas", "adventure/sea-adventure", D),
        new("pirate", "adventure/sea-adventure", E),
        new("sailing ship", "adventure/sea-adventure", E),
        new("naval", "adventure/sea-adventure", E),
        new("heist", "adventure/heist", D),
        new("caper", "adventure/heist", D),
        new("con artist", "adventure/heist", E),

        // ---- humor ----
        new("parody", "humor/parody", D),
        new("spoof", "humor/parody", D),
        new("satire", "humor/parody", E),
        new("comic fantasy", "humor/comic-fantasy", D),
        new("workplace", "humor/workplace-comedy", D),
        new("dysfunctional family", "humor/workplace-comedy", E),
        new("office humor", "humor/workplace-comedy", E),
        new("slapstick", "humor/absurd-humor", D),
        new("absurdism", "humor/absurd-humor", D),
        new("surreal comedy", "humor/absurd-humor", D),
        new("sitcom", "humor/everyday-comedy", D),
        new("everyday life", "humor/everyday-comedy", E),

        // ---- drama ----
        new("tragedy", "drama/tragedy-drama", D),
        new("dramedy", "drama/comedy-drama", D),
        new("tragicomedy", "drama/comedy-drama", D),
        new("social drama", "drama/social-drama", D),
        new("social realism", "drama/social-drama", D),
        new("poverty", "drama/social-drama", E),
        new("racism", "drama/social-drama", E),
        new("addiction", "drama/social-drama", E),

        // ---- historical-fiction ----
        new("ancient rome", "historical-fiction/hist-ancient", D),
        new("ancient greece", "historical-fiction/hist-ancient", D),
        new("ancient egypt", "historical-fiction/hist-ancient", D),
        new("roman empire", "historical-fiction/hist-ancient", E),
        new("gladiator", "historical-fiction/hist-ancient", E),
        new("pharaoh", "historical-fiction/hist-ancient", E),
        new("middle ages", "historical-fiction/hist-medieval", D),
        new("medieval", "historical-fiction/hist-medieval", D),
        new("crusades", "historical-fiction/hist-medieval", E),
        new("knight", "historical-fiction/hist-medieval", E),
        new("viking", "historical-fiction/hist-vikings", D),
        new("norse", "historical-fiction/hist-vikings", E),
        new("renaissance", "historical-fiction/hist-early-modern", D),
        new("reformation", "historical-fiction/hist-early-modern", E),
        new("16th century", "historical-fiction/hist-early-modern", E),
        new("17th century", "historical-fiction/hist-early-modern", E),
        new("19th century", "historical-fiction/hist-19th-century", D),
        new("victorian era", "historical-fiction/hist-19th-century", D),
        new("american civil war", "historical-fiction/hist-19th-century", E),
        new("napoleonic wars", "historical-fiction/hist-19th-century", E),
        new("world war i", "historical-fiction/hist-world-war-one", D),
        new("first world war", "historical-fiction/hist-world-war-one", D),
        new("trench warfare", "historical-fiction/hist-world-war-one", E),
        new("world war ii", "historical-fiction/hist-world-war-two", D),
        new("second world war", "historical-fiction/hist-world-war-two", D),
        new("nazi", "historical-fiction/hist-world-war-two", E),
        new("holocaust", "historical-fiction/hist-world-war-two", E),
        new("third reich", "historical-fiction/hist-world-war-two", E),
        new("east germany", "historical-fiction/hist-postwar-germany", D),
        new("berlin wall", "historical-fiction/hist-postwar-germany", D),
        new("stasi", "historical-fiction/hist-postwar-germany", E),
        new("german reunification", "historical-fiction/hist-postwar-germany", E),
        new("family saga", "historical-fiction/familiensaga", D),
        new("generational saga", "historical-fiction/familiensaga", D),
        new("biography", "historical-fiction/hist-biographical-novel", D),
        new("biopic", "historical-fiction/hist-biographical-novel", D),

        // ---- western ----
        new("frontier", "western/frontier-western", D),
        new("wild west", "western/frontier-western", D),
        new("cowboy", "western/frontier-western", E),
        new("gunslinger", "western/frontier-western", E),
        new("weird western", "western/weird-western", D),
        new("neo western", "western/neo-western", D),
        new("modern western", "western/neo-western", D),

        // ---- non-fiction ----
        new("memoir", "non-fiction/nf-narrative/nf-memoir", D),
        new("biography", "non-fiction/nf-narrative/nf-biography", D),
        new("biographical documentary", "non-fiction/nf-narrative/nf-biography", D),
        new("autobiography", "non-fiction/nf-narrative/nf-autobiography", D),
        new("diary", "non-fiction/nf-narrative/nf-diaries-letters", D),
        new("letters", "non-fiction/nf-narrative/nf-diaries-letters", E),
        new("true crime", "non-fiction/nf-narrative/nf-true-crime", D),
        new("murder investigation", "non-fiction/nf-narrative/nf-true-crime", E),
        new("serial killer", "non-fiction/nf-narrative/nf-true-crime", E),
        new("travel documentary", "non-fiction/nf-narrative/nf-travel-writing", D),
        new("nature documentary", "non-fiction/nf-narrative/nf-nature-writing", D),
        new("wildlife", "non-fiction/nf-narrative/nf-nature-writing", E),
        new("ecology", "non-fiction/nf-narrative/nf-nature-writing", E),
        new("history", "non-fiction/nf-knowledge/nf-history", D),
        new("science", "non-fiction/nf-knowledge/nf-science", D),
        new("astronomy", "non-fiction/nf-knowledge/nf-science", E),
        new("physics", "non-fiction/nf-knowledge/nf-science", E),
        new("technology", "non-fiction/nf-knowledge/nf-technology", D),
        new("silicon valley", "non-fiction/nf-knowledge/nf-technology", E),
        new("internet", "non-fiction/nf-knowledge/nf-technology", E),
        new("philosophy", "non-fiction/nf-knowledge/nf-philosophy", D),
        new("politics", "non-fiction/nf-knowledge/nf-politics", D),
        new("election", "non-fiction/nf-knowledge/nf-politics", E),
        new("activism", "non-fiction/nf-knowledge/nf-politics", E),
        new("religion", "non-fiction/nf-knowledge/nf-religion", D),
        new("spirituality", "non-fiction/nf-knowledge/nf-religion", E),
        new("art", "non-fiction/nf-knowledge/nf-arts-culture", D),
        new("music documentary", "non-fiction/nf-knowledge/nf-arts-culture", D),
        new("museum", "non-fiction/nf-knowledge/nf-arts-culture", E),
        new("business", "non-fiction/nf-knowledge/nf-business", D),
        new("economics", "non-fiction/nf-knowledge/nf-business", D),
        new("entrepreneur", "non-fiction/nf-knowledge/nf-business", E),
        new("essay", "non-fiction/nf-knowledge/nf-essays", D),
        new("self help", "non-fiction/ratgeber/nf-self-help", D),
        new("fitness", "non-fiction/ratgeber/nf-health-fitness", D),
        new("nutrition", "non-fiction/ratgeber/nf-health-fitness", E),
        new("cooking", "non-fiction/ratgeber/nf-cooking", D),
        new("cuisine", "non-fiction/ratgeber/nf-cooking", E),
        new("chef", "non-fiction/ratgeber/nf-cooking", E),
        new("parenting", "non-fiction/ratgeber/nf-family-parenting", D),
        new("personal finance", "non-fiction/ratgeber/nf-money", D),
        new("investing", "non-fiction/ratgeber/nf-money", E),
        new("career", "non-fiction/ratgeber/nf-career", D),
        new("creative writing", "non-fiction/ratgeber/nf-writing-craft", D),
        new("writer", "non-fiction/ratgeber/nf-writing-craft", E),
    ];

    /// <summary>
    /// Immutable row of the map. Every member is set in the constructor and never changes
    /// afterwards.
    /// </summary>
    public sealed class Entry
    {
        /// <summary>
        /// Runs once per table row while the class is statically initialised, so tokenising here
        /// means scoring never re-tokenises a key phrase.
        /// </summary>
        public Entry(string keyword, string path, int weight)
        {
            Keyword = keyword;
            Path = path;
            Weight = weight;
            // Uses the same rules as incoming tags. A keyword with no letters or digits would
            // yield an empty array, and ContainsPhrase never reports a match for that.
            KeywordTokens = Tokenize(keyword);
        }

        /// <summary>
        /// Kept as written. Matching uses KeywordTokens, not this string.
        /// </summary>
        public string Keyword { get; }

        /// <summary>
        /// Full slash-separated leaf path whose first segment is the top-level slug that
        /// ScoreCandidates filters on. It is also the key in the returned score dictionary.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// In the shown table this is always WeightDefinitional or WeightEvidential. It is added to
        /// the leaf's score when the phrase is found in any tag.
        /// </summary>
        public int Weight { get; }

        /// <summary>
        /// The keyword, pre-tokenised once for matching against a
        /// tokenised tag.
        /// </summary>
        public string[] KeywordTokens { get; }
    }

    /// <summary>
    /// Raw forward-map entries: tag → catalog leaf path, with weight.
    /// </summary>
    public static IReadOnlyList<Entry> Entries => s_entries;

    /// <summary>
    /// Distinct catalog leaf paths the map authorises, in entry order.
    /// Derived from the forward entries, so the reverse path set cannot
    /// drift from the forward map.
    /// </summary>
    public static IReadOnlyList<string> AllPaths() =>
        s_entries.Select(static e => e.Path)
            .Distinct(StringComparer.Ordinal)
            .ToList();

    /// <summary>
    /// Scores the catalog leaves of <paramref name="topLevelSlug"/> against a
    /// set of raw tag strings (<c>dominant_themes</c>, tokenised with the map's
    /// tokenizer). Every entry under the top-level slug whose key phrase is
    /// contained in at least one tag adds its weight to its leaf once; weights of
    /// several matching entries on the same leaf accumulate.
    /// </summary>
    public static Dictionary<string, int> ScoreCandidates(
        string topLevelSlug, IReadOnlyList<string> keywords)
    {
        // The ordinal comparer matches the ordinal path comparisons used elsewhere. Only leaves
        // with at least one hit ever become keys, so an absent leaf means a score of zero.
        var scores = new Dictionary<string, int>(StringComparer.Ordinal);
        // With no tags nothing can match, so returning early skips the walk over the whole table.
        if (keywords.Count == 0)
        {
            // The caller gets a new dictionary on every call and may modify it; nothing is cached
            // between calls.
            return scores;
        }

        // tokenised tags for phrase matching
        var tokenisedTags = new List<string[]>(keywords.Count);
        // Blank or whitespace-only tags are dropped before tokenising, because they would produce
        // no tokens.
        foreach (var kw in keywords)
        {
            if (string.IsNullOrWhiteSpace(kw))
            {
                continue;
            }

            // Each tag is tokenised once here rather than once per entry, so the entry loop below
            // only compares token arrays.
            tokenisedTags.Add(Tokenize(kw));
        }

        // If every tag was blank, the result is the same empty dictionary as for an empty list.
        if (tokenisedTags.Count == 0)
        {
            // Nothing usable is left to match, so the table walk is skipped.
            return scores;
        }

        // The trailing slash makes the filter match whole segments: a slug of "sci" gives the
        // prefix "sci/", which does not match "sci-fi/...". A deeper slug such as
        // "sci-fi/sci-fi-technology" narrows scoring to that branch.
        var prefix = topLevelSlug + "/";
        // Walks every table row. A phrase listed under another slug contributes nothing here, even
        // when its text matches a tag.
        foreach (var entry in s_entries)
        {
            if (!entry.Path.StartsWith(prefix, StringComparison.Ordinal))
            {
                // The entry belongs to another subtree.
                continue;
            }

            // Credit each entry's weight once, however many tags contain its phrase.
            foreach (var tagTokens in tokenisedTags)
            {
                // Matching works on whole tokens in order. The tag "Spy Thriller" tokenises to
                // ["spy","thriller"] and contains the entry "spy", but "spyware" does not, and
                // "art" does not match "artist".
                if (!ContainsPhrase(tagTokens, entry.KeywordTokens))
                {
                    // This tag lacks the phrase, so the next tag is tried.
                    continue;
                }

                // GetValueOrDefault returns 0 for a leaf not yet scored, so the first hit stores
                // the entry's weight. Example for slug "sci-fi" and tags ["Space Opera", "starship
                // crew"]: "space opera" adds 2 and "starship" adds 1 to
                // sci-fi/sci-fi-space-cosmic/space-opera, giving 3. The romance "space opera" row
                // falls outside the prefix and adds nothing.
                scores[entry.Path] = scores.GetValueOrDefault(entry.Path) + entry.Weight;
                // Stopping at the first matching tag caps each entry at one credit. For example,
                // the tags ["dragon", "dragon riders"] still give
                // fantasy/fantasy-myth-lore/dragons only 2.
                break;
            }
        }

        // Keys are leaf paths under the requested slug, and values are positive sums of entry
        // weights.
        return scores;
    }

    /// <summary>
    /// Splits on every character that is not a letter or digit and lowercases each run with the
    /// invariant culture, so hyphens, apostrophes, commas and spaces all act as separators. Trace
    /// for "Post-Apocalyptic, 2049!": the runs "Post", "Apocalyptic" and "2049" give
    /// ["post","apocalyptic","2049"], which contains the table phrase "post apocalyptic". A string
    /// that is empty or all punctuation returns an empty array.
    /// </summary>
    public static string[] Tokenize(string value)
    {
        // Tokens are collected in the order they appear, so phrase matching can rely on word
        // order.
        var tokens = new List<string>();
        // A value of -1 means no run is open; otherwise start holds the index of the run's first
        // character.
        var start = -1;

        for (var i = 0; i < value.Length; i++)
        {
            // A letter or digit either opens a run, if none is open, or extends the current one.
            if (char.IsLetterOrDigit(value[i]))
            {
                if (start < 0)
                {
                    // Records where the run began; the characters are sliced out only when the run
                    // ends.
                    start = i;
                }

                continue;
            }

            // A separator closes any open run. Consecutive separators produce no empty tokens,
            // because start is already -1 after the first one.
            if (start >= 0)
            {
                // The range end is exclusive, so the separator at i is not part of the token.
                tokens.Add(value[start..i].ToLowerInvariant());
                // Resetting here lets the next letter or digit open a new run.
                start = -1;
            }
        }

        // A run that reaches the end of the string has no separator after it, so it is flushed
        // here. Without this step the last word would be lost, and "time travel" would tokenise to
        // ["time"] alone.
        if (start >= 0)
        {
            // value[start..] slices from start to the end of the string.
            tokens.Add(value[start..].ToLowerInvariant());
        }

        // A fresh array is returned on every call. Each entry's KeywordTokens is the array built
        // for it during initialisation.
        return tokens.ToArray();
    }

    /// <summary>
    /// Tests whether needle occurs in haystack as a contiguous run of tokens in the same order,
    /// comparing each token ordinally. In ScoreCandidates both arrays come from Tokenize, so they
    /// are already lowercase and the comparison ignores the original casing.
    /// </summary>
    public static bool ContainsPhrase(string[] haystack, string[] needle)
    {
        // An empty needle counts as no match rather than as trivially contained. A needle longer
        // than the haystack cannot fit, so it also fails.
        if (needle.Length == 0 || needle.Length > haystack.Length)
        {
            return false;
        }

        // Tries each start position where the whole needle still fits. Trace for haystack
        // ["dark","space","opera"] and needle ["space","opera"]: offsets 0 and 1 are tried; offset
        // 0 fails on "dark", and offset 1 matches both tokens and returns true. Reordered tokens
        // such as ["opera","space"] never match.
        for (var offset = 0; offset <= haystack.Length - needle.Length; offset++)
        {
            var match = true;
            // Compares the needle token by token against the window that starts at offset.
            for (var j = 0; j < needle.Length; j++)
            {
                // The first mismatching token abandons this offset, and the outer loop moves on by
                // one position.
                if (!string.Equals(haystack[offset + j], needle[j], StringComparison.Ordinal))
                {
                    match = false;
                    break;
                }
            }

            // match stays true only if every needle token equalled its counterpart at this offset.
            if (match)
            {
                // Returns at the first matching window; later occurrences are not searched for.
                return true;
            }
        }

        // No offset matched all of the needle's tokens.
        return false;
    }
}
