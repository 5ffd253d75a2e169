#pragma warning disable 1591

namespace TBS.Properties {
    
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal partial class AllResources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AllResources() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TBS.Properties.AllResources", typeof(AllResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ACTION_ATTACK {
            get {
                return ResourceManager.GetString("ACTION_ATTACK", resourceCulture);
            }
        }
        
        internal static string ACTION_AWAKEN {
            get {
                return ResourceManager.GetString("ACTION_AWAKEN", resourceCulture);
            }
        }
        
        internal static string ACTION_BLESS {
            get {
                return ResourceManager.GetString("ACTION_BLESS", resourceCulture);
            }
        }
        
        internal static string ACTION_GODOFLIGHTNING {
            get {
                return ResourceManager.GetString("ACTION_GODOFLIGHTNING", resourceCulture);
            }
        }
        
        internal static string ACTION_GUST {
            get {
                return ResourceManager.GetString("ACTION_GUST", resourceCulture);
            }
        }
        
        internal static string ACTION_HAUNT {
            get {
                return ResourceManager.GetString("ACTION_HAUNT", resourceCulture);
            }
        }
        
        internal static string ACTION_HEAL {
            get {
                return ResourceManager.GetString("ACTION_HEAL", resourceCulture);
            }
        }
        
        internal static string ACTION_ICE_PUDDLE {
            get {
                return ResourceManager.GetString("ACTION_ICE_PUDDLE", resourceCulture);
            }
        }
        
        internal static string ACTION_LIGHTNINGSHIELD {
            get {
                return ResourceManager.GetString("ACTION_LIGHTNINGSHIELD", resourceCulture);
            }
        }
        
        internal static string ACTION_MISSCHANCE {
            get {
                return ResourceManager.GetString("ACTION_MISSCHANCE", resourceCulture);
            }
        }
        
        internal static string ACTION_PICKUPSKULL {
            get {
                return ResourceManager.GetString("ACTION_PICKUPSKULL", resourceCulture);
            }
        }
        
        internal static string ACTION_PURIFYSKULL {
            get {
                return ResourceManager.GetString("ACTION_PURIFYSKULL", resourceCulture);
            }
        }
        
        internal static string ACTION_RESURRECT {
            get {
                return ResourceManager.GetString("ACTION_RESURRECT", resourceCulture);
            }
        }
        
        internal static string ACTION_STEALRICE {
            get {
                return ResourceManager.GetString("ACTION_STEALRICE", resourceCulture);
            }
        }
        
        internal static string ACTION_STONE_FORM {
            get {
                return ResourceManager.GetString("ACTION_STONE_FORM", resourceCulture);
            }
        }
        
        internal static string ACTION_SUMMONONI {
            get {
                return ResourceManager.GetString("ACTION_SUMMONONI", resourceCulture);
            }
        }
        
        internal static string ACTION_TAUNT {
            get {
                return ResourceManager.GetString("ACTION_TAUNT", resourceCulture);
            }
        }
        
        internal static string ACTION_TELEPORT {
            get {
                return ResourceManager.GetString("ACTION_TELEPORT", resourceCulture);
            }
        }
        
        internal static string ACTION_TYPHOON {
            get {
                return ResourceManager.GetString("ACTION_TYPHOON", resourceCulture);
            }
        }
        
        internal static string BEACH_1_0_CAVGUARD_HELP {
            get {
                return ResourceManager.GetString("BEACH_1_0_CAVGUARD_HELP", resourceCulture);
            }
        }
        
        internal static string BEACH_1_0_CAVGUARD_LIES {
            get {
                return ResourceManager.GetString("BEACH_1_0_CAVGUARD_LIES", resourceCulture);
            }
        }
        
        internal static string BEACH_1_0_CAVGUARD_TOLERATE {
            get {
                return ResourceManager.GetString("BEACH_1_0_CAVGUARD_TOLERATE", resourceCulture);
            }
        }
        
        internal static string BEACH_1_0_HERO_2 {
            get {
                return ResourceManager.GetString("BEACH_1_0_HERO_2", resourceCulture);
            }
        }
        
        internal static string BEACH_1_0SCNA0_CAVGUARD_3 {
            get {
                return ResourceManager.GetString("BEACH_1_0SCNA0_CAVGUARD_3", resourceCulture);
            }
        }
        
        internal static string BEACH_1_0SCNA0_HERO_1 {
            get {
                return ResourceManager.GetString("BEACH_1_0SCNA0_HERO_1", resourceCulture);
            }
        }
        
        internal static string BEACH_1_0SCNA0_HERO_2 {
            get {
                return ResourceManager.GetString("BEACH_1_0SCNA0_HERO_2", resourceCulture);
            }
        }
        
        internal static string BEACH_1_0SCNA0_HERO_4 {
            get {
                return ResourceManager.GetString("BEACH_1_0SCNA0_HERO_4", resourceCulture);
            }
        }
        
        internal static string BEACH_1_1_CAVGUARD_NORECRUITING {
            get {
                return ResourceManager.GetString("BEACH_1_1_CAVGUARD_NORECRUITING", resourceCulture);
            }
        }
        
        internal static string BEACH_1_1_HERO_YES {
            get {
                return ResourceManager.GetString("BEACH_1_1_HERO_YES", resourceCulture);
            }
        }
        
        internal static string BEACH_1_1_INF_SERVE {
            get {
                return ResourceManager.GetString("BEACH_1_1_INF_SERVE", resourceCulture);
            }
        }
        
        internal static string BEACH_1_1_INFGUARD_DIE {
            get {
                return ResourceManager.GetString("BEACH_1_1_INFGUARD_DIE", resourceCulture);
            }
        }
        
        internal static string BEACH_1_1_INFGUARD_INLINE {
            get {
                return ResourceManager.GetString("BEACH_1_1_INFGUARD_INLINE", resourceCulture);
            }
        }
        
        internal static string BEACH_1_1SCNA_CAV_3 {
            get {
                return ResourceManager.GetString("BEACH_1_1SCNA_CAV_3", resourceCulture);
            }
        }
        
        internal static string BEACH_1_1SCNA_INF_1 {
            get {
                return ResourceManager.GetString("BEACH_1_1SCNA_INF_1", resourceCulture);
            }
        }
        
        internal static string BEACH_1_1SCNA_INF_2 {
            get {
                return ResourceManager.GetString("BEACH_1_1SCNA_INF_2", resourceCulture);
            }
        }
        
        internal static string BEACH_1_2_CAV_NOHONOR {
            get {
                return ResourceManager.GetString("BEACH_1_2_CAV_NOHONOR", resourceCulture);
            }
        }
        
        internal static string BEACH_1_2_CAVGUARD2_OK {
            get {
                return ResourceManager.GetString("BEACH_1_2_CAVGUARD2_OK", resourceCulture);
            }
        }
        
        internal static string BEACH_1_2_INF_AFTERLIFE {
            get {
                return ResourceManager.GetString("BEACH_1_2_INF_AFTERLIFE", resourceCulture);
            }
        }
        
        internal static string BEACH_1_2_INFGUARD2_IMPOSTER {
            get {
                return ResourceManager.GetString("BEACH_1_2_INFGUARD2_IMPOSTER", resourceCulture);
            }
        }
        
        internal static string BEACH_1_2_INFGUARD2_USEROCKS {
            get {
                return ResourceManager.GetString("BEACH_1_2_INFGUARD2_USEROCKS", resourceCulture);
            }
        }
        
        internal static string BEACH_1_2SCNB_CAVGUARD2_1 {
            get {
                return ResourceManager.GetString("BEACH_1_2SCNB_CAVGUARD2_1", resourceCulture);
            }
        }
        
        internal static string BEACH_1_2SCNB_CAVGUARD2_2 {
            get {
                return ResourceManager.GetString("BEACH_1_2SCNB_CAVGUARD2_2", resourceCulture);
            }
        }
        
        internal static string BEACH_1_2SCNB_CAVGUARD2_4 {
            get {
                return ResourceManager.GetString("BEACH_1_2SCNB_CAVGUARD2_4", resourceCulture);
            }
        }
        
        internal static string BEACH_1_2SCNB_HERO_3 {
            get {
                return ResourceManager.GetString("BEACH_1_2SCNB_HERO_3", resourceCulture);
            }
        }
        
        internal static string BEACH_1_2SCNC_CAV_3 {
            get {
                return ResourceManager.GetString("BEACH_1_2SCNC_CAV_3", resourceCulture);
            }
        }
        
        internal static string BEACH_1_2SCNC_HERO_1 {
            get {
                return ResourceManager.GetString("BEACH_1_2SCNC_HERO_1", resourceCulture);
            }
        }
        
        internal static string BEACH_1_2SCNC_INF_2 {
            get {
                return ResourceManager.GetString("BEACH_1_2SCNC_INF_2", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3_ALLY_SWORD {
            get {
                return ResourceManager.GetString("BEACH_1_3_ALLY_SWORD", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3_ALLY_YEAH {
            get {
                return ResourceManager.GetString("BEACH_1_3_ALLY_YEAH", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3_CAVGUARDLINE_HADIT {
            get {
                return ResourceManager.GetString("BEACH_1_3_CAVGUARDLINE_HADIT", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3_CAVGUARDLINE_LIAR {
            get {
                return ResourceManager.GetString("BEACH_1_3_CAVGUARDLINE_LIAR", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3_CAVGUARDLINE_REALAKAMOTO {
            get {
                return ResourceManager.GetString("BEACH_1_3_CAVGUARDLINE_REALAKAMOTO", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3_CAVGUARDLINE_RONIN {
            get {
                return ResourceManager.GetString("BEACH_1_3_CAVGUARDLINE_RONIN", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3_CAVGUARDLINE_YOU {
            get {
                return ResourceManager.GetString("BEACH_1_3_CAVGUARDLINE_YOU", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3_CAVLINE_FIGHTFORYOU {
            get {
                return ResourceManager.GetString("BEACH_1_3_CAVLINE_FIGHTFORYOU", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3_HERO_DOIT {
            get {
                return ResourceManager.GetString("BEACH_1_3_HERO_DOIT", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3_HERO_EXCUSE {
            get {
                return ResourceManager.GetString("BEACH_1_3_HERO_EXCUSE", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3_HERO_MISUNDERSTAND {
            get {
                return ResourceManager.GetString("BEACH_1_3_HERO_MISUNDERSTAND", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3_HERO_SWORD {
            get {
                return ResourceManager.GetString("BEACH_1_3_HERO_SWORD", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3_HERO_WHAT {
            get {
                return ResourceManager.GetString("BEACH_1_3_HERO_WHAT", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3_HERO_YOU {
            get {
                return ResourceManager.GetString("BEACH_1_3_HERO_YOU", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3_INF_UHOH {
            get {
                return ResourceManager.GetString("BEACH_1_3_INF_UHOH", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3_INFLINE_MYCHANCE {
            get {
                return ResourceManager.GetString("BEACH_1_3_INFLINE_MYCHANCE", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3_LINEUNIT12_GOOD {
            get {
                return ResourceManager.GetString("BEACH_1_3_LINEUNIT12_GOOD", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3_LINEUNIT3_FIGHT {
            get {
                return ResourceManager.GetString("BEACH_1_3_LINEUNIT3_FIGHT", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3SCNA_LANTERN_1 {
            get {
                return ResourceManager.GetString("BEACH_1_3SCNA_LANTERN_1", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3SCNA_LANTERN_2 {
            get {
                return ResourceManager.GetString("BEACH_1_3SCNA_LANTERN_2", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3SCNA_SIGN_3 {
            get {
                return ResourceManager.GetString("BEACH_1_3SCNA_SIGN_3", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3SCNB_HERO_1 {
            get {
                return ResourceManager.GetString("BEACH_1_3SCNB_HERO_1", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3SCNB_HERO_3 {
            get {
                return ResourceManager.GetString("BEACH_1_3SCNB_HERO_3", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3SCNB_HERO_4 {
            get {
                return ResourceManager.GetString("BEACH_1_3SCNB_HERO_4", resourceCulture);
            }
        }
        
        internal static string BEACH_1_3SCNB_LINEINFANTRY_2 {
            get {
                return ResourceManager.GetString("BEACH_1_3SCNB_LINEINFANTRY_2", resourceCulture);
            }
        }
        
        internal static string BEACH_1_START2_CAV_PLEASURE {
            get {
                return ResourceManager.GetString("BEACH_1_START2_CAV_PLEASURE", resourceCulture);
            }
        }
        
        internal static string BEACH_1_START2_HERO_LINE {
            get {
                return ResourceManager.GetString("BEACH_1_START2_HERO_LINE", resourceCulture);
            }
        }
        
        internal static string BEACH_1_START2_INF_GLORIOUS {
            get {
                return ResourceManager.GetString("BEACH_1_START2_INF_GLORIOUS", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X_ALLY_NODIE {
            get {
                return ResourceManager.GetString("BEACH_1_X_ALLY_NODIE", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X_ALLY_PROTECT {
            get {
                return ResourceManager.GetString("BEACH_1_X_ALLY_PROTECT", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X_ALLY_ROCKS {
            get {
                return ResourceManager.GetString("BEACH_1_X_ALLY_ROCKS", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X_ALLY_SKULLHINT {
            get {
                return ResourceManager.GetString("BEACH_1_X_ALLY_SKULLHINT", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X_ALLY_SKULLHINT2 {
            get {
                return ResourceManager.GetString("BEACH_1_X_ALLY_SKULLHINT2", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X_ALLY_SPIRITWALLTIP {
            get {
                return ResourceManager.GetString("BEACH_1_X_ALLY_SPIRITWALLTIP", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X_ALLY_WEAKTIP {
            get {
                return ResourceManager.GetString("BEACH_1_X_ALLY_WEAKTIP", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X_ALLY_WOUNDEDAKAMOTO {
            get {
                return ResourceManager.GetString("BEACH_1_X_ALLY_WOUNDEDAKAMOTO", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X_ANY_DEMONATTACKAGAIN {
            get {
                return ResourceManager.GetString("BEACH_1_X_ANY_DEMONATTACKAGAIN", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X_ANY_LEDGETIP {
            get {
                return ResourceManager.GetString("BEACH_1_X_ANY_LEDGETIP", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X_ARCH_UPHERE {
            get {
                return ResourceManager.GetString("BEACH_1_X_ARCH_UPHERE", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X_ARCH_UPHERE2 {
            get {
                return ResourceManager.GetString("BEACH_1_X_ARCH_UPHERE2", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X_ENEMY_ENDTHIS {
            get {
                return ResourceManager.GetString("BEACH_1_X_ENEMY_ENDTHIS", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X_ENEMY_TROUBLE {
            get {
                return ResourceManager.GetString("BEACH_1_X_ENEMY_TROUBLE", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X_HERO_ENCOURAGE {
            get {
                return ResourceManager.GetString("BEACH_1_X_HERO_ENCOURAGE", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X_HERO_MISSGETCLOSER {
            get {
                return ResourceManager.GetString("BEACH_1_X_HERO_MISSGETCLOSER", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X_HERO_STRAGGLERS {
            get {
                return ResourceManager.GetString("BEACH_1_X_HERO_STRAGGLERS", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X_INF_BEHIND {
            get {
                return ResourceManager.GetString("BEACH_1_X_INF_BEHIND", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X_INFANTRY_DEFENSE {
            get {
                return ResourceManager.GetString("BEACH_1_X_INFANTRY_DEFENSE", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X0_ANY_DONE {
            get {
                return ResourceManager.GetString("BEACH_1_X0_ANY_DONE", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X0_INFANTRY_REACH {
            get {
                return ResourceManager.GetString("BEACH_1_X0_INFANTRY_REACH", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X1_ALLY_WATER {
            get {
                return ResourceManager.GetString("BEACH_1_X1_ALLY_WATER", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X1_CAVGUARD2_INSOLENT {
            get {
                return ResourceManager.GetString("BEACH_1_X1_CAVGUARD2_INSOLENT", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X1_CAVGUARD2_TRICK {
            get {
                return ResourceManager.GetString("BEACH_1_X1_CAVGUARD2_TRICK", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X1_HERO_TAUNT {
            get {
                return ResourceManager.GetString("BEACH_1_X1_HERO_TAUNT", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X1_HERO_WATER {
            get {
                return ResourceManager.GetString("BEACH_1_X1_HERO_WATER", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X2_ALLY_DEAD {
            get {
                return ResourceManager.GetString("BEACH_1_X2_ALLY_DEAD", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X2_ALLY_WHAT {
            get {
                return ResourceManager.GetString("BEACH_1_X2_ALLY_WHAT", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X2_HERO_EAT {
            get {
                return ResourceManager.GetString("BEACH_1_X2_HERO_EAT", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X2_HERO_SHUT {
            get {
                return ResourceManager.GetString("BEACH_1_X2_HERO_SHUT", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X2_SKULL_THREAT {
            get {
                return ResourceManager.GetString("BEACH_1_X2_SKULL_THREAT", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X3_INFGUARD_TOP_GROSS {
            get {
                return ResourceManager.GetString("BEACH_1_X3_INFGUARD_TOP_GROSS", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X3_SKULLUNIT_ALIVE {
            get {
                return ResourceManager.GetString("BEACH_1_X3_SKULLUNIT_ALIVE", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X3_SKULLUNIT_FEEL {
            get {
                return ResourceManager.GetString("BEACH_1_X3_SKULLUNIT_FEEL", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X4_CAVGUARD_TOP_CALLFORHELP {
            get {
                return ResourceManager.GetString("BEACH_1_X4_CAVGUARD_TOP_CALLFORHELP", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X4_HERO_KEEPEATING {
            get {
                return ResourceManager.GetString("BEACH_1_X4_HERO_KEEPEATING", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X4_INFGUARD_TOP_OUTOFHAND {
            get {
                return ResourceManager.GetString("BEACH_1_X4_INFGUARD_TOP_OUTOFHAND", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X5_DEMON_CANTSTOP {
            get {
                return ResourceManager.GetString("BEACH_1_X5_DEMON_CANTSTOP", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X5_DEMON_LIKEME {
            get {
                return ResourceManager.GetString("BEACH_1_X5_DEMON_LIKEME", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X5_DEMON_THREAT {
            get {
                return ResourceManager.GetString("BEACH_1_X5_DEMON_THREAT", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X5_ENEMY_NOTGOOD {
            get {
                return ResourceManager.GetString("BEACH_1_X5_ENEMY_NOTGOOD", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X5_ENEMY_UHOH {
            get {
                return ResourceManager.GetString("BEACH_1_X5_ENEMY_UHOH", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X5_ENEMY_WHATHAP {
            get {
                return ResourceManager.GetString("BEACH_1_X5_ENEMY_WHATHAP", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X5_HERO_WONTSTOP {
            get {
                return ResourceManager.GetString("BEACH_1_X5_HERO_WONTSTOP", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X6_HERO_ENCOURAGE {
            get {
                return ResourceManager.GetString("BEACH_1_X6_HERO_ENCOURAGE", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X6_SKULL_GLUTTONS {
            get {
                return ResourceManager.GetString("BEACH_1_X6_SKULL_GLUTTONS", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X6_TWOSKULLUNIT_DEMONHINT {
            get {
                return ResourceManager.GetString("BEACH_1_X6_TWOSKULLUNIT_DEMONHINT", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X7_ARCHLINE_INSPIRATION {
            get {
                return ResourceManager.GetString("BEACH_1_X7_ARCHLINE_INSPIRATION", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X7_ARCHLINE_ROCK {
            get {
                return ResourceManager.GetString("BEACH_1_X7_ARCHLINE_ROCK", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X7_ARCHLINE_SNIPE {
            get {
                return ResourceManager.GetString("BEACH_1_X7_ARCHLINE_SNIPE", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X8_ALLY_EATOWN {
            get {
                return ResourceManager.GetString("BEACH_1_X8_ALLY_EATOWN", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X8_ALLY_REALLY {
            get {
                return ResourceManager.GetString("BEACH_1_X8_ALLY_REALLY", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X8_HERO_NOTTHEWAY {
            get {
                return ResourceManager.GetString("BEACH_1_X8_HERO_NOTTHEWAY", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X8_HERO_REALLY {
            get {
                return ResourceManager.GetString("BEACH_1_X8_HERO_REALLY", resourceCulture);
            }
        }
        
        internal static string BEACH_1_X8_SKULL_PLSNO {
            get {
                return ResourceManager.GetString("BEACH_1_X8_SKULL_PLSNO", resourceCulture);
            }
        }
        
        internal static string BEACH_2_1_ARCHER_HA {
            get {
                return ResourceManager.GetString("BEACH_2_1_ARCHER_HA", resourceCulture);
            }
        }
        
        internal static string BEACH_2_1_ARCHER_TAKEOUT {
            get {
                return ResourceManager.GetString("BEACH_2_1_ARCHER_TAKEOUT", resourceCulture);
            }
        }
        
        internal static string BEACH_2_1_ENEMY1_UHOH {
            get {
                return ResourceManager.GetString("BEACH_2_1_ENEMY1_UHOH", resourceCulture);
            }
        }
        
        internal static string BEACH_2_1_ENEMYCAV1_ROGUES {
            get {
                return ResourceManager.GetString("BEACH_2_1_ENEMYCAV1_ROGUES", resourceCulture);
            }
        }
        
        internal static string BEACH_2_1SCNA_GENERICARCHER_5 {
            get {
                return ResourceManager.GetString("BEACH_2_1SCNA_GENERICARCHER_5", resourceCulture);
            }
        }
        
        internal static string BEACH_2_1SCNA_HERO_3 {
            get {
                return ResourceManager.GetString("BEACH_2_1SCNA_HERO_3", resourceCulture);
            }
        }
        
        internal static string BEACH_2_1SCNA_INFANTRY_4 {
            get {
                return ResourceManager.GetString("BEACH_2_1SCNA_INFANTRY_4", resourceCulture);
            }
        }
        
        internal static string BEACH_2_1SCNC_ARCHER_1 {
            get {
                return ResourceManager.GetString("BEACH_2_1SCNC_ARCHER_1", resourceCulture);
            }
        }
        
        internal static string BEACH_2_1SCNC_ARCHER_3 {
            get {
                return ResourceManager.GetString("BEACH_2_1SCNC_ARCHER_3", resourceCulture);
            }
        }
        
        internal static string BEACH_2_1SCNC_ARCHER_4 {
            get {
                return ResourceManager.GetString("BEACH_2_1SCNC_ARCHER_4", resourceCulture);
            }
        }
        
        internal static string BEACH_2_1SCNC_HERO_2 {
            get {
                return ResourceManager.GetString("BEACH_2_1SCNC_HERO_2", resourceCulture);
            }
        }
        
        internal static string BEACH_2_2_ANY_TEAM {
            get {
                return ResourceManager.GetString("BEACH_2_2_ANY_TEAM", resourceCulture);
            }
        }
        
        internal static string BEACH_2_2_ARCHER_COUNTERATTACK {
            get {
                return ResourceManager.GetString("BEACH_2_2_ARCHER_COUNTERATTACK", resourceCulture);
            }
        }
        
        internal static string BEACH_2_2_CAVALRY_LISTEN {
            get {
                return ResourceManager.GetString("BEACH_2_2_CAVALRY_LISTEN", resourceCulture);
            }
        }
        
        internal static string BEACH_2_2_CAVALRY_SHH {
            get {
                return ResourceManager.GetString("BEACH_2_2_CAVALRY_SHH", resourceCulture);
            }
        }
        
        internal static string BEACH_2_2_ENEMYCAV_EYES {
            get {
                return ResourceManager.GetString("BEACH_2_2_ENEMYCAV_EYES", resourceCulture);
            }
        }
        
        internal static string BEACH_2_2_HERO_ADVICE {
            get {
                return ResourceManager.GetString("BEACH_2_2_HERO_ADVICE", resourceCulture);
            }
        }
        
        internal static string BEACH_2_2_HERO_AVENGE {
            get {
                return ResourceManager.GetString("BEACH_2_2_HERO_AVENGE", resourceCulture);
            }
        }
        
        internal static string BEACH_2_2_HERO_DETERMINED {
            get {
                return ResourceManager.GetString("BEACH_2_2_HERO_DETERMINED", resourceCulture);
            }
        }
        
        internal static string BEACH_2_2_HERO_INSTRUCT {
            get {
                return ResourceManager.GetString("BEACH_2_2_HERO_INSTRUCT", resourceCulture);
            }
        }
        
        internal static string BEACH_2_2_HERO_KURO {
            get {
                return ResourceManager.GetString("BEACH_2_2_HERO_KURO", resourceCulture);
            }
        }
        
        internal static string BEACH_2_2_HERO_WHAT {
            get {
                return ResourceManager.GetString("BEACH_2_2_HERO_WHAT", resourceCulture);
            }
        }
        
        internal static string BEACH_2_2_INFORMANT_DESCRIBE {
            get {
                return ResourceManager.GetString("BEACH_2_2_INFORMANT_DESCRIBE", resourceCulture);
            }
        }
        
        internal static string BEACH_2_2_INFORMANT_FINAL {
            get {
                return ResourceManager.GetString("BEACH_2_2_INFORMANT_FINAL", resourceCulture);
            }
        }
        
        internal static string BEACH_2_2_INFORMANT_LOOKOUT {
            get {
                return ResourceManager.GetString("BEACH_2_2_INFORMANT_LOOKOUT", resourceCulture);
            }
        }
        
        internal static string BEACH_2_2_WALLARCHER_ATTACK {
            get {
                return ResourceManager.GetString("BEACH_2_2_WALLARCHER_ATTACK", resourceCulture);
            }
        }
        
        internal static string BEACH_2_3_ANY_OUTNUMBERED {
            get {
                return ResourceManager.GetString("BEACH_2_3_ANY_OUTNUMBERED", resourceCulture);
            }
        }
        
        internal static string BEACH_2_3_ARCHER_BAMBOO {
            get {
                return ResourceManager.GetString("BEACH_2_3_ARCHER_BAMBOO", resourceCulture);
            }
        }
        
        internal static string BEACH_2_3_CAVALRY_LEDGEWALL {
            get {
                return ResourceManager.GetString("BEACH_2_3_CAVALRY_LEDGEWALL", resourceCulture);
            }
        }
        
        internal static string BEACH_2_3_HERO_ADVICE {
            get {
                return ResourceManager.GetString("BEACH_2_3_HERO_ADVICE", resourceCulture);
            }
        }
        
        internal static string BEACH_2_3_HERO_ALONEVICTORY {
            get {
                return ResourceManager.GetString("BEACH_2_3_HERO_ALONEVICTORY", resourceCulture);
            }
        }
        
        internal static string BEACH_2_3_HERO_COMMEND {
            get {
                return ResourceManager.GetString("BEACH_2_3_HERO_COMMEND", resourceCulture);
            }
        }
        
        internal static string BEACH_2_3_HERO_END {
            get {
                return ResourceManager.GetString("BEACH_2_3_HERO_END", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591
