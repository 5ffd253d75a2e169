/*
 * Provides localized text through static, read-only string properties of AllResources. Each
 * property hands a fixed key and resourceCulture to ResourceManager.GetString and returns whatever
 * that lookup yields. No getter stores its result, so every read repeats the lookup and reflects
 * the culture in effect at that moment. Callers name text by property instead of by string
 * literal, which keeps each key's spelling in one place. Every property's name equals its key
 * literal, and that pairing has to be kept when either is edited. The keys fall into prefixed
 * families such as FE_WORLDMAP_, GOLDSKULL_, HUD_BTNHINT_, HUD_ROUND_, HUD_TARGET_, HUD_UNITMSG_
 * and ISLAND_1_, and COMMAND_TIME is the only member that is not text.
 */
using System.CodeDom.Compiler;
using System.Resources;
using System.Runtime.CompilerServices;

namespace TBS.Properties {
    internal partial class AllResources {
        /// <summary>
        /// Length in seconds of a story script's fades and timers; Script_Fall4 times its camera
        /// moves as fractions of it.
        /// </summary>
        internal const float COMMAND_TIME = 2.0f;

        /// <summary>
        /// Every getter below has this shape: a fresh ResourceManager.GetString call with the
        /// property's own name as the key and resourceCulture as the culture. When resourceCulture
        /// is null, GetString uses the current thread's UI culture. Otherwise it starts at that
        /// culture and falls back through its parent cultures to the neutral resources, so a key
        /// found only in the neutral set still yields text.
        /// </summary>
        internal static string FE_WORLDMAP_ATOSTART {
            get {
                // Example of the fallback: with resourceCulture set to fr-CA, this key is tried in
                // fr-CA, then in fr, then in the neutral set, and the first match is returned. If
                // no set holds the key, the result is null, and the caller receives that null
                // unchanged.
                return ResourceManager.GetString("FE_WORLDMAP_ATOSTART", resourceCulture);
            }
        }

        /// <summary>
        /// The key literal equals the property name. Editing one without the other makes the getter
        /// ask for a key that may not exist, and that mistake shows up at run time as a null
        /// string, not as a compile error.
        /// </summary>
        internal static string FE_WORLDMAP_BESTTIME {
            get {
                return ResourceManager.GetString("FE_WORLDMAP_BESTTIME", resourceCulture);
            }
        }
        
        /// <summary>
        /// Nothing is cached, so two reads separated by a change to resourceCulture can return text
        /// in two languages. A caller that keeps the returned string keeps the language that was in
        /// effect when it read it.
        /// </summary>
        internal static string FE_WORLDMAP_NOTPLAYED {
            get {
                return ResourceManager.GetString("FE_WORLDMAP_NOTPLAYED", resourceCulture);
            }
        }
        
        /// <summary>
        /// The stored text is returned exactly as found. This getter applies no formatting and
        /// inserts no values, so any substitution into the text is up to whoever uses the result.
        /// </summary>
        internal static string FE_WORLDMAP_PROGRESS {
            get {
                return ResourceManager.GetString("FE_WORLDMAP_PROGRESS", resourceCulture);
            }
        }
        
        /// <summary>
        /// If an entry under this key exists but is not a string, GetString throws
        /// InvalidOperationException instead of returning null. The entry's type matters as much as
        /// its presence.
        /// </summary>
        internal static string FE_WORLDMAP_START {
            get {
                return ResourceManager.GetString("FE_WORLDMAP_START", resourceCulture);
            }
        }
        
        /// <summary>
        /// This is the last FE_WORLDMAP_ getter. To the lookup the shared prefix is just characters
        /// in one opaque key name, and the resources are not grouped by prefix in any way this code
        /// relies on.
        /// </summary>
        internal static string FE_WORLDMAP_TIME {
            get {
                return ResourceManager.GetString("FE_WORLDMAP_TIME", resourceCulture);
            }
        }
        
        /// <summary>
        /// The GOLDSKULL_ family starts here. Each getter asks for its own entry, and keys that
        /// share the prefix are unrelated as far as the lookup is concerned. Removing one entry
        /// affects only the property that names it.
        /// </summary>
        internal static string GOLDSKULL_ALL_ONI_OFFENSIVE {
            get {
                return ResourceManager.GetString("GOLDSKULL_ALL_ONI_OFFENSIVE", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_AVOID_AVALANCHE {
            get {
                return ResourceManager.GetString("GOLDSKULL_AVOID_AVALANCHE", resourceCulture);
            }
        }
        
        /// <summary>
        /// When no culture and no neutral set holds this key, the getter returns null without
        /// complaint. Any failure from using that null, such as reading its Length, happens at the
        /// caller, not here.
        /// </summary>
        internal static string GOLDSKULL_AVOID_ONI_ATTACK {
            get {
                return ResourceManager.GetString("GOLDSKULL_AVOID_ONI_ATTACK", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_AVOID_YUKI_FREEZE {
            get {
                return ResourceManager.GetString("GOLDSKULL_AVOID_YUKI_FREEZE", resourceCulture);
            }
        }
        
        /// <summary>
        /// The trailing 2 is only part of the key text. The getter never reads it as a number, so
        /// whatever the 2 signifies reaches players only through the resource text.
        /// </summary>
        internal static string GOLDSKULL_DEMON_OWN_2 {
            get {
                return ResourceManager.GetString("GOLDSKULL_DEMON_OWN_2", resourceCulture);
            }
        }
        
        /// <summary>
        /// This key differs from GOLDSKULL_DEMON_OWN_2 by a single character. If both entries
        /// exist, swapping the two literals by mistake would return the other entry's text rather
        /// than null, so nothing would flag the error.
        /// </summary>
        internal static string GOLDSKULL_DEMON_OWN_4 {
            get {
                return ResourceManager.GetString("GOLDSKULL_DEMON_OWN_4", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_DEMON_OWN_GENERAL {
            get {
                return ResourceManager.GetString("GOLDSKULL_DEMON_OWN_GENERAL", resourceCulture);
            }
        }
        
        /// <summary>
        /// ResourceManager matches names case-sensitively unless its IgnoreCase property has been
        /// set to true. The upper-case literal here must therefore match the stored name character
        /// for character.
        /// </summary>
        internal static string GOLDSKULL_GENERAL_NOTAWAKENED {
            get {
                return ResourceManager.GetString("GOLDSKULL_GENERAL_NOTAWAKENED", resourceCulture);
            }
        }
        
        /// <summary>
        /// The GOLDSKULL_GENERALKILLED_ keys that follow are each written out in full. Adding
        /// another variant takes both a new resource entry and a matching property, because nothing
        /// here enumerates keys by prefix or builds them at run time.
        /// </summary>
        internal static string GOLDSKULL_GENERALKILLED_BYCLEANSINGSHRINE {
            get {
                return ResourceManager.GetString("GOLDSKULL_GENERALKILLED_BYCLEANSINGSHRINE", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_GENERALKILLED_BYFOXMONK {
            get {
                return ResourceManager.GetString("GOLDSKULL_GENERALKILLED_BYFOXMONK", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_GENERALKILLED_BYGENERAL {
            get {
                return ResourceManager.GetString("GOLDSKULL_GENERALKILLED_BYGENERAL", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_GENERALKILLED_BYLEDGE {
            get {
                return ResourceManager.GetString("GOLDSKULL_GENERALKILLED_BYLEDGE", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_GENERALKILLED_BYONI {
            get {
                return ResourceManager.GetString("GOLDSKULL_GENERALKILLED_BYONI", resourceCulture);
            }
        }
        
        /// <summary>
        /// The 5 at the end is key text, not a parameter. This getter takes no arguments, so a
        /// different number requires a different key and property.
        /// </summary>
        internal static string GOLDSKULL_KILL_LEDGED_5 {
            get {
                return ResourceManager.GetString("GOLDSKULL_KILL_LEDGED_5", resourceCulture);
            }
        }
        
        /// <summary>
        /// Pairs with GOLDSKULL_KILL_LEDGED_5 as two independent lookups, neither derived from the
        /// other. Each culture that should show both texts has to supply both entries.
        /// </summary>
        internal static string GOLDSKULL_KILL_LEDGED_8 {
            get {
                return ResourceManager.GetString("GOLDSKULL_KILL_LEDGED_8", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_KILL_NOLEDGES {
            get {
                return ResourceManager.GetString("GOLDSKULL_KILL_NOLEDGES", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_KILL_YUKI {
            get {
                return ResourceManager.GetString("GOLDSKULL_KILL_YUKI", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_KILLS_20 {
            get {
                return ResourceManager.GetString("GOLDSKULL_KILLS_20", resourceCulture);
            }
        }
        
        /// <summary>
        /// GOLDSKULL_KILLS_20 and this key are separate entries. Editing the text stored under one
        /// leaves the other untouched, even though the two names differ only in their digits.
        /// </summary>
        internal static string GOLDSKULL_KILLS_25 {
            get {
                return ResourceManager.GetString("GOLDSKULL_KILLS_25", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_KILLS_5_CROW {
            get {
                return ResourceManager.GetString("GOLDSKULL_KILLS_5_CROW", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_KILLS_5_ONI {
            get {
                return ResourceManager.GetString("GOLDSKULL_KILLS_5_ONI", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_KUROKAWA_DAMAGE {
            get {
                return ResourceManager.GetString("GOLDSKULL_KUROKAWA_DAMAGE", resourceCulture);
            }
        }
        
        /// <summary>
        /// This is the base key of the GOLDSKULL_LEVELDEFEATED family. The longer keys after it are
        /// not made by appending suffixes to this string; each is written out in full in its own
        /// getter.
        /// </summary>
        internal static string GOLDSKULL_LEVELDEFEATED {
            get {
                return ResourceManager.GetString("GOLDSKULL_LEVELDEFEATED", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_LEVELDEFEATED_NODEATHS {
            get {
                return ResourceManager.GetString("GOLDSKULL_LEVELDEFEATED_NODEATHS", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_LEVELDEFEATED_NOENEMYMONKS {
            get {
                return ResourceManager.GetString("GOLDSKULL_LEVELDEFEATED_NOENEMYMONKS", resourceCulture);
            }
        }
        
        /// <summary>
        /// The RICE_ variants appear as 1000, 500, 800, which is the character order of the key
        /// text, not numeric order: '1' sorts before '5', and '5' before '8'.
        /// </summary>
        internal static string GOLDSKULL_LEVELDEFEATED_RICE_1000 {
            get {
                return ResourceManager.GetString("GOLDSKULL_LEVELDEFEATED_RICE_1000", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_LEVELDEFEATED_RICE_500 {
            get {
                return ResourceManager.GetString("GOLDSKULL_LEVELDEFEATED_RICE_500", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_LEVELDEFEATED_RICE_800 {
            get {
                return ResourceManager.GetString("GOLDSKULL_LEVELDEFEATED_RICE_800", resourceCulture);
            }
        }
        
        /// <summary>
        /// The ROUNDS_ variants follow the same character ordering: 10, 14, 5, 9. Each is a
        /// separate lookup, and the numbers are never compared or converted.
        /// </summary>
        internal static string GOLDSKULL_LEVELDEFEATED_ROUNDS_10 {
            get {
                return ResourceManager.GetString("GOLDSKULL_LEVELDEFEATED_ROUNDS_10", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_LEVELDEFEATED_ROUNDS_14 {
            get {
                return ResourceManager.GetString("GOLDSKULL_LEVELDEFEATED_ROUNDS_14", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_LEVELDEFEATED_ROUNDS_5 {
            get {
                return ResourceManager.GetString("GOLDSKULL_LEVELDEFEATED_ROUNDS_5", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_LEVELDEFEATED_ROUNDS_9 {
            get {
                return ResourceManager.GetString("GOLDSKULL_LEVELDEFEATED_ROUNDS_9", resourceCulture);
            }
        }
        
        /// <summary>
        /// ENEMYOWN and OWN are different key segments. GOLDSKULL_LEVELDEFEATED_UNITS_ENEMYOWN_4
        /// and GOLDSKULL_LEVELDEFEATED_UNITS_OWN_4 therefore fetch different entries, although they
        /// differ only in the middle of the name.
        /// </summary>
        internal static string GOLDSKULL_LEVELDEFEATED_UNITS_ENEMYOWN_4 {
            get {
                return ResourceManager.GetString("GOLDSKULL_LEVELDEFEATED_UNITS_ENEMYOWN_4", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_LEVELDEFEATED_UNITS_OWN_3 {
            get {
                return ResourceManager.GetString("GOLDSKULL_LEVELDEFEATED_UNITS_OWN_3", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_LEVELDEFEATED_UNITS_OWN_4 {
            get {
                return ResourceManager.GetString("GOLDSKULL_LEVELDEFEATED_UNITS_OWN_4", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_LIGHTNING_SHIELD_DEATH_3 {
            get {
                return ResourceManager.GetString("GOLDSKULL_LIGHTNING_SHIELD_DEATH_3", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_PLAYERGENERAL_ATTACKS_ONLY {
            get {
                return ResourceManager.GetString("GOLDSKULL_PLAYERGENERAL_ATTACKS_ONLY", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_SHRINE_CLEANSING_AVOID_ATTACK {
            get {
                return ResourceManager.GetString("GOLDSKULL_SHRINE_CLEANSING_AVOID_ATTACK", resourceCulture);
            }
        }
        
        /// <summary>
        /// The 1 at the end is part of the name and has no meaning as an index; no other getter
        /// reads entries by counting up from it.
        /// </summary>
        internal static string GOLDSKULL_SHRINE_MONKDEATH_1 {
            get {
                return ResourceManager.GetString("GOLDSKULL_SHRINE_MONKDEATH_1", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_SHRINE_MONKS_OWN_2 {
            get {
                return ResourceManager.GetString("GOLDSKULL_SHRINE_MONKS_OWN_2", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_SHRINE_MONKS_OWN_2_CROW {
            get {
                return ResourceManager.GetString("GOLDSKULL_SHRINE_MONKS_OWN_2_CROW", resourceCulture);
            }
        }
        
        /// <summary>
        /// The _CROW and _DEMON keys extend GOLDSKULL_SHRINE_MONKS_OWN_2 as distinct entries. A
        /// culture missing one of them falls back to its parent or neutral text for that key alone,
        /// while the others may still come from the nearer culture.
        /// </summary>
        internal static string GOLDSKULL_SHRINE_MONKS_OWN_2_DEMON {
            get {
                return ResourceManager.GetString("GOLDSKULL_SHRINE_MONKS_OWN_2_DEMON", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_SHRINE_MONKS_OWN_EACH_DEMON {
            get {
                return ResourceManager.GetString("GOLDSKULL_SHRINE_MONKS_OWN_EACH_DEMON", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_SHRINE_NOSUMMONS {
            get {
                return ResourceManager.GetString("GOLDSKULL_SHRINE_NOSUMMONS", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_SHRINE_OWN_ALL {
            get {
                return ResourceManager.GetString("GOLDSKULL_SHRINE_OWN_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        /// GOLDSKULL_SHRINE_OWN_ALL and its _CLEANSING and _MONK forms are three separate lookups.
        /// A prefix match between names never makes one getter return another's text.
        /// </summary>
        internal static string GOLDSKULL_SHRINE_OWN_ALL_CLEANSING {
            get {
                return ResourceManager.GetString("GOLDSKULL_SHRINE_OWN_ALL_CLEANSING", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_SHRINE_OWN_ALL_MONK {
            get {
                return ResourceManager.GetString("GOLDSKULL_SHRINE_OWN_ALL_MONK", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_SKULLS_20 {
            get {
                return ResourceManager.GetString("GOLDSKULL_SKULLS_20", resourceCulture);
            }
        }
        
        internal static string GOLDSKULL_THORNDAMAGE_3 {
            get {
                return ResourceManager.GetString("GOLDSKULL_THORNDAMAGE_3", resourceCulture);
            }
        }
        
        /// <summary>
        /// This is the last GOLDSKULL_ getter. The 4MIN in the key is plain text to the lookup, and
        /// no duration is parsed from it.
        /// </summary>
        internal static string GOLDSKULL_TIME_4MIN {
            get {
                return ResourceManager.GetString("GOLDSKULL_TIME_4MIN", resourceCulture);
            }
        }
        
        /// <summary>
        /// The HUD_BTNHINT_ family starts here. Reading this property on every redraw repeats the
        /// resource lookup each time, because the getter keeps no copy. A caller can hold the
        /// returned string for as long as the culture stays the same.
        /// </summary>
        internal static string HUD_BTNHINT_ACTIVATE {
            get {
                return ResourceManager.GetString("HUD_BTNHINT_ACTIVATE", resourceCulture);
            }
        }
        
        internal static string HUD_BTNHINT_AISPEED1 {
            get {
                return ResourceManager.GetString("HUD_BTNHINT_AISPEED1", resourceCulture);
            }
        }
        
        /// <summary>
        /// HUD_BTNHINT_AISPEED1 and this key differ only in their last digit. The getter offers no
        /// indexed form, so choosing between them means choosing between the two properties.
        /// </summary>
        internal static string HUD_BTNHINT_AISPEED2 {
            get {
                return ResourceManager.GetString("HUD_BTNHINT_AISPEED2", resourceCulture);
            }
        }
        
        internal static string HUD_BTNHINT_ATTACK {
            get {
                return ResourceManager.GetString("HUD_BTNHINT_ATTACK", resourceCulture);
            }
        }
        
        internal static string HUD_BTNHINT_AWAKEN {
            get {
                return ResourceManager.GetString("HUD_BTNHINT_AWAKEN", resourceCulture);
            }
        }
        
        internal static string HUD_BTNHINT_CANCEL {
            get {
                return ResourceManager.GetString("HUD_BTNHINT_CANCEL", resourceCulture);
            }
        }
        
        internal static string HUD_BTNHINT_CANCELMOVE {
            get {
                return ResourceManager.GetString("HUD_BTNHINT_CANCELMOVE", resourceCulture);
            }
        }
        
        internal static string HUD_BTNHINT_CANCELORDER {
            get {
                return ResourceManager.GetString("HUD_BTNHINT_CANCELORDER", resourceCulture);
            }
        }
        
        internal static string HUD_BTNHINT_CONFIRM {
            get {
                return ResourceManager.GetString("HUD_BTNHINT_CONFIRM", resourceCulture);
            }
        }
        
        internal static string HUD_BTNHINT_DEACTIVATE {
            get {
                return ResourceManager.GetString("HUD_BTNHINT_DEACTIVATE", resourceCulture);
            }
        }
        
        internal static string HUD_BTNHINT_EATSKULL {
            get {
                return ResourceManager.GetString("HUD_BTNHINT_EATSKULL", resourceCulture);
            }
        }
        
        /// <summary>
        /// Four keys combine EATSKULL with optional _ITEM and _HAUNT parts: the bare form, _HAUNT,
        /// _ITEM and _ITEM_HAUNT. Every combination is its own stored entry, and this code never
        /// assembles a key from parts.
        /// </summary>
        internal static string HUD_BTNHINT_EATSKULL_HAUNT {
            get {
                return ResourceManager.GetString("HUD_BTNHINT_EATSKULL_HAUNT", resourceCulture);
            }
        }
        
        internal static string HUD_BTNHINT_EATSKULL_ITEM {
            get {
                return ResourceManager.GetString("HUD_BTNHINT_EATSKULL_ITEM", resourceCulture);
            }
        }
        
        internal static string HUD_BTNHINT_EATSKULL_ITEM_HAUNT {
            get {
                return ResourceManager.GetString("HUD_BTNHINT_EATSKULL_ITEM_HAUNT", resourceCulture);
            }
        }
        
        internal static string HUD_BTNHINT_HAUNT {
            get {
                return ResourceManager.GetString("HUD_BTNHINT_HAUNT", resourceCulture);
            }
        }
        
        internal static string HUD_BTNHINT_INFO {
            get {
                return ResourceManager.GetString("HUD_BTNHINT_INFO", resourceCulture);
            }
        }
        
        internal static string HUD_BTNHINT_ITEM {
            get {
                return ResourceManager.GetString("HUD_BTNHINT_ITEM", resourceCulture);
            }
        }
        
        internal static string HUD_BTNHINT_ITEM_HAUNT {
            get {
                return ResourceManager.GetString("HUD_BTNHINT_ITEM_HAUNT", resourceCulture);
            }
        }
        
        internal static string HUD_BTNHINT_NEXTSPELL {
            get {
                return ResourceManager.GetString("HUD_BTNHINT_NEXTSPELL", resourceCulture);
            }
        }
        
        internal static string HUD_BTNHINT_RESUME {
            get {
                return ResourceManager.GetString("HUD_BTNHINT_RESUME", resourceCulture);
            }
        }
        
        internal static string HUD_BTNHINT_SPELLS {
            get {
                return ResourceManager.GetString("HUD_BTNHINT_SPELLS", resourceCulture);
            }
        }
        
        internal static string HUD_BTNHINT_SUMMON {
            get {
                return ResourceManager.GetString("HUD_BTNHINT_SUMMON", resourceCulture);
            }
        }
        
        /// <summary>
        /// HUD_ENDTURN_KEY, HUD_ENDTURN_LB1 and HUD_ENDTURN_LB2 are three separate entries under
        /// one prefix. Each read returns only its own entry's text.
        /// </summary>
        internal static string HUD_ENDTURN_KEY {
            get {
                return ResourceManager.GetString("HUD_ENDTURN_KEY", resourceCulture);
            }
        }
        
        internal static string HUD_ENDTURN_LB1 {
            get {
                return ResourceManager.GetString("HUD_ENDTURN_LB1", resourceCulture);
            }
        }
        
        internal static string HUD_ENDTURN_LB2 {
            get {
                return ResourceManager.GetString("HUD_ENDTURN_LB2", resourceCulture);
            }
        }
        
        internal static string HUD_NUM_MISS {
            get {
                return ResourceManager.GetString("HUD_NUM_MISS", resourceCulture);
            }
        }
        
        /// <summary>
        /// HUD_NUM_MISS and HUD_NUM_MISSPCT are looked up separately. The PCT suffix only changes
        /// which key is fetched; no percentage is computed or inserted here.
        /// </summary>
        internal static string HUD_NUM_MISSPCT {
            get {
                return ResourceManager.GetString("HUD_NUM_MISSPCT", resourceCulture);
            }
        }
        
        /// <summary>
        /// The HUD_ROUND_ getters start here. Like every getter in this class, they return text for
        /// the culture current at the moment of the read, so a language switch mid-round changes
        /// what the next read returns.
        /// </summary>
        internal static string HUD_ROUND_DEFEATED {
            get {
                return ResourceManager.GetString("HUD_ROUND_DEFEATED", resourceCulture);
            }
        }
        
        internal static string HUD_ROUND_ENEMY {
            get {
                return ResourceManager.GetString("HUD_ROUND_ENEMY", resourceCulture);
            }
        }
        
        internal static string HUD_ROUND_FIGHT {
            get {
                return ResourceManager.GetString("HUD_ROUND_FIGHT", resourceCulture);
            }
        }
        
        /// <summary>
        /// The getter only fetches text. Any round number shown with this entry is not supplied
        /// here, because the property takes no arguments.
        /// </summary>
        internal static string HUD_ROUND_NUM {
            get {
                return ResourceManager.GetString("HUD_ROUND_NUM", resourceCulture);
            }
        }
        
        internal static string HUD_ROUND_PLAYER {
            get {
                return ResourceManager.GetString("HUD_ROUND_PLAYER", resourceCulture);
            }
        }
        
        internal static string HUD_ROUND_WAITFORPLAYERS {
            get {
                return ResourceManager.GetString("HUD_ROUND_WAITFORPLAYERS", resourceCulture);
            }
        }
        
        internal static string HUD_ROUND_WINS {
            get {
                return ResourceManager.GetString("HUD_ROUND_WINS", resourceCulture);
            }
        }
        
        /// <summary>
        /// The HUD_TARGET_ family starts here and runs through HUD_TARGET_TYPHOON. Each getter is a
        /// single lookup with no shared helper beyond ResourceManager.GetString.
        /// </summary>
        internal static string HUD_TARGET_ATTACK {
            get {
                return ResourceManager.GetString("HUD_TARGET_ATTACK", resourceCulture);
            }
        }
        
        internal static string HUD_TARGET_BLESS_DEFENSE {
            get {
                return ResourceManager.GetString("HUD_TARGET_BLESS_DEFENSE", resourceCulture);
            }
        }
        
        internal static string HUD_TARGET_EATSKULL {
            get {
                return ResourceManager.GetString("HUD_TARGET_EATSKULL", resourceCulture);
            }
        }
        
        internal static string HUD_TARGET_FIREBALL {
            get {
                return ResourceManager.GetString("HUD_TARGET_FIREBALL", resourceCulture);
            }
        }
        
        internal static string HUD_TARGET_GUST {
            get {
                return ResourceManager.GetString("HUD_TARGET_GUST", resourceCulture);
            }
        }
        
        internal static string HUD_TARGET_HAUNT {
            get {
                return ResourceManager.GetString("HUD_TARGET_HAUNT", resourceCulture);
            }
        }
        
        internal static string HUD_TARGET_HEAL {
            get {
                return ResourceManager.GetString("HUD_TARGET_HEAL", resourceCulture);
            }
        }
        
        internal static string HUD_TARGET_ICE_PUDDLE {
            get {
                return ResourceManager.GetString("HUD_TARGET_ICE_PUDDLE", resourceCulture);
            }
        }
        
        internal static string HUD_TARGET_LIGHTNING {
            get {
                return ResourceManager.GetString("HUD_TARGET_LIGHTNING", resourceCulture);
            }
        }
        
        internal static string HUD_TARGET_LIGHTNING_SHIELD {
            get {
                return ResourceManager.GetString("HUD_TARGET_LIGHTNING_SHIELD", resourceCulture);
            }
        }
        
        /// <summary>
        /// This key is distinct from HUD_NUM_MISSPCT, even though both names mention misses.
        /// Changing the text of one entry leaves the other unchanged.
        /// </summary>
        internal static string HUD_TARGET_MISSCHANCE {
            get {
                return ResourceManager.GetString("HUD_TARGET_MISSCHANCE", resourceCulture);
            }
        }
        
        internal static string HUD_TARGET_ONI {
            get {
                return ResourceManager.GetString("HUD_TARGET_ONI", resourceCulture);
            }
        }
        
        internal static string HUD_TARGET_PICKUP {
            get {
                return ResourceManager.GetString("HUD_TARGET_PICKUP", resourceCulture);
            }
        }
        
        internal static string HUD_TARGET_PURIFYSKULL {
            get {
                return ResourceManager.GetString("HUD_TARGET_PURIFYSKULL", resourceCulture);
            }
        }
        
        internal static string HUD_TARGET_RESURRECT {
            get {
                return ResourceManager.GetString("HUD_TARGET_RESURRECT", resourceCulture);
            }
        }
        
        internal static string HUD_TARGET_STEALRICE {
            get {
                return ResourceManager.GetString("HUD_TARGET_STEALRICE", resourceCulture);
            }
        }
        
        internal static string HUD_TARGET_STONE_FORM {
            get {
                return ResourceManager.GetString("HUD_TARGET_STONE_FORM", resourceCulture);
            }
        }
        
        internal static string HUD_TARGET_TAUNT {
            get {
                return ResourceManager.GetString("HUD_TARGET_TAUNT", resourceCulture);
            }
        }
        
        internal static string HUD_TARGET_TELEPORT {
            get {
                return ResourceManager.GetString("HUD_TARGET_TELEPORT", resourceCulture);
            }
        }
        
        internal static string HUD_TARGET_TYPHOON {
            get {
                return ResourceManager.GetString("HUD_TARGET_TYPHOON", resourceCulture);
            }
        }
        
        /// <summary>
        /// The HUD_UNITMSG_ family starts here. These getters behave exactly like the ones above:
        /// there are no side effects, and the result is null if the key is missing everywhere.
        /// </summary>
        internal static string HUD_UNITMSG_MAXARMY {
            get {
                return ResourceManager.GetString("HUD_UNITMSG_MAXARMY", resourceCulture);
            }
        }
        
        internal static string HUD_UNITMSG_NOMOVE {
            get {
                return ResourceManager.GetString("HUD_UNITMSG_NOMOVE", resourceCulture);
            }
        }
        
        internal static string HUD_UNITMSG_NOORDERS {
            get {
                return ResourceManager.GetString("HUD_UNITMSG_NOORDERS", resourceCulture);
            }
        }
        
        internal static string HUD_UNITMSG_NORICE {
            get {
                return ResourceManager.GetString("HUD_UNITMSG_NORICE", resourceCulture);
            }
        }
        
        internal static string HUD_UNITMSG_NOTARGETS {
            get {
                return ResourceManager.GetString("HUD_UNITMSG_NOTARGETS", resourceCulture);
            }
        }
        
        /// <summary>
        /// HUD_UNITMSG_NOTARGETS is a prefix of this key, but the lookup matches whole names only.
        /// Each property therefore gets its own entry and never the other's.
        /// </summary>
        internal static string HUD_UNITMSG_NOTARGETSVALID {
            get {
                return ResourceManager.GetString("HUD_UNITMSG_NOTARGETSVALID", resourceCulture);
            }
        }
        
        internal static string HUD_UNITMSG_NOTOWNED {
            get {
                return ResourceManager.GetString("HUD_UNITMSG_NOTOWNED", resourceCulture);
            }
        }
        
        /// <summary>
        /// The ISLAND_1_ family starts here. The segments inside these keys are only characters to
        /// the lookup, and the getters do not split or interpret them.
        /// </summary>
        internal static string ISLAND_1_1SCNA_HERO_1 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCNA_HERO_1", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCNA_HERO_2 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCNA_HERO_2", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCNA_SKULLY_3 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCNA_SKULLY_3", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCNB_HERO_DERANGED {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCNB_HERO_DERANGED", resourceCulture);
            }
        }
        
        /// <summary>
        /// The trailing 2 makes this a separate key from ISLAND_1_1SCNB_HERO_DERANGED. Each needs
        /// its own resource entry.
        /// </summary>
        internal static string ISLAND_1_1SCNB_HERO_DERANGED2 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCNB_HERO_DERANGED2", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCNB_SKULLY_BEACH {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCNB_SKULLY_BEACH", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCNB_SKULLY_CASINO {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCNB_SKULLY_CASINO", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCNB_SKULLY_RICE {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCNB_SKULLY_RICE", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCNB_SKULLY_ROCK {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCNB_SKULLY_ROCK", resourceCulture);
            }
        }
        
        /// <summary>
        /// ISLAND_1_1SCNB1_ keys are unrelated to ISLAND_1_1SCNB_ keys as far as the lookup is
        /// concerned; the extra 1 yields entirely different names.
        /// </summary>
        internal static string ISLAND_1_1SCNB1_SKULLY_1 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCNB1_SKULLY_1", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCNB1_SKULLY_2 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCNB1_SKULLY_2", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCNB1_SKULLY_3 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCNB1_SKULLY_3", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCNB1_SKULLY_4 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCNB1_SKULLY_4", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCNB2_HERO_2 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCNB2_HERO_2", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCNB2_HERO_5 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCNB2_HERO_5", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCNB2_SKULLY_3 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCNB2_SKULLY_3", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCNB2_SKULLY_4 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCNB2_SKULLY_4", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCNC_HERO_2 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCNC_HERO_2", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCNC_SKULLY_1 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCNC_SKULLY_1", resourceCulture);
            }
        }
        
        /// <summary>
        /// The ENEMYCAV suffixes run 10, 12, 13, 2, 5, 9, which is character order, not numeric
        /// order. The gaps in that sequence mean nothing to the lookup, and each number selects one
        /// fixed entry.
        /// </summary>
        internal static string ISLAND_1_1SCND_ENEMYCAV_10 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCND_ENEMYCAV_10", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCND_ENEMYCAV_12 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCND_ENEMYCAV_12", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCND_ENEMYCAV_13 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCND_ENEMYCAV_13", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCND_ENEMYCAV_2 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCND_ENEMYCAV_2", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCND_ENEMYCAV_5 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCND_ENEMYCAV_5", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCND_ENEMYCAV_9 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCND_ENEMYCAV_9", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCND_ENEMYINF_11 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCND_ENEMYINF_11", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCND_ENEMYINF_6 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCND_ENEMYINF_6", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCND_HERO_14 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCND_HERO_14", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_1SCND_HERO_4 {
            get {
                return ResourceManager.GetString("ISLAND_1_1SCND_HERO_4", resourceCulture);
            }
        }
        
        /// <summary>
        /// The three SPAWN_ getters are numbered 1 to 3 in their keys, but no loop or index reaches
        /// them here; each one is read through its own property.
        /// </summary>
        internal static string ISLAND_1_3SCNA_SPAWN_1 {
            get {
                return ResourceManager.GetString("ISLAND_1_3SCNA_SPAWN_1", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_3SCNA_SPAWN_2 {
            get {
                return ResourceManager.GetString("ISLAND_1_3SCNA_SPAWN_2", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_3SCNA_SPAWN_3 {
            get {
                return ResourceManager.GetString("ISLAND_1_3SCNA_SPAWN_3", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_4SCNA_ENEMYCAV_1 {
            get {
                return ResourceManager.GetString("ISLAND_1_4SCNA_ENEMYCAV_1", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_4SCNA_ENEMYCAV_2 {
            get {
                return ResourceManager.GetString("ISLAND_1_4SCNA_ENEMYCAV_2", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_4SCNA_HERO_3 {
            get {
                return ResourceManager.GetString("ISLAND_1_4SCNA_HERO_3", resourceCulture);
            }
        }
        
        /// <summary>
        /// ISLAND_1_4SCNB_GUIDE_1 and ISLAND_1_4SCNB_GUIDE_2 are independent lookups. A culture
        /// that supplies only one of them falls back for the other.
        /// </summary>
        internal static string ISLAND_1_4SCNB_GUIDE_1 {
            get {
                return ResourceManager.GetString("ISLAND_1_4SCNB_GUIDE_1", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_4SCNB_GUIDE_2 {
            get {
                return ResourceManager.GetString("ISLAND_1_4SCNB_GUIDE_2", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_5SCNA_HERO_2 {
            get {
                return ResourceManager.GetString("ISLAND_1_5SCNA_HERO_2", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_5SCNA_HERO_4 {
            get {
                return ResourceManager.GetString("ISLAND_1_5SCNA_HERO_4", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_5SCNA_HERO_9 {
            get {
                return ResourceManager.GetString("ISLAND_1_5SCNA_HERO_9", resourceCulture);
            }
        }
        
        /// <summary>
        /// The TANUKI_ keys appear as 1, 3, 6, 7, 8. Each getter fetches exactly the key in its
        /// literal, and nothing fills in or derives the missing numbers.
        /// </summary>
        internal static string ISLAND_1_5SCNA_TANUKI_1 {
            get {
                return ResourceManager.GetString("ISLAND_1_5SCNA_TANUKI_1", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_5SCNA_TANUKI_3 {
            get {
                return ResourceManager.GetString("ISLAND_1_5SCNA_TANUKI_3", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_5SCNA_TANUKI_6 {
            get {
                return ResourceManager.GetString("ISLAND_1_5SCNA_TANUKI_6", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_5SCNA_TANUKI_7 {
            get {
                return ResourceManager.GetString("ISLAND_1_5SCNA_TANUKI_7", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_5SCNA_TANUKI_8 {
            get {
                return ResourceManager.GetString("ISLAND_1_5SCNA_TANUKI_8", resourceCulture);
            }
        }
        
        /// <summary>
        /// This key lacks the scene segment that the ISLAND_1_1SCN and ISLAND_1_5SCN keys carry,
        /// but it is looked up the same way, by its full name.
        /// </summary>
        internal static string ISLAND_1_DEMON_TANUKI_1 {
            get {
                return ResourceManager.GetString("ISLAND_1_DEMON_TANUKI_1", resourceCulture);
            }
        }
        
        /// <summary>
        /// This is the last getter. Like every one above, it returns a string or null and changes
        /// no state, so reading it in any order relative to the others gives the same result for
        /// the same culture.
        /// </summary>
        internal static string ISLAND_1_TANUKI_HERO_8 {
            get {
                return ResourceManager.GetString("ISLAND_1_TANUKI_HERO_8", resourceCulture);
            }
        }
    }
}
