/*
 * Keeps a fixed catalogue of reader ornaments, each tied to one OrnamentSlot, and checks IDs
 * against it. TryGet does an ordinal linear search of Entries and returns the first match, and
 * IsValidForSlot relies on TryGet to confirm both that an ID exists and that it belongs to the
 * requested slot. The catalogue is a static array, so a lookup costs one pass over its 37 entries.
 * Lookups depend on IDs being unique, since a duplicate would be hidden behind the earlier one.
 */
namespace GarreLor.Shared.Reader
{
    public static class ReaderOrnamentCatalogue
    {
        /// <summary>
        /// Blank or null IDs skip the search and return false. Matching is ordinal, so
        /// "Frame-Classic" or " frame-classic" with a leading space is not found.
        /// </summary>
        public static bool TryGet(string? id, out ReaderOrnamentEntry entry)
        {
            if (!string.IsNullOrWhiteSpace(id))
            {
                // The scan stops at the first ID that matches exactly.
                foreach (ReaderOrnamentEntry candidate in Entries)
                {
                    if (string.Equals(candidate.Id, id, StringComparison.Ordinal))
                    {
                        entry = candidate;
                        return true;
                    }
                }
            }

            // On failure the out value is null, even though the type says it cannot be; callers
            // must read entry only when this returns true.
            entry = null!;
            return false;
        }

        /// <summary>
        /// An ID has to exist and sit in the given slot. For example, "frame-floral" is valid for
        /// Frame but not for Header, and an unknown or blank ID is false for every slot.
        /// </summary>
        public static bool IsValidForSlot(string? id, OrnamentSlot slot)
        {
            return TryGet(id, out ReaderOrnamentEntry entry) && entry.Slot == slot;
        }

        /// <summary>
        /// Entries are grouped by slot: 10 Frame, 10 Header, 10 Corners and 7 Dedication. Within
        /// each slot the last number starts at 10 and rises by 10. Each ID starts with its slot's
        /// prefix and equals its SVG file name, such as "corner-gear" and
        /// "images/ornaments/corner-gear.svg". A new entry needs an ID not used anywhere in the
        /// array.
        /// </summary>
        public static IReadOnlyList<ReaderOrnamentEntry> Entries { get; } = new[]
        {
            new ReaderOrnamentEntry("frame-classic", OrnamentSlot.Frame, "Ornament_FrameClassic", "images/ornaments/frame-classic.svg", 10),
            new ReaderOrnamentEntry("frame-floral",  OrnamentSlot.Frame, "Ornament_FrameFloral",  "images/ornaments/frame-floral.svg",  20),
            new ReaderOrnamentEntry("frame-hearts",  OrnamentSlot.Frame, "Ornament_FrameHearts",  "images/ornaments/frame-hearts.svg",  30),
            new ReaderOrnamentEntry("frame-stars",   OrnamentSlot.Frame, "Ornament_FrameStars",   "images/ornaments/frame-stars.svg",   40),
            new ReaderOrnamentEntry("frame-swords",  OrnamentSlot.Frame, "Ornament_FrameSwords",  "images/ornaments/frame-swords.svg",  50),
            new ReaderOrnamentEntry("frame-circuit", OrnamentSlot.Frame, "Ornament_FrameCircuit", "images/ornaments/frame-circuit.svg", 60),
            new ReaderOrnamentEntry("frame-bones",   OrnamentSlot.Frame, "Ornament_FrameBones",   "images/ornaments/frame-bones.svg",   70),
            new ReaderOrnamentEntry("frame-waves",   OrnamentSlot.Frame, "Ornament_FrameWaves",   "images/ornaments/frame-waves.svg",   80),
            new ReaderOrnamentEntry("frame-art-deco",OrnamentSlot.Frame, "Ornament_FrameArtDeco", "images/ornaments/frame-art-deco.svg",90),
            new ReaderOrnamentEntry("frame-thorns",  OrnamentSlot.Frame, "Ornament_FrameThorns",  "images/ornaments/frame-thorns.svg",  100),

            new ReaderOrnamentEntry("header-flourish", OrnamentSlot.Header, "Ornament_HeaderFlourish", "images/ornaments/header-flourish.svg", 10),
            new ReaderOrnamentEntry("header-stars",    OrnamentSlot.Header, "Ornament_HeaderStars",    "images/ornaments/header-stars.svg",    20),
            new ReaderOrnamentEntry("header-hearts",   OrnamentSlot.Header, "Ornament_HeaderHearts",   "images/ornaments/header-hearts.svg",   30),
            new ReaderOrnamentEntry("header-starship", OrnamentSlot.Header, "Ornament_HeaderStarship", "images/ornaments/header-starship.svg", 40),
            new ReaderOrnamentEntry("header-sword",    OrnamentSlot.Header, "Ornament_HeaderSword",    "images/ornaments/header-sword.svg",    50),
            new ReaderOrnamentEntry("header-robot",    OrnamentSlot.Header, "Ornament_HeaderRobot",    "images/ornaments/header-robot.svg",    60),
            new ReaderOrnamentEntry("header-skulls",   OrnamentSlot.Header, "Ornament_HeaderSkulls",   "images/ornaments/header-skulls.svg",   70),
            new ReaderOrnamentEntry("header-crown",    OrnamentSlot.Header, "Ornament_HeaderCrown",    "images/ornaments/header-crown.svg",    80),
            new ReaderOrnamentEntry("header-moon",     OrnamentSlot.Header, "Ornament_HeaderMoon",     "images/ornaments/header-moon.svg",     90),
            new ReaderOrnamentEntry("header-quill",    OrnamentSlot.Header, "Ornament_HeaderQuill",    "images/ornaments/header-quill.svg",    100),

            new ReaderOrnamentEntry("corner-vine",     OrnamentSlot.Corners, "Ornament_CornerVine",     "images/ornaments/corner-vine.svg",     10),
            new ReaderOrnamentEntry("corner-scroll",   OrnamentSlot.Corners, "Ornament_CornerScroll",   "images/ornaments/corner-scroll.svg",   20),
            new ReaderOrnamentEntry("corner-heart",    OrnamentSlot.Corners, "Ornament_CornerHeart",    "images/ornaments/corner-heart.svg",    30),
            new ReaderOrnamentEntry("corner-stars",    OrnamentSlot.Corners, "Ornament_CornerStars",    "images/ornaments/corner-stars.svg",    40),
            new ReaderOrnamentEntry("corner-gear",     OrnamentSlot.Corners, "Ornament_CornerGear",     "images/ornaments/corner-gear.svg",     50),
            new ReaderOrnamentEntry("corner-blade",    OrnamentSlot.Corners, "Ornament_CornerBlade",    "images/ornaments/corner-blade.svg",    60),
            new ReaderOrnamentEntry("corner-web",      OrnamentSlot.Corners, "Ornament_CornerWeb",      "images/ornaments/corner-web.svg",      70),
            new ReaderOrnamentEntry("corner-paw",      OrnamentSlot.Corners, "Ornament_CornerPaw",      "images/ornaments/corner-paw.svg",      80),
            new ReaderOrnamentEntry("corner-snowflake",OrnamentSlot.Corners, "Ornament_CornerSnowflake","images/ornaments/corner-snowflake.svg",90),
            new ReaderOrnamentEntry("corner-compass",  OrnamentSlot.Corners, "Ornament_CornerCompass",  "images/ornaments/corner-compass.svg",  100),

            new ReaderOrnamentEntry("dedication-ribbon",   OrnamentSlot.Dedication, "Ornament_DedicationRibbon",   "images/ornaments/dedication-ribbon.svg",   10),
            new ReaderOrnamentEntry("dedication-hearts",   OrnamentSlot.Dedication, "Ornament_DedicationHearts",   "images/ornaments/dedication-hearts.svg",   20),
            new ReaderOrnamentEntry("dedication-quill",    OrnamentSlot.Dedication, "Ornament_DedicationQuill",    "images/ornaments/dedication-quill.svg",    30),
            new ReaderOrnamentEntry("dedication-starship", OrnamentSlot.Dedication, "Ornament_DedicationStarship", "images/ornaments/dedication-starship.svg", 40),
            new ReaderOrnamentEntry("dedication-sword",    OrnamentSlot.Dedication, "Ornament_DedicationSword",    "images/ornaments/dedication-sword.svg",    50),
            new ReaderOrnamentEntry("dedication-skull-rose", OrnamentSlot.Dedication, "Ornament_DedicationSkullRose", "images/ornaments/dedication-skull-rose.svg", 60),
            new ReaderOrnamentEntry("dedication-robot",    OrnamentSlot.Dedication, "Ornament_DedicationRobot",    "images/ornaments/dedication-robot.svg",    70),
        };
    }
}
