namespace TBS.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class AllResources {
        
        internal static string ISLAND_1_TANUKI_TANUKI_1 {
            get {
                return ResourceManager.GetString("ISLAND_1_TANUKI_TANUKI_1", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_TANUKI_TANUKI_10 {
            get {
                return ResourceManager.GetString("ISLAND_1_TANUKI_TANUKI_10", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_TANUKI_TANUKI_11 {
            get {
                return ResourceManager.GetString("ISLAND_1_TANUKI_TANUKI_11", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_TANUKI_TANUKI_12 {
            get {
                return ResourceManager.GetString("ISLAND_1_TANUKI_TANUKI_12", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_TANUKI_TANUKI_13 {
            get {
                return ResourceManager.GetString("ISLAND_1_TANUKI_TANUKI_13", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_TANUKI_TANUKI_2 {
            get {
                return ResourceManager.GetString("ISLAND_1_TANUKI_TANUKI_2", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_TANUKI_TANUKI_3 {
            get {
                return ResourceManager.GetString("ISLAND_1_TANUKI_TANUKI_3", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_TANUKI_TANUKI_6 {
            get {
                return ResourceManager.GetString("ISLAND_1_TANUKI_TANUKI_6", resourceCulture);
            }
        }
        
        internal static string ISLAND_1_TANUKI_TANUKI_7 {
            get {
                return ResourceManager.GetString("ISLAND_1_TANUKI_TANUKI_7", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_1SCNA_ENEMYINF_2 {
            get {
                return ResourceManager.GetString("ISLAND_2_1SCNA_ENEMYINF_2", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_1SCNA_KUROKAWA_1 {
            get {
                return ResourceManager.GetString("ISLAND_2_1SCNA_KUROKAWA_1", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_1SCNA_KUROKAWA_3 {
            get {
                return ResourceManager.GetString("ISLAND_2_1SCNA_KUROKAWA_3", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_1SCNB_HERO_1 {
            get {
                return ResourceManager.GetString("ISLAND_2_1SCNB_HERO_1", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_1SCNB_HERO_3 {
            get {
                return ResourceManager.GetString("ISLAND_2_1SCNB_HERO_3", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_1SCNB_HERO_8 {
            get {
                return ResourceManager.GetString("ISLAND_2_1SCNB_HERO_8", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_1SCNB_HERO_9 {
            get {
                return ResourceManager.GetString("ISLAND_2_1SCNB_HERO_9", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_1SCNB_KUROKAWA_10 {
            get {
                return ResourceManager.GetString("ISLAND_2_1SCNB_KUROKAWA_10", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_1SCNB_KUROKAWA_11 {
            get {
                return ResourceManager.GetString("ISLAND_2_1SCNB_KUROKAWA_11", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_1SCNB_KUROKAWA_2 {
            get {
                return ResourceManager.GetString("ISLAND_2_1SCNB_KUROKAWA_2", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_1SCNB_KUROKAWA_4 {
            get {
                return ResourceManager.GetString("ISLAND_2_1SCNB_KUROKAWA_4", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_1SCNB_KUROKAWA_5 {
            get {
                return ResourceManager.GetString("ISLAND_2_1SCNB_KUROKAWA_5", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_1SCNB_KUROKAWA_6 {
            get {
                return ResourceManager.GetString("ISLAND_2_1SCNB_KUROKAWA_6", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_1SCNB_KUROKAWA_7 {
            get {
                return ResourceManager.GetString("ISLAND_2_1SCNB_KUROKAWA_7", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_1SCNC_KUROKAWA_1 {
            get {
                return ResourceManager.GetString("ISLAND_2_1SCNC_KUROKAWA_1", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_1SCNC_KUROKAWA_2 {
            get {
                return ResourceManager.GetString("ISLAND_2_1SCNC_KUROKAWA_2", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_1SCNC_KUROKAWA_3 {
            get {
                return ResourceManager.GetString("ISLAND_2_1SCNC_KUROKAWA_3", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_1SCNC_KUROKAWA_4 {
            get {
                return ResourceManager.GetString("ISLAND_2_1SCNC_KUROKAWA_4", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_1SCND_ENEMYINF_2 {
            get {
                return ResourceManager.GetString("ISLAND_2_1SCND_ENEMYINF_2", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_END_HERO_2 {
            get {
                return ResourceManager.GetString("ISLAND_2_END_HERO_2", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_END_HERO_4 {
            get {
                return ResourceManager.GetString("ISLAND_2_END_HERO_4", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_END_SKULLY_1 {
            get {
                return ResourceManager.GetString("ISLAND_2_END_SKULLY_1", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_END_SKULLY_3 {
            get {
                return ResourceManager.GetString("ISLAND_2_END_SKULLY_3", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_MONK_SKULLY_3 {
            get {
                return ResourceManager.GetString("ISLAND_2_MONK_SKULLY_3", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_MONK_SKULLY_4 {
            get {
                return ResourceManager.GetString("ISLAND_2_MONK_SKULLY_4", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_MONK_TANUKI_1 {
            get {
                return ResourceManager.GetString("ISLAND_2_MONK_TANUKI_1", resourceCulture);
            }
        }
        
        internal static string ISLAND_2_MONK_TANUKI_2 {
            get {
                return ResourceManager.GetString("ISLAND_2_MONK_TANUKI_2", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNA_AKAMOTO_CHALLENGER {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNA_AKAMOTO_CHALLENGER", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNA_AKAMOTO_MINUTES {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNA_AKAMOTO_MINUTES", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNA_AKAMOTO_NOCALL {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNA_AKAMOTO_NOCALL", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNA_AKAMOTO_RAIDEN {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNA_AKAMOTO_RAIDEN", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNA_AKAMOTO_SAKURA {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNA_AKAMOTO_SAKURA", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNA_AKAMOTO_SIGHTSEEING {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNA_AKAMOTO_SIGHTSEEING", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNA_AKAMOTO_TOAD {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNA_AKAMOTO_TOAD", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNA_AKAMOTO_VOLCANO {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNA_AKAMOTO_VOLCANO", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNA_FUJIN_WIND {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNA_FUJIN_WIND", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNA_HERO_ENTER {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNA_HERO_ENTER", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNA_KUROKAWA_MEMO {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNA_KUROKAWA_MEMO", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNA_KUROKAWA_NOWWHAT {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNA_KUROKAWA_NOWWHAT", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNA_KUROKAWA_WAIT {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNA_KUROKAWA_WAIT", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNA_KUROKAWA_YES {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNA_KUROKAWA_YES", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNA_RAIDEN_FIGHT {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNA_RAIDEN_FIGHT", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNA_SAKURA_CALLS {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNA_SAKURA_CALLS", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNA_SAKURA_HMPH {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNA_SAKURA_HMPH", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNB_ENEMYCAV_BOOKED {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNB_ENEMYCAV_BOOKED", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNB_HERO_DONTCARE {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNB_HERO_DONTCARE", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNB_HERO_DONTCARE2 {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNB_HERO_DONTCARE2", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNB_HERO_NOSTOPPING {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNB_HERO_NOSTOPPING", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNB_KUROKAWA_REINFORCE {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNB_KUROKAWA_REINFORCE", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_1SCNC_ENEMYINF_EEK {
            get {
                return ResourceManager.GetString("ISLAND_3_1SCNC_ENEMYINF_EEK", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_2SCNA_HERO_INEFFECTUAL {
            get {
                return ResourceManager.GetString("ISLAND_3_2SCNA_HERO_INEFFECTUAL", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_2SCNA_KUROKAWA_SPAWN {
            get {
                return ResourceManager.GetString("ISLAND_3_2SCNA_KUROKAWA_SPAWN", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_2SCNA_KUROKAWA_WHERE {
            get {
                return ResourceManager.GetString("ISLAND_3_2SCNA_KUROKAWA_WHERE", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_2SCNA_REINFORCEMENTCAV1_IDEATING {
            get {
                return ResourceManager.GetString("ISLAND_3_2SCNA_REINFORCEMENTCAV1_IDEATING", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_3SCNA_HERO_DOUBT {
            get {
                return ResourceManager.GetString("ISLAND_3_3SCNA_HERO_DOUBT", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_3SCNA_HERO_TELL {
            get {
                return ResourceManager.GetString("ISLAND_3_3SCNA_HERO_TELL", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_3SCNA_KUROKAWA_CRAP {
            get {
                return ResourceManager.GetString("ISLAND_3_3SCNA_KUROKAWA_CRAP", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_3SCNA_KUROKAWA_UP {
            get {
                return ResourceManager.GetString("ISLAND_3_3SCNA_KUROKAWA_UP", resourceCulture);
            }
        }
        
        internal static string ISLAND_3_3SCNA_SKULLY_SKULL {
            get {
                return ResourceManager.GetString("ISLAND_3_3SCNA_SKULLY_SKULL", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_1_AKAMOTO_DESTROY {
            get {
                return ResourceManager.GetString("ISLAND_4_1_AKAMOTO_DESTROY", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_1_AKAMOTO_JOB {
            get {
                return ResourceManager.GetString("ISLAND_4_1_AKAMOTO_JOB", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_1_HERO_FOUND {
            get {
                return ResourceManager.GetString("ISLAND_4_1_HERO_FOUND", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_1_HERO_GULP {
            get {
                return ResourceManager.GetString("ISLAND_4_1_HERO_GULP", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_1_HERO_REMEMBER {
            get {
                return ResourceManager.GetString("ISLAND_4_1_HERO_REMEMBER", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_1_HERO_TOP {
            get {
                return ResourceManager.GetString("ISLAND_4_1_HERO_TOP", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_1_HERO_TWISTED {
            get {
                return ResourceManager.GetString("ISLAND_4_1_HERO_TWISTED", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_1_HERO_WHAT {
            get {
                return ResourceManager.GetString("ISLAND_4_1_HERO_WHAT", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_1SCNA_AKAMOTO_1 {
            get {
                return ResourceManager.GetString("ISLAND_4_1SCNA_AKAMOTO_1", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_1SCNA_AKAMOTO_2 {
            get {
                return ResourceManager.GetString("ISLAND_4_1SCNA_AKAMOTO_2", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_1SCNA_AKAMOTO_3 {
            get {
                return ResourceManager.GetString("ISLAND_4_1SCNA_AKAMOTO_3", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_1SCNA_AKAMOTO_4 {
            get {
                return ResourceManager.GetString("ISLAND_4_1SCNA_AKAMOTO_4", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_1SCNA_AKAMOTO_5 {
            get {
                return ResourceManager.GetString("ISLAND_4_1SCNA_AKAMOTO_5", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_2_CAV_HOW {
            get {
                return ResourceManager.GetString("ISLAND_4_2_CAV_HOW", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_2_INF_LAVA {
            get {
                return ResourceManager.GetString("ISLAND_4_2_INF_LAVA", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_2_INF_SWORD {
            get {
                return ResourceManager.GetString("ISLAND_4_2_INF_SWORD", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_2_INF_WATCHOUT {
            get {
                return ResourceManager.GetString("ISLAND_4_2_INF_WATCHOUT", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_ATTACK_AKAMOTO_1 {
            get {
                return ResourceManager.GetString("ISLAND_4_ATTACK_AKAMOTO_1", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_ATTACK_AKAMOTO_2 {
            get {
                return ResourceManager.GetString("ISLAND_4_ATTACK_AKAMOTO_2", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_END_AKAMOTO_LOVE {
            get {
                return ResourceManager.GetString("ISLAND_4_END_AKAMOTO_LOVE", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_END_AKAMOTO_MEAN {
            get {
                return ResourceManager.GetString("ISLAND_4_END_AKAMOTO_MEAN", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_END_AKAMOTO_SORRY {
            get {
                return ResourceManager.GetString("ISLAND_4_END_AKAMOTO_SORRY", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_END_AKAMOTO_WIFE {
            get {
                return ResourceManager.GetString("ISLAND_4_END_AKAMOTO_WIFE", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_END_HERO_BANTER {
            get {
                return ResourceManager.GetString("ISLAND_4_END_HERO_BANTER", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_END_HERO_BATTLEFIELD {
            get {
                return ResourceManager.GetString("ISLAND_4_END_HERO_BATTLEFIELD", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_END_HERO_IDIOT {
            get {
                return ResourceManager.GetString("ISLAND_4_END_HERO_IDIOT", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_GOLF_SKULLY_1 {
            get {
                return ResourceManager.GetString("ISLAND_4_GOLF_SKULLY_1", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_GOLF_SKULLY_3 {
            get {
                return ResourceManager.GetString("ISLAND_4_GOLF_SKULLY_3", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_GOLF_SKULLY_4 {
            get {
                return ResourceManager.GetString("ISLAND_4_GOLF_SKULLY_4", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_GOLF_UNIT_2 {
            get {
                return ResourceManager.GetString("ISLAND_4_GOLF_UNIT_2", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_REVEAL_AKAMOTO_DEATH {
            get {
                return ResourceManager.GetString("ISLAND_4_REVEAL_AKAMOTO_DEATH", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_REVEAL_AKAMOTO_GULP {
            get {
                return ResourceManager.GetString("ISLAND_4_REVEAL_AKAMOTO_GULP", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_REVEAL_AKAMOTO_HOW {
            get {
                return ResourceManager.GetString("ISLAND_4_REVEAL_AKAMOTO_HOW", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_REVEAL_AKAMOTO_NOT {
            get {
                return ResourceManager.GetString("ISLAND_4_REVEAL_AKAMOTO_NOT", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_REVEAL_AKAMOTO_NOTHING {
            get {
                return ResourceManager.GetString("ISLAND_4_REVEAL_AKAMOTO_NOTHING", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_REVEAL_AKAMOTO_TAKE5 {
            get {
                return ResourceManager.GetString("ISLAND_4_REVEAL_AKAMOTO_TAKE5", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_REVEAL_AKAMOTO_VOICE {
            get {
                return ResourceManager.GetString("ISLAND_4_REVEAL_AKAMOTO_VOICE", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_REVEAL_AKAMOTO_WHAT {
            get {
                return ResourceManager.GetString("ISLAND_4_REVEAL_AKAMOTO_WHAT", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_REVEAL_AKAMOTO_WHOA {
            get {
                return ResourceManager.GetString("ISLAND_4_REVEAL_AKAMOTO_WHOA", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_REVEAL_GUARD_OUT {
            get {
                return ResourceManager.GetString("ISLAND_4_REVEAL_GUARD_OUT", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_REVEAL_HERO_ARMOR {
            get {
                return ResourceManager.GetString("ISLAND_4_REVEAL_HERO_ARMOR", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_REVEAL_HERO_HITON {
            get {
                return ResourceManager.GetString("ISLAND_4_REVEAL_HERO_HITON", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_REVEAL_HERO_HOUSE {
            get {
                return ResourceManager.GetString("ISLAND_4_REVEAL_HERO_HOUSE", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_REVEAL_HERO_IAM {
            get {
                return ResourceManager.GetString("ISLAND_4_REVEAL_HERO_IAM", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_REVEAL_HERO_LEAD {
            get {
                return ResourceManager.GetString("ISLAND_4_REVEAL_HERO_LEAD", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_REVEAL_HERO_PLACE {
            get {
                return ResourceManager.GetString("ISLAND_4_REVEAL_HERO_PLACE", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_REVEAL_HERO_QUESTION {
            get {
                return ResourceManager.GetString("ISLAND_4_REVEAL_HERO_QUESTION", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_REVEAL_HERO_REMEMBER {
            get {
                return ResourceManager.GetString("ISLAND_4_REVEAL_HERO_REMEMBER", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_REVEAL_HERO_SAKURA {
            get {
                return ResourceManager.GetString("ISLAND_4_REVEAL_HERO_SAKURA", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_REVEAL_HERO_WIFE {
            get {
                return ResourceManager.GetString("ISLAND_4_REVEAL_HERO_WIFE", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_SAKURA_POSTREVEAL_AKAMOTO_FIGHTING {
            get {
                return ResourceManager.GetString("ISLAND_4_SAKURA_POSTREVEAL_AKAMOTO_FIGHTING", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_SAKURA_POSTREVEAL_AKAMOTO_SEE {
            get {
                return ResourceManager.GetString("ISLAND_4_SAKURA_POSTREVEAL_AKAMOTO_SEE", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_SAKURA_POSTREVEAL_AKAMOTO_WIFE {
            get {
                return ResourceManager.GetString("ISLAND_4_SAKURA_POSTREVEAL_AKAMOTO_WIFE", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_SAKURA_POSTREVEAL_HERO_SURE {
            get {
                return ResourceManager.GetString("ISLAND_4_SAKURA_POSTREVEAL_HERO_SURE", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_SAKURA_POSTREVEAL_SAKURA_HOWITIS {
            get {
                return ResourceManager.GetString("ISLAND_4_SAKURA_POSTREVEAL_SAKURA_HOWITIS", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_SAKURA_POSTREVEAL_SAKURA_LEAVE {
            get {
                return ResourceManager.GetString("ISLAND_4_SAKURA_POSTREVEAL_SAKURA_LEAVE", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_SAKURA_PREREVEAL_AKAMOTO_DONTBE {
            get {
                return ResourceManager.GetString("ISLAND_4_SAKURA_PREREVEAL_AKAMOTO_DONTBE", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_SAKURA_PREREVEAL_SAKURA_DISAPPEAR {
            get {
                return ResourceManager.GetString("ISLAND_4_SAKURA_PREREVEAL_SAKURA_DISAPPEAR", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_SAKURA_PREREVEAL_TANUKI_PISSOFF {
            get {
                return ResourceManager.GetString("ISLAND_4_SAKURA_PREREVEAL_TANUKI_PISSOFF", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_SAKURA_SAKURA_ITSYOU {
            get {
                return ResourceManager.GetString("ISLAND_4_SAKURA_SAKURA_ITSYOU", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_SAKURA_SAKURA_SUMMONED {
            get {
                return ResourceManager.GetString("ISLAND_4_SAKURA_SAKURA_SUMMONED", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_TRIGAPPROACH_ALLY1_1 {
            get {
                return ResourceManager.GetString("ISLAND_4_TRIGAPPROACH_ALLY1_1", resourceCulture);
            }
        }
        
        internal static string ISLAND_4_TRIGWARN_ALLY1_2 {
            get {
                return ResourceManager.GetString("ISLAND_4_TRIGWARN_ALLY1_2", resourceCulture);
            }
        }
        
        internal static string ITEM_ATTACKSAKE {
            get {
                return ResourceManager.GetString("ITEM_ATTACKSAKE", resourceCulture);
            }
        }
        
        internal static string ITEM_RECHARGESAKE {
            get {
                return ResourceManager.GetString("ITEM_RECHARGESAKE", resourceCulture);
            }
        }
        
        internal static string LOADTIP_1 {
            get {
                return ResourceManager.GetString("LOADTIP_1", resourceCulture);
            }
        }
        
        internal static string LOADTIP_10 {
            get {
                return ResourceManager.GetString("LOADTIP_10", resourceCulture);
            }
        }
        
        internal static string LOADTIP_11 {
            get {
                return ResourceManager.GetString("LOADTIP_11", resourceCulture);
            }
        }
        
        internal static string LOADTIP_12 {
            get {
                return ResourceManager.GetString("LOADTIP_12", resourceCulture);
            }
        }
        
        internal static string LOADTIP_13 {
            get {
                return ResourceManager.GetString("LOADTIP_13", resourceCulture);
            }
        }
        
        internal static string LOADTIP_15 {
            get {
                return ResourceManager.GetString("LOADTIP_15", resourceCulture);
            }
        }
        
        internal static string LOADTIP_16 {
            get {
                return ResourceManager.GetString("LOADTIP_16", resourceCulture);
            }
        }
        
        internal static string LOADTIP_17 {
            get {
                return ResourceManager.GetString("LOADTIP_17", resourceCulture);
            }
        }
        
        internal static string LOADTIP_18 {
            get {
                return ResourceManager.GetString("LOADTIP_18", resourceCulture);
            }
        }
        
        internal static string LOADTIP_19 {
            get {
                return ResourceManager.GetString("LOADTIP_19", resourceCulture);
            }
        }
        
        internal static string LOADTIP_2 {
            get {
                return ResourceManager.GetString("LOADTIP_2", resourceCulture);
            }
        }
        
        internal static string LOADTIP_20 {
            get {
                return ResourceManager.GetString("LOADTIP_20", resourceCulture);
            }
        }
        
        internal static string LOADTIP_21 {
            get {
                return ResourceManager.GetString("LOADTIP_21", resourceCulture);
            }
        }
        
        internal static string LOADTIP_3 {
            get {
                return ResourceManager.GetString("LOADTIP_3", resourceCulture);
            }
        }
        
        internal static string LOADTIP_4 {
            get {
                return ResourceManager.GetString("LOADTIP_4", resourceCulture);
            }
        }
        
        internal static string LOADTIP_5 {
            get {
                return ResourceManager.GetString("LOADTIP_5", resourceCulture);
            }
        }
        
        internal static string LOADTIP_6 {
            get {
                return ResourceManager.GetString("LOADTIP_6", resourceCulture);
            }
        }
        
        internal static string LOADTIP_7 {
            get {
                return ResourceManager.GetString("LOADTIP_7", resourceCulture);
            }
        }
        
        internal static string LOADTIP_8 {
            get {
                return ResourceManager.GetString("LOADTIP_8", resourceCulture);
            }
        }
        
        internal static string LOADTIP_9 {
            get {
                return ResourceManager.GetString("LOADTIP_9", resourceCulture);
            }
        }
        
        internal static string LOADTIP_AUTOSAVE {
            get {
                return ResourceManager.GetString("LOADTIP_AUTOSAVE", resourceCulture);
            }
        }
        
        internal static string LOADTIP_CROW_1 {
            get {
                return ResourceManager.GetString("LOADTIP_CROW_1", resourceCulture);
            }
        }
        
        internal static string LOADTIP_CROW_2 {
            get {
                return ResourceManager.GetString("LOADTIP_CROW_2", resourceCulture);
            }
        }
        
        internal static string LOADTIP_CROW_3 {
            get {
                return ResourceManager.GetString("LOADTIP_CROW_3", resourceCulture);
            }
        }
        
        internal static string LOADTIP_CROW_4 {
            get {
                return ResourceManager.GetString("LOADTIP_CROW_4", resourceCulture);
            }
        }
        
        internal static string LOADTIP_CROW_5 {
            get {
                return ResourceManager.GetString("LOADTIP_CROW_5", resourceCulture);
            }
        }
        
        internal static string LOADTIP_CROW_6 {
            get {
                return ResourceManager.GetString("LOADTIP_CROW_6", resourceCulture);
            }
        }
        
        internal static string LOADTIP_FOX_1 {
            get {
                return ResourceManager.GetString("LOADTIP_FOX_1", resourceCulture);
            }
        }
    }
}
