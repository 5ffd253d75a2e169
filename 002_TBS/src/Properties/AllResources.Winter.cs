/*
 * Exposes a fixed set of localized strings as static read-only properties, each returning the
 * resource entry whose name equals its key literal. Every getter passes that key and
 * resourceCulture to ResourceManager.GetString, so the manager and the culture value are the only
 * state the getters share, and no getter depends on another. Nothing is cached at this level: each
 * property read is a fresh lookup, and its result follows whatever culture resourceCulture holds
 * at that moment. No call order is required, and any property may be read at any time once the
 * manager can locate its resources.
 */
namespace TBS.Properties {
    internal partial class AllResources {
        
        /// <summary>
        /// The property name and the string literal below are identical, but only the literal takes
        /// part in the lookup. Renaming the property changes no runtime behaviour. Editing the
        /// literal so it no longer matches an entry name still compiles and makes the getter return
        /// null, so such a mismatch surfaces only when the text is shown.
        /// </summary>
        internal static string WINTER_1_1_WINTERGODDESS_OLDSHRINE {
            // The getter has no backing field and no side effects. Each read asks the resource
            // manager again, so two reads of this property can yield different text if
            // resourceCulture changes in between.
            get {
                // With a non-null resourceCulture, GetString searches that culture's resources
                // first, then its parent cultures, then the neutral resources. With a null culture
                // it starts from the current thread's UI culture. For example, if a regional
                // culture lacks this entry but its parent language has it, the parent's text is
                // returned.
                return ResourceManager.GetString("WINTER_1_1_WINTERGODDESS_OLDSHRINE", resourceCulture);
            }
        }
        
        /// <summary>
        /// The properties are listed in the order of their keys: WINTER_1_1 entries first, then
        /// WINTER_1_2, then WINTER_1_X, and so on down to the WINTER_END_CUTSCENE entries at the
        /// bottom. Placing a new property at its sorted position keeps related prefixes together.
        /// </summary>
        internal static string WINTER_1_1_WINTERGODDESS_SURPASS {
            get {
                // A missing entry inside a resource set that was found gives null. If no resource
                // set can be located for the culture or any fallback, including the neutral one,
                // GetString throws MissingManifestResourceException instead.
                return ResourceManager.GetString("WINTER_1_1_WINTERGODDESS_SURPASS", resourceCulture);
            }
        }
        
        internal static string WINTER_1_2_ALLY_LOVE {
            // Every getter here has this same shape and differs only in its key, so the rules
            // noted for the first properties apply unchanged to each one down to the last.
            get {
                // Name matching is case-sensitive unless the manager's IgnoreCase property is
                // turned on. The upper-case spelling of each literal therefore has to match the
                // entry name exactly.
                return ResourceManager.GetString("WINTER_1_2_ALLY_LOVE", resourceCulture);
            }
        }
        
        internal static string WINTER_1_2_ALLY_TRUST {
            get {
                // If the value stored under this name is not a string, GetString throws
                // InvalidOperationException rather than converting it. Each entry read through
                // these getters must therefore hold text.
                return ResourceManager.GetString("WINTER_1_2_ALLY_TRUST", resourceCulture);
            }
        }
        
        internal static string WINTER_1_2_ALLY_WEIRD {
            get {
                // No trimming, formatting or substitution happens here. Callers receive the stored
                // text as is, and any composite-format placeholders it may contain are left for
                // the caller to fill.
                return ResourceManager.GetString("WINTER_1_2_ALLY_WEIRD", resourceCulture);
            }
        }
        
        /// <summary>
        /// Being static, the property needs no instance, and being internal, it is visible only
        /// within this assembly. It has no setter, so the text can change only through the resource
        /// data or the culture.
        /// </summary>
        internal static string WINTER_1_2_HERO_APOLOGIZE {
            get {
                return ResourceManager.GetString("WINTER_1_2_HERO_APOLOGIZE", resourceCulture);
            }
        }
        
        internal static string WINTER_1_2_HERO_NORTH {
            get {
                return ResourceManager.GetString("WINTER_1_2_HERO_NORTH", resourceCulture);
            }
        }
        
        /// <summary>
        /// The first read for a given culture makes the manager load and cache that culture's
        /// resource set. That first read can therefore cost more than later reads, which hit the
        /// cached set.
        /// </summary>
        internal static string WINTER_1_2_HERO_ONWARD {
            get {
                return ResourceManager.GetString("WINTER_1_2_HERO_ONWARD", resourceCulture);
            }
        }
        
        internal static string WINTER_1_2_HERO_YUKI {
            get {
                return ResourceManager.GetString("WINTER_1_2_HERO_YUKI", resourceCulture);
            }
        }
        
        internal static string WINTER_1_2_WINTERGODDESS_CURT {
            get {
                return ResourceManager.GetString("WINTER_1_2_WINTERGODDESS_CURT", resourceCulture);
            }
        }
        
        /// <summary>
        /// Each getter touches only its own entry, so the result for one key never depends on
        /// whether another key exists or has already been read.
        /// </summary>
        internal static string WINTER_1_2_WINTERGODDESS_EAST {
            get {
                return ResourceManager.GetString("WINTER_1_2_WINTERGODDESS_EAST", resourceCulture);
            }
        }
        
        internal static string WINTER_1_2_WINTERGODDESS_EXASP {
            get {
                return ResourceManager.GetString("WINTER_1_2_WINTERGODDESS_EXASP", resourceCulture);
            }
        }
        
        /// <summary>
        /// The X is literal text in the key, not a placeholder filled at lookup time. These keys
        /// sort after WINTER_1_2 because digits order before letters in the ordering used for this
        /// list.
        /// </summary>
        internal static string WINTER_1_X_ALLY_CANNOTCOUNTER {
            get {
                return ResourceManager.GetString("WINTER_1_X_ALLY_CANNOTCOUNTER", resourceCulture);
            }
        }
        
        internal static string WINTER_1_X_ALLY_COMPAREGODDESSES {
            get {
                return ResourceManager.GetString("WINTER_1_X_ALLY_COMPAREGODDESSES", resourceCulture);
            }
        }
        
        /// <summary>
        /// Several keys end in ICE under different prefixes, here and in the WINTER_2_1 group. Only
        /// the full literal, prefix included, decides which entry is read, so a shared ending never
        /// links two properties.
        /// </summary>
        internal static string WINTER_1_X_ALLY_ICE {
            get {
                return ResourceManager.GetString("WINTER_1_X_ALLY_ICE", resourceCulture);
            }
        }
        
        /// <summary>
        /// ICEFUN comes right after ICE because, when one name is the start of a longer one, the
        /// shorter name sorts first.
        /// </summary>
        internal static string WINTER_1_X_ALLY_ICEFUN {
            get {
                return ResourceManager.GetString("WINTER_1_X_ALLY_ICEFUN", resourceCulture);
            }
        }
        
        internal static string WINTER_1_X_ALLY_SLIPPERY {
            get {
                return ResourceManager.GetString("WINTER_1_X_ALLY_SLIPPERY", resourceCulture);
            }
        }
        
        internal static string WINTER_1_X_FUJIN_YEP {
            get {
                return ResourceManager.GetString("WINTER_1_X_FUJIN_YEP", resourceCulture);
            }
        }
        
        internal static string WINTER_1_X_HERO_CLOSEADVANTAGE {
            get {
                return ResourceManager.GetString("WINTER_1_X_HERO_CLOSEADVANTAGE", resourceCulture);
            }
        }
        
        internal static string WINTER_1_X_HERO_HADINFO {
            get {
                return ResourceManager.GetString("WINTER_1_X_HERO_HADINFO", resourceCulture);
            }
        }
        
        internal static string WINTER_1_X_HERO_TRUST {
            get {
                return ResourceManager.GetString("WINTER_1_X_HERO_TRUST", resourceCulture);
            }
        }
        
        /// <summary>
        /// AV1 and the AV2 key after it are two separate entries. Nothing here selects between them
        /// or builds a name from a number, so a caller that wants the second text reads the second
        /// property directly.
        /// </summary>
        internal static string WINTER_2_1_ALLY_AV1 {
            get {
                return ResourceManager.GetString("WINTER_2_1_ALLY_AV1", resourceCulture);
            }
        }
        
        internal static string WINTER_2_1_ALLY_AV2 {
            get {
                return ResourceManager.GetString("WINTER_2_1_ALLY_AV2", resourceCulture);
            }
        }
        
        /// <summary>
        /// Digits inside a segment, as in ARCH1, CAV1 and INF1, are fixed parts of the literal and
        /// index nothing. Segments sort by their letters, which is why the ARCH1 keys come after
        /// ALLY and before CAV1.
        /// </summary>
        internal static string WINTER_2_1_ARCH1_AVALANCHE {
            get {
                return ResourceManager.GetString("WINTER_2_1_ARCH1_AVALANCHE", resourceCulture);
            }
        }
        
        internal static string WINTER_2_1_ARCH1_TREACHERY {
            get {
                return ResourceManager.GetString("WINTER_2_1_ARCH1_TREACHERY", resourceCulture);
            }
        }
        
        internal static string WINTER_2_1_CAV1_DESERVEIT {
            get {
                return ResourceManager.GetString("WINTER_2_1_CAV1_DESERVEIT", resourceCulture);
            }
        }
        
        /// <summary>
        /// The DMGUNIT pair reuses the AV1 and AV2 endings of the ALLY pair above. Because the
        /// segment before those endings differs, each pair resolves to its own two entries.
        /// </summary>
        internal static string WINTER_2_1_DMGUNIT_AV1 {
            get {
                return ResourceManager.GetString("WINTER_2_1_DMGUNIT_AV1", resourceCulture);
            }
        }
        
        internal static string WINTER_2_1_DMGUNIT_AV2 {
            get {
                return ResourceManager.GetString("WINTER_2_1_DMGUNIT_AV2", resourceCulture);
            }
        }
        
        internal static string WINTER_2_1_ENEMY_SCRATCH {
            get {
                return ResourceManager.GetString("WINTER_2_1_ENEMY_SCRATCH", resourceCulture);
            }
        }
        
        internal static string WINTER_2_1_HERO_FIGHTTOTOP {
            get {
                return ResourceManager.GetString("WINTER_2_1_HERO_FIGHTTOTOP", resourceCulture);
            }
        }
        
        internal static string WINTER_2_1_HERO_ICE {
            get {
                return ResourceManager.GetString("WINTER_2_1_HERO_ICE", resourceCulture);
            }
        }
        
        internal static string WINTER_2_1_HERO_SIGN {
            get {
                return ResourceManager.GetString("WINTER_2_1_HERO_SIGN", resourceCulture);
            }
        }
        
        internal static string WINTER_2_1_HERO_VEXING {
            get {
                return ResourceManager.GetString("WINTER_2_1_HERO_VEXING", resourceCulture);
            }
        }
        
        /// <summary>
        /// The four INF1 keys sort by their last segment, DIFFICULT, ICE, PAINFUL and ROCK, which
        /// is plain alphabetical order within one prefix.
        /// </summary>
        internal static string WINTER_2_1_INF1_DIFFICULT {
            get {
                return ResourceManager.GetString("WINTER_2_1_INF1_DIFFICULT", resourceCulture);
            }
        }
        
        internal static string WINTER_2_1_INF1_ICE {
            get {
                return ResourceManager.GetString("WINTER_2_1_INF1_ICE", resourceCulture);
            }
        }
        
        internal static string WINTER_2_1_INF1_PAINFUL {
            get {
                return ResourceManager.GetString("WINTER_2_1_INF1_PAINFUL", resourceCulture);
            }
        }
        
        internal static string WINTER_2_1_INF1_ROCK {
            get {
                return ResourceManager.GetString("WINTER_2_1_INF1_ROCK", resourceCulture);
            }
        }
        
        /// <summary>
        /// SIGN_TEXT spans two segments after the group prefix, unlike most keys here. The lookup
        /// treats the whole key as one opaque name, so the number of segments makes no difference
        /// to it.
        /// </summary>
        internal static string WINTER_2_1_SIGN_TEXT {
            get {
                return ResourceManager.GetString("WINTER_2_1_SIGN_TEXT", resourceCulture);
            }
        }
        
        /// <summary>
        /// Every WINTER_3_1 key is listed before the WINTER_3_1A, WINTER_3_1B and WINTER_3_1C keys,
        /// because in this ordering an underscore after the 1 sorts ahead of a letter. A new
        /// WINTER_3_1 key belongs above the first WINTER_3_1A property.
        /// </summary>
        internal static string WINTER_3_1_AKAMOTO_NORUN {
            get {
                return ResourceManager.GetString("WINTER_3_1_AKAMOTO_NORUN", resourceCulture);
            }
        }
        
        internal static string WINTER_3_1_AKAMOTO_SMACKDOWN {
            get {
                return ResourceManager.GetString("WINTER_3_1_AKAMOTO_SMACKDOWN", resourceCulture);
            }
        }
        
        internal static string WINTER_3_1_KUROKAWA_ENDTHIS {
            get {
                return ResourceManager.GetString("WINTER_3_1_KUROKAWA_ENDTHIS", resourceCulture);
            }
        }
        
        internal static string WINTER_3_1_KUROKAWA_JEALOUS {
            get {
                return ResourceManager.GetString("WINTER_3_1_KUROKAWA_JEALOUS", resourceCulture);
            }
        }
        
        internal static string WINTER_3_1_SAKURA_FAITH {
            get {
                return ResourceManager.GetString("WINTER_3_1_SAKURA_FAITH", resourceCulture);
            }
        }
        
        internal static string WINTER_3_1_SAKURA_TRAP {
            get {
                return ResourceManager.GetString("WINTER_3_1_SAKURA_TRAP", resourceCulture);
            }
        }
        
        internal static string WINTER_3_1_YUKI_MORELOVE {
            get {
                return ResourceManager.GetString("WINTER_3_1_YUKI_MORELOVE", resourceCulture);
            }
        }
        
        internal static string WINTER_3_1_YUKI_PLEASURE {
            get {
                return ResourceManager.GetString("WINTER_3_1_YUKI_PLEASURE", resourceCulture);
            }
        }
        
        internal static string WINTER_3_1_YUKI_TRUECHAMP {
            get {
                return ResourceManager.GetString("WINTER_3_1_YUKI_TRUECHAMP", resourceCulture);
            }
        }
        
        /// <summary>
        /// The A, B and C suffixes form three sub-groups of WINTER_3_1, each sorted by its own
        /// remaining segments. The letter is literal text and selects nothing at run time.
        /// </summary>
        internal static string WINTER_3_1A_KUROKAWA_FEAR {
            get {
                return ResourceManager.GetString("WINTER_3_1A_KUROKAWA_FEAR", resourceCulture);
            }
        }
        
        internal static string WINTER_3_1A_KUROKAWA_STANDING {
            get {
                return ResourceManager.GetString("WINTER_3_1A_KUROKAWA_STANDING", resourceCulture);
            }
        }
        
        internal static string WINTER_3_1A_YUKI_SHOGUN {
            get {
                return ResourceManager.GetString("WINTER_3_1A_YUKI_SHOGUN", resourceCulture);
            }
        }
        
        internal static string WINTER_3_1B_KUROKAWA_AKAMOTO {
            get {
                return ResourceManager.GetString("WINTER_3_1B_KUROKAWA_AKAMOTO", resourceCulture);
            }
        }
        
        /// <summary>
        /// A trailing 2 yields a distinct key that sorts straight after its unnumbered partner. The
        /// two are fetched independently, so if only one entry exists, the other getter returns
        /// null while its partner still returns text.
        /// </summary>
        internal static string WINTER_3_1B_KUROKAWA_AKAMOTO2 {
            get {
                return ResourceManager.GetString("WINTER_3_1B_KUROKAWA_AKAMOTO2", resourceCulture);
            }
        }
        
        internal static string WINTER_3_1B_KUROKAWA_YUKIDEATH {
            get {
                return ResourceManager.GetString("WINTER_3_1B_KUROKAWA_YUKIDEATH", resourceCulture);
            }
        }
        
        internal static string WINTER_3_1B_YUKI_DEATH {
            get {
                return ResourceManager.GetString("WINTER_3_1B_YUKI_DEATH", resourceCulture);
            }
        }
        
        internal static string WINTER_3_1B_YUKI_DEATH2 {
            get {
                return ResourceManager.GetString("WINTER_3_1B_YUKI_DEATH2", resourceCulture);
            }
        }
        
        internal static string WINTER_3_1C_HERO_PAY {
            get {
                return ResourceManager.GetString("WINTER_3_1C_HERO_PAY", resourceCulture);
            }
        }
        
        internal static string WINTER_3_1C_HERO_VENGEANCE {
            get {
                return ResourceManager.GetString("WINTER_3_1C_HERO_VENGEANCE", resourceCulture);
            }
        }
        
        internal static string WINTER_3_1C_KUROKAWA_HURT {
            get {
                return ResourceManager.GetString("WINTER_3_1C_KUROKAWA_HURT", resourceCulture);
            }
        }
        
        /// <summary>
        /// The same final segment, NO, appears again under WINTER_3_3. The full key is what
        /// identifies the entry, so the two properties read different texts unless their entries
        /// happen to hold the same value.
        /// </summary>
        internal static string WINTER_3_1C_KUROKAWA_NO {
            get {
                return ResourceManager.GetString("WINTER_3_1C_KUROKAWA_NO", resourceCulture);
            }
        }
        
        internal static string WINTER_3_2_AKAMOTO_NOMATCH {
            get {
                return ResourceManager.GetString("WINTER_3_2_AKAMOTO_NOMATCH", resourceCulture);
            }
        }
        
        internal static string WINTER_3_2_KUROKAWA_AARG {
            get {
                return ResourceManager.GetString("WINTER_3_2_KUROKAWA_AARG", resourceCulture);
            }
        }
        
        internal static string WINTER_3_2_KUROKAWA_ENDYOU {
            get {
                return ResourceManager.GetString("WINTER_3_2_KUROKAWA_ENDYOU", resourceCulture);
            }
        }
        
        internal static string WINTER_3_2_KUROKAWA_HECOMES {
            get {
                return ResourceManager.GetString("WINTER_3_2_KUROKAWA_HECOMES", resourceCulture);
            }
        }
        
        /// <summary>
        /// Keys sharing one prefix sort by their final segment alone, which places HELP and HELP2
        /// between HECOMES and SHOGUN.
        /// </summary>
        internal static string WINTER_3_2_KUROKAWA_HELP {
            get {
                return ResourceManager.GetString("WINTER_3_2_KUROKAWA_HELP", resourceCulture);
            }
        }
        
        internal static string WINTER_3_2_KUROKAWA_HELP2 {
            get {
                return ResourceManager.GetString("WINTER_3_2_KUROKAWA_HELP2", resourceCulture);
            }
        }
        
        internal static string WINTER_3_2_KUROKAWA_SHOGUN {
            get {
                return ResourceManager.GetString("WINTER_3_2_KUROKAWA_SHOGUN", resourceCulture);
            }
        }
        
        internal static string WINTER_3_2_KUROKAWA_SHOGUN2 {
            get {
                return ResourceManager.GetString("WINTER_3_2_KUROKAWA_SHOGUN2", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_AKAMOTO_CASTLE {
            get {
                return ResourceManager.GetString("WINTER_3_3_AKAMOTO_CASTLE", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_AKAMOTO_HUMILITY {
            get {
                return ResourceManager.GetString("WINTER_3_3_AKAMOTO_HUMILITY", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_AKAMOTO_READY {
            get {
                return ResourceManager.GetString("WINTER_3_3_AKAMOTO_READY", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_AKAMOTO_THATWHY {
            get {
                return ResourceManager.GetString("WINTER_3_3_AKAMOTO_THATWHY", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_AKAMOTO_WHY {
            get {
                return ResourceManager.GetString("WINTER_3_3_AKAMOTO_WHY", resourceCulture);
            }
        }
        
        /// <summary>
        /// ANY is a literal segment in these two keys, like the other segments around it. The
        /// lookup does not expand it into a set of entries.
        /// </summary>
        internal static string WINTER_3_3_ANY_MINIBOSS {
            get {
                return ResourceManager.GetString("WINTER_3_3_ANY_MINIBOSS", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_ANY_YOUBOSS {
            get {
                return ResourceManager.GetString("WINTER_3_3_ANY_YOUBOSS", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_KUROKAWA_GASP {
            get {
                return ResourceManager.GetString("WINTER_3_3_KUROKAWA_GASP", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_KUROKAWA_NO {
            get {
                return ResourceManager.GetString("WINTER_3_3_KUROKAWA_NO", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_KUROKAWA_TRIED {
            get {
                return ResourceManager.GetString("WINTER_3_3_KUROKAWA_TRIED", resourceCulture);
            }
        }
        
        /// <summary>
        /// The WINTER_3_3 group holds twenty-one SHOGUN keys, sorted alphabetically by their final
        /// segment through to WORTHY. Two properties with the same name cannot compile, so a
        /// duplicated key shows up at build time, while a misspelt literal shows up only as null at
        /// run time.
        /// </summary>
        internal static string WINTER_3_3_SHOGUN_AKAMOTO {
            get {
                return ResourceManager.GetString("WINTER_3_3_SHOGUN_AKAMOTO", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_SHOGUN_DRAWYOUIN {
            get {
                return ResourceManager.GetString("WINTER_3_3_SHOGUN_DRAWYOUIN", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_SHOGUN_FAILED {
            get {
                return ResourceManager.GetString("WINTER_3_3_SHOGUN_FAILED", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_SHOGUN_FIERCE {
            get {
                return ResourceManager.GetString("WINTER_3_3_SHOGUN_FIERCE", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_SHOGUN_FUJIN {
            get {
                return ResourceManager.GetString("WINTER_3_3_SHOGUN_FUJIN", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_SHOGUN_GOURD {
            get {
                return ResourceManager.GetString("WINTER_3_3_SHOGUN_GOURD", resourceCulture);
            }
        }
        
        /// <summary>
        /// Reading this property twice performs two lookups. Code that needs the text repeatedly
        /// can read it once into a local, since the value changes only when resourceCulture or the
        /// resource data changes.
        /// </summary>
        internal static string WINTER_3_3_SHOGUN_HOPEKURO {
            get {
                return ResourceManager.GetString("WINTER_3_3_SHOGUN_HOPEKURO", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_SHOGUN_JUSTDID {
            get {
                return ResourceManager.GetString("WINTER_3_3_SHOGUN_JUSTDID", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_SHOGUN_NEVERLOYAL {
            get {
                return ResourceManager.GetString("WINTER_3_3_SHOGUN_NEVERLOYAL", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_SHOGUN_NOTDEFEAT {
            get {
                return ResourceManager.GetString("WINTER_3_3_SHOGUN_NOTDEFEAT", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_SHOGUN_PAWN {
            get {
                return ResourceManager.GetString("WINTER_3_3_SHOGUN_PAWN", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_SHOGUN_PLANS {
            get {
                return ResourceManager.GetString("WINTER_3_3_SHOGUN_PLANS", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_SHOGUN_PROVEN {
            get {
                return ResourceManager.GetString("WINTER_3_3_SHOGUN_PROVEN", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_SHOGUN_PUNISH {
            get {
                return ResourceManager.GetString("WINTER_3_3_SHOGUN_PUNISH", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_SHOGUN_SHIPASTRAY {
            get {
                return ResourceManager.GetString("WINTER_3_3_SHOGUN_SHIPASTRAY", resourceCulture);
            }
        }
        
        /// <summary>
        /// This key ends with a segment that also begins later key groups. That shared spelling has
        /// no effect, since each key is matched whole.
        /// </summary>
        internal static string WINTER_3_3_SHOGUN_SOTD {
            get {
                return ResourceManager.GetString("WINTER_3_3_SHOGUN_SOTD", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_SHOGUN_SUCCESSION {
            get {
                return ResourceManager.GetString("WINTER_3_3_SHOGUN_SUCCESSION", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_SHOGUN_THEWIND {
            get {
                return ResourceManager.GetString("WINTER_3_3_SHOGUN_THEWIND", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_SHOGUN_TOBEACH {
            get {
                return ResourceManager.GetString("WINTER_3_3_SHOGUN_TOBEACH", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_SHOGUN_TRUEPOWER {
            get {
                return ResourceManager.GetString("WINTER_3_3_SHOGUN_TRUEPOWER", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_SHOGUN_WORTHY {
            get {
                return ResourceManager.GetString("WINTER_3_3_SHOGUN_WORTHY", resourceCulture);
            }
        }
        
        /// <summary>
        /// The last sub-group of WINTER_3_3 starts here, sorted after the SHOGUN keys by the
        /// segment that follows the group prefix.
        /// </summary>
        internal static string WINTER_3_3_YUKI_NO {
            get {
                return ResourceManager.GetString("WINTER_3_3_YUKI_NO", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_YUKI_NOOO {
            get {
                return ResourceManager.GetString("WINTER_3_3_YUKI_NOOO", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_YUKI_STOPME {
            get {
                return ResourceManager.GetString("WINTER_3_3_YUKI_STOPME", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_YUKI_USURP {
            get {
                return ResourceManager.GetString("WINTER_3_3_YUKI_USURP", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_YUKI_WHAT {
            get {
                return ResourceManager.GetString("WINTER_3_3_YUKI_WHAT", resourceCulture);
            }
        }
        
        internal static string WINTER_3_3_YUKI_WOULDNOT {
            get {
                return ResourceManager.GetString("WINTER_3_3_YUKI_WOULDNOT", resourceCulture);
            }
        }
        
        /// <summary>
        /// FREEZE, like X, is literal key text. The WINTER_3_FREEZE keys sort after every numbered
        /// WINTER_3 group because digits order before letters.
        /// </summary>
        internal static string WINTER_3_FREEZE_AKAMOTO_AVOID {
            get {
                return ResourceManager.GetString("WINTER_3_FREEZE_AKAMOTO_AVOID", resourceCulture);
            }
        }
        
        internal static string WINTER_3_FREEZE_ALLY_NONE {
            get {
                return ResourceManager.GetString("WINTER_3_FREEZE_ALLY_NONE", resourceCulture);
            }
        }
        
        /// <summary>
        /// FREEZE2 keys follow the FREEZE keys because the underscore after FREEZE sorts ahead of
        /// the digit 2.
        /// </summary>
        internal static string WINTER_3_FREEZE2_AKAMOTO_CROW {
            get {
                return ResourceManager.GetString("WINTER_3_FREEZE2_AKAMOTO_CROW", resourceCulture);
            }
        }
        
        internal static string WINTER_3_FREEZE2_ALLY_BLOCK {
            get {
                return ResourceManager.GetString("WINTER_3_FREEZE2_ALLY_BLOCK", resourceCulture);
            }
        }
        
        internal static string WINTER_3_FREEZE2_ALLY_POPSICLE {
            get {
                return ResourceManager.GetString("WINTER_3_FREEZE2_ALLY_POPSICLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// DBLGULP sorts before GULP by its first letter. Their order reflects no relation between
        /// the two texts.
        /// </summary>
        internal static string WINTER_4_1_ALLY_DBLGULP {
            get {
                return ResourceManager.GetString("WINTER_4_1_ALLY_DBLGULP", resourceCulture);
            }
        }
        
        internal static string WINTER_4_1_ALLY_GULP {
            get {
                return ResourceManager.GetString("WINTER_4_1_ALLY_GULP", resourceCulture);
            }
        }
        
        internal static string WINTER_4_1_HERO_CHARGE {
            get {
                return ResourceManager.GetString("WINTER_4_1_HERO_CHARGE", resourceCulture);
            }
        }
        
        internal static string WINTER_4_1_HERO_KURO {
            get {
                return ResourceManager.GetString("WINTER_4_1_HERO_KURO", resourceCulture);
            }
        }
        
        /// <summary>
        /// WINTER_4_1_SOTD_1 to _3 share their numeric endings with the WINTER_4_ATTACK_SOTD_1 to
        /// _6 keys further down. To the lookup they are unrelated entries, since only the whole
        /// literal decides what is read.
        /// </summary>
        internal static string WINTER_4_1_SOTD_1 {
            get {
                return ResourceManager.GetString("WINTER_4_1_SOTD_1", resourceCulture);
            }
        }
        
        internal static string WINTER_4_1_SOTD_2 {
            get {
                return ResourceManager.GetString("WINTER_4_1_SOTD_2", resourceCulture);
            }
        }
        
        internal static string WINTER_4_1_SOTD_3 {
            get {
                return ResourceManager.GetString("WINTER_4_1_SOTD_3", resourceCulture);
            }
        }
        
        internal static string WINTER_4_1_SOTD_WARRIORS {
            get {
                return ResourceManager.GetString("WINTER_4_1_SOTD_WARRIORS", resourceCulture);
            }
        }
        
        /// <summary>
        /// WARRIORS2 directly follows WARRIORS as a separate entry. Both entries must exist for
        /// both getters to return text.
        /// </summary>
        internal static string WINTER_4_1_SOTD_WARRIORS2 {
            get {
                return ResourceManager.GetString("WINTER_4_1_SOTD_WARRIORS2", resourceCulture);
            }
        }
        
        internal static string WINTER_4_2_ALLY_VACATION {
            get {
                return ResourceManager.GetString("WINTER_4_2_ALLY_VACATION", resourceCulture);
            }
        }
        
        /// <summary>
        /// The segment here is CAV with no digit, whereas the WINTER_2_1 group uses CAV1. The
        /// lookup compares whole keys, so neither spelling stands in for the other.
        /// </summary>
        internal static string WINTER_4_2_CAV_FREEZING {
            get {
                return ResourceManager.GetString("WINTER_4_2_CAV_FREEZING", resourceCulture);
            }
        }
        
        internal static string WINTER_4_2_CAV_GUARDS {
            get {
                return ResourceManager.GetString("WINTER_4_2_CAV_GUARDS", resourceCulture);
            }
        }
        
        internal static string WINTER_4_2_HERO_FINALBLOW {
            get {
                return ResourceManager.GetString("WINTER_4_2_HERO_FINALBLOW", resourceCulture);
            }
        }
        
        internal static string WINTER_4_2_HERO_NOTFORYOU {
            get {
                return ResourceManager.GetString("WINTER_4_2_HERO_NOTFORYOU", resourceCulture);
            }
        }
        
        internal static string WINTER_4_2_HERO_NOTROUBLE {
            get {
                return ResourceManager.GetString("WINTER_4_2_HERO_NOTROUBLE", resourceCulture);
            }
        }
        
        /// <summary>
        /// VACATION appears after two different segments in this group. Each property reads its own
        /// entry, so changing the text of one leaves the other untouched.
        /// </summary>
        internal static string WINTER_4_2_HERO_VACATION {
            get {
                return ResourceManager.GetString("WINTER_4_2_HERO_VACATION", resourceCulture);
            }
        }
        
        internal static string WINTER_4_2_SOTD_BLADE {
            get {
                return ResourceManager.GetString("WINTER_4_2_SOTD_BLADE", resourceCulture);
            }
        }
        
        internal static string WINTER_4_2_SOTD_FREEZE {
            get {
                return ResourceManager.GetString("WINTER_4_2_SOTD_FREEZE", resourceCulture);
            }
        }
        
        internal static string WINTER_4_2_SOTD_HIP {
            get {
                return ResourceManager.GetString("WINTER_4_2_SOTD_HIP", resourceCulture);
            }
        }
        
        internal static string WINTER_4_2_SOTD_OLD {
            get {
                return ResourceManager.GetString("WINTER_4_2_SOTD_OLD", resourceCulture);
            }
        }
        
        internal static string WINTER_4_3_ALLY_HATEQUIZZES {
            get {
                return ResourceManager.GetString("WINTER_4_3_ALLY_HATEQUIZZES", resourceCulture);
            }
        }
        
        /// <summary>
        /// Within WINTER_4_3, keys sort first by the segment after the group prefix. That is why
        /// every HERO key comes before the SOTD keys, whatever their final word.
        /// </summary>
        internal static string WINTER_4_3_HERO_HONOR {
            get {
                return ResourceManager.GetString("WINTER_4_3_HERO_HONOR", resourceCulture);
            }
        }
        
        internal static string WINTER_4_3_HERO_QUIZ {
            get {
                return ResourceManager.GetString("WINTER_4_3_HERO_QUIZ", resourceCulture);
            }
        }
        
        internal static string WINTER_4_3_HERO_REVENGE {
            get {
                return ResourceManager.GetString("WINTER_4_3_HERO_REVENGE", resourceCulture);
            }
        }
        
        internal static string WINTER_4_3_HERO_VICTORY {
            get {
                return ResourceManager.GetString("WINTER_4_3_HERO_VICTORY", resourceCulture);
            }
        }
        
        internal static string WINTER_4_3_SOTD_MATTERS {
            get {
                return ResourceManager.GetString("WINTER_4_3_SOTD_MATTERS", resourceCulture);
            }
        }
        
        internal static string WINTER_4_3_SOTD_VENGEANCE {
            get {
                return ResourceManager.GetString("WINTER_4_3_SOTD_VENGEANCE", resourceCulture);
            }
        }
        
        /// <summary>
        /// The ATTACK series numbers its keys 1 to 6 without a gap. Each is its own property, so
        /// code that steps through them has to read each property by name.
        /// </summary>
        internal static string WINTER_4_ATTACK_SOTD_1 {
            get {
                return ResourceManager.GetString("WINTER_4_ATTACK_SOTD_1", resourceCulture);
            }
        }
        
        internal static string WINTER_4_ATTACK_SOTD_2 {
            get {
                return ResourceManager.GetString("WINTER_4_ATTACK_SOTD_2", resourceCulture);
            }
        }
        
        internal static string WINTER_4_ATTACK_SOTD_3 {
            get {
                return ResourceManager.GetString("WINTER_4_ATTACK_SOTD_3", resourceCulture);
            }
        }
        
        internal static string WINTER_4_ATTACK_SOTD_4 {
            get {
                return ResourceManager.GetString("WINTER_4_ATTACK_SOTD_4", resourceCulture);
            }
        }
        
        internal static string WINTER_4_ATTACK_SOTD_5 {
            get {
                return ResourceManager.GetString("WINTER_4_ATTACK_SOTD_5", resourceCulture);
            }
        }
        
        /// <summary>
        /// This is the highest number in the series. A seventh entry would need both a new resource
        /// entry and a new property placed after this one.
        /// </summary>
        internal static string WINTER_4_ATTACK_SOTD_6 {
            get {
                return ResourceManager.GetString("WINTER_4_ATTACK_SOTD_6", resourceCulture);
            }
        }
        
        /// <summary>
        /// WINTER_END_CUTSCENE keys sort after all WINTER_4 keys because the E of END comes after
        /// the digit 4. As in other groups, the HERO keys precede the SOTD keys.
        /// </summary>
        internal static string WINTER_END_CUTSCENE_HERO_BOOM {
            get {
                return ResourceManager.GetString("WINTER_END_CUTSCENE_HERO_BOOM", resourceCulture);
            }
        }
        
        internal static string WINTER_END_CUTSCENE_HERO_MYLORD {
            get {
                return ResourceManager.GetString("WINTER_END_CUTSCENE_HERO_MYLORD", resourceCulture);
            }
        }
        
        internal static string WINTER_END_CUTSCENE_HERO_SHOGUN {
            get {
                return ResourceManager.GetString("WINTER_END_CUTSCENE_HERO_SHOGUN", resourceCulture);
            }
        }
        
        internal static string WINTER_END_CUTSCENE_HERO_SORRY {
            get {
                return ResourceManager.GetString("WINTER_END_CUTSCENE_HERO_SORRY", resourceCulture);
            }
        }
        
        internal static string WINTER_END_CUTSCENE_HERO_UM {
            get {
                return ResourceManager.GetString("WINTER_END_CUTSCENE_HERO_UM", resourceCulture);
            }
        }
        
        internal static string WINTER_END_CUTSCENE_SOTD_ATTHEEND {
            get {
                return ResourceManager.GetString("WINTER_END_CUTSCENE_SOTD_ATTHEEND", resourceCulture);
            }
        }
        
        internal static string WINTER_END_CUTSCENE_SOTD_CUNNING {
            get {
                return ResourceManager.GetString("WINTER_END_CUTSCENE_SOTD_CUNNING", resourceCulture);
            }
        }
        
        /// <summary>
        /// This key has an underscore between DRAGONS and EYES, while its numbered partner below
        /// has none. Appending 2 to this name would not produce the other key, so both spellings
        /// must be kept exactly as written.
        /// </summary>
        internal static string WINTER_END_CUTSCENE_SOTD_DRAGONS_EYES {
            get {
                return ResourceManager.GetString("WINTER_END_CUTSCENE_SOTD_DRAGONS_EYES", resourceCulture);
            }
        }
        
        /// <summary>
        /// DRAGONSEYES2 sorts after DRAGONS_EYES because an underscore sorts ahead of a letter in
        /// this list's ordering. The same rule places the WINTER_3_1 keys before the WINTER_3_1A
        /// keys.
        /// </summary>
        internal static string WINTER_END_CUTSCENE_SOTD_DRAGONSEYES2 {
            get {
                return ResourceManager.GetString("WINTER_END_CUTSCENE_SOTD_DRAGONSEYES2", resourceCulture);
            }
        }
        
        internal static string WINTER_END_CUTSCENE_SOTD_ENDISNIGH {
            get {
                return ResourceManager.GetString("WINTER_END_CUTSCENE_SOTD_ENDISNIGH", resourceCulture);
            }
        }
        
        internal static string WINTER_END_CUTSCENE_SOTD_ERAENDS {
            get {
                return ResourceManager.GetString("WINTER_END_CUTSCENE_SOTD_ERAENDS", resourceCulture);
            }
        }
        
        internal static string WINTER_END_CUTSCENE_SOTD_FAREWELL {
            get {
                return ResourceManager.GetString("WINTER_END_CUTSCENE_SOTD_FAREWELL", resourceCulture);
            }
        }
        
        internal static string WINTER_END_CUTSCENE_SOTD_FREEDOM {
            get {
                return ResourceManager.GetString("WINTER_END_CUTSCENE_SOTD_FREEDOM", resourceCulture);
            }
        }
        
        internal static string WINTER_END_CUTSCENE_SOTD_GENERATIONS {
            get {
                return ResourceManager.GetString("WINTER_END_CUTSCENE_SOTD_GENERATIONS", resourceCulture);
            }
        }
        
        internal static string WINTER_END_CUTSCENE_SOTD_HAHAHA {
            get {
                return ResourceManager.GetString("WINTER_END_CUTSCENE_SOTD_HAHAHA", resourceCulture);
            }
        }
        
        internal static string WINTER_END_CUTSCENE_SOTD_HUH {
            get {
                return ResourceManager.GetString("WINTER_END_CUTSCENE_SOTD_HUH", resourceCulture);
            }
        }
        
        internal static string WINTER_END_CUTSCENE_SOTD_NOOOO {
            get {
                return ResourceManager.GetString("WINTER_END_CUTSCENE_SOTD_NOOOO", resourceCulture);
            }
        }
        
        internal static string WINTER_END_CUTSCENE_SOTD_OBLIVION {
            get {
                return ResourceManager.GetString("WINTER_END_CUTSCENE_SOTD_OBLIVION", resourceCulture);
            }
        }
        
        /// <summary>
        /// This is the final property in sorted order. Because each getter is independent and keeps
        /// no state, adding, removing or moving properties anywhere in this list affects no other
        /// lookup.
        /// </summary>
        internal static string WINTER_END_CUTSCENE_SOTD_WARLORD {
            get {
                return ResourceManager.GetString("WINTER_END_CUTSCENE_SOTD_WARLORD", resourceCulture);
            }
        }
    }
}
