namespace TBS.Properties {
    internal partial class AllResources {

        internal static string SPRING_3_1_INF_FIGHT {
            get {
                return ResourceManager.GetString("SPRING_3_1_INF_FIGHT", resourceCulture);
            }
        }

        internal static string SPRING_3_1_SPIRIT_ADMIRE {
            get {
                return ResourceManager.GetString("SPRING_3_1_SPIRIT_ADMIRE", resourceCulture);
            }
        }

        internal static string SPRING_3_1_SPIRIT_APOLOGY {
            get {
                return ResourceManager.GetString("SPRING_3_1_SPIRIT_APOLOGY", resourceCulture);
            }
        }

        internal static string SPRING_3_1_SPIRIT_GO {
            get {
                return ResourceManager.GetString("SPRING_3_1_SPIRIT_GO", resourceCulture);
            }
        }

        internal static string SPRING_3_1_SPIRIT_HERE {
            get {
                return ResourceManager.GetString("SPRING_3_1_SPIRIT_HERE", resourceCulture);
            }
        }

        internal static string SPRING_3_1_SPIRIT_HI {
            get {
                return ResourceManager.GetString("SPRING_3_1_SPIRIT_HI", resourceCulture);
            }
        }

        internal static string SPRING_3_1_SPIRIT_LUCK {
            get {
                return ResourceManager.GetString("SPRING_3_1_SPIRIT_LUCK", resourceCulture);
            }
        }

        internal static string SPRING_3_1_SPIRIT_RESURRECT {
            get {
                return ResourceManager.GetString("SPRING_3_1_SPIRIT_RESURRECT", resourceCulture);
            }
        }

        internal static string SPRING_3_1_SPIRIT_RICE {
            get {
                return ResourceManager.GetString("SPRING_3_1_SPIRIT_RICE", resourceCulture);
            }
        }

        internal static string SPRING_3_1_SPIRIT_SHOGUN {
            get {
                return ResourceManager.GetString("SPRING_3_1_SPIRIT_SHOGUN", resourceCulture);
            }
        }

        internal static string SPRING_3_1_SPRINGGENERAL_ARG {
            get {
                return ResourceManager.GetString("SPRING_3_1_SPRINGGENERAL_ARG", resourceCulture);
            }
        }

        internal static string SPRING_3_1_SPRINGGENERAL_ATTACK1 {
            get {
                return ResourceManager.GetString("SPRING_3_1_SPRINGGENERAL_ATTACK1", resourceCulture);
            }
        }

        internal static string SPRING_3_1_SPRINGGENERAL_ATTACK3 {
            get {
                return ResourceManager.GetString("SPRING_3_1_SPRINGGENERAL_ATTACK3", resourceCulture);
            }
        }

        internal static string SPRING_3_1_SPRINGGENERAL_CALL {
            get {
                return ResourceManager.GetString("SPRING_3_1_SPRINGGENERAL_CALL", resourceCulture);
            }
        }

        internal static string SPRING_3_1_SPRINGGENERAL_ENOUGH {
            get {
                return ResourceManager.GetString("SPRING_3_1_SPRINGGENERAL_ENOUGH", resourceCulture);
            }
        }

        internal static string SPRING_3_1_SPRINGGENERAL_POTIONS {
            get {
                return ResourceManager.GetString("SPRING_3_1_SPRINGGENERAL_POTIONS", resourceCulture);
            }
        }

        internal static string SPRING_3_1_SPRINGGENERAL_RICE {
            get {
                return ResourceManager.GetString("SPRING_3_1_SPRINGGENERAL_RICE", resourceCulture);
            }
        }

        internal static string SPRING_3_1_SPRINGGENERAL_SPECIAL {
            get {
                return ResourceManager.GetString("SPRING_3_1_SPRINGGENERAL_SPECIAL", resourceCulture);
            }
        }

        internal static string SPRING_3_1_SPRINGGENERAL_YES {
            get {
                return ResourceManager.GetString("SPRING_3_1_SPRINGGENERAL_YES", resourceCulture);
            }
        }

        internal static string SPRING_3_2_ANY_1 {
            get {
                return ResourceManager.GetString("SPRING_3_2_ANY_1", resourceCulture);
            }
        }

        internal static string SPRING_3_2_HERO_2 {
            get {
                return ResourceManager.GetString("SPRING_3_2_HERO_2", resourceCulture);
            }
        }

        internal static string SPRING_4_1_ANY_JOKE {
            get {
                return ResourceManager.GetString("SPRING_4_1_ANY_JOKE", resourceCulture);
            }
        }

        internal static string SPRING_4_1_ANY_UPLIFT {
            get {
                return ResourceManager.GetString("SPRING_4_1_ANY_UPLIFT", resourceCulture);
            }
        }

        internal static string SPRING_4_1_HERO_AGREE {
            get {
                return ResourceManager.GetString("SPRING_4_1_HERO_AGREE", resourceCulture);
            }
        }

        internal static string SPRING_4_1_HERO_DEPRESSED1 {
            get {
                return ResourceManager.GetString("SPRING_4_1_HERO_DEPRESSED1", resourceCulture);
            }
        }

        internal static string SPRING_4_1_HERO_DEPRESSED2 {
            get {
                return ResourceManager.GetString("SPRING_4_1_HERO_DEPRESSED2", resourceCulture);
            }
        }

        internal static string SPRING_4_1_HERO_DESERVE {
            get {
                return ResourceManager.GetString("SPRING_4_1_HERO_DESERVE", resourceCulture);
            }
        }

        internal static string SPRING_4_1_HERO_INSOLENCE {
            get {
                return ResourceManager.GetString("SPRING_4_1_HERO_INSOLENCE", resourceCulture);
            }
        }

        internal static string SPRING_4_1_HERO_KUROKAWA {
            get {
                return ResourceManager.GetString("SPRING_4_1_HERO_KUROKAWA", resourceCulture);
            }
        }

        internal static string SPRING_4_1_HERO_SAKURA {
            get {
                return ResourceManager.GetString("SPRING_4_1_HERO_SAKURA", resourceCulture);
            }
        }

        internal static string SPRING_4_1_HERO_SETTLE {
            get {
                return ResourceManager.GetString("SPRING_4_1_HERO_SETTLE", resourceCulture);
            }
        }

        internal static string SPRING_4_1_HERO_WIN {
            get {
                return ResourceManager.GetString("SPRING_4_1_HERO_WIN", resourceCulture);
            }
        }

        internal static string SPRING_4_1_INF_FIGHT {
            get {
                return ResourceManager.GetString("SPRING_4_1_INF_FIGHT", resourceCulture);
            }
        }

        internal static string SPRING_4_1_INF_QUESTION {
            get {
                return ResourceManager.GetString("SPRING_4_1_INF_QUESTION", resourceCulture);
            }
        }

        internal static string SPRING_4_1_INF_READY {
            get {
                return ResourceManager.GetString("SPRING_4_1_INF_READY", resourceCulture);
            }
        }

        internal static string SPRING_4_1_INF_YA {
            get {
                return ResourceManager.GetString("SPRING_4_1_INF_YA", resourceCulture);
            }
        }

        internal static string SPRING_4_1_KUROKAWA_BERATE {
            get {
                return ResourceManager.GetString("SPRING_4_1_KUROKAWA_BERATE", resourceCulture);
            }
        }

        internal static string SPRING_4_1_KUROKAWA_EAT {
            get {
                return ResourceManager.GetString("SPRING_4_1_KUROKAWA_EAT", resourceCulture);
            }
        }

        internal static string SPRING_4_1_KUROKAWA_GATES {
            get {
                return ResourceManager.GetString("SPRING_4_1_KUROKAWA_GATES", resourceCulture);
            }
        }

        internal static string SPRING_4_1_KUROKAWA_LEARN {
            get {
                return ResourceManager.GetString("SPRING_4_1_KUROKAWA_LEARN", resourceCulture);
            }
        }

        internal static string SPRING_4_1_KUROKAWA_NOFAIL {
            get {
                return ResourceManager.GetString("SPRING_4_1_KUROKAWA_NOFAIL", resourceCulture);
            }
        }

        internal static string SPRING_4_1_KUROKAWA_POWER {
            get {
                return ResourceManager.GetString("SPRING_4_1_KUROKAWA_POWER", resourceCulture);
            }
        }

        internal static string SPRING_4_1_KUROKAWA_RIGHT {
            get {
                return ResourceManager.GetString("SPRING_4_1_KUROKAWA_RIGHT", resourceCulture);
            }
        }

        internal static string SPRING_4_1_KUROKAWA_SHUTUP {
            get {
                return ResourceManager.GetString("SPRING_4_1_KUROKAWA_SHUTUP", resourceCulture);
            }
        }

        internal static string SPRING_4_1_KUROKAWA_SKULLS {
            get {
                return ResourceManager.GetString("SPRING_4_1_KUROKAWA_SKULLS", resourceCulture);
            }
        }

        internal static string SPRING_4_1_KUROKAWA_SPIRIT {
            get {
                return ResourceManager.GetString("SPRING_4_1_KUROKAWA_SPIRIT", resourceCulture);
            }
        }

        internal static string SPRING_4_1_KUROKAWA_WATCHING {
            get {
                return ResourceManager.GetString("SPRING_4_1_KUROKAWA_WATCHING", resourceCulture);
            }
        }

        internal static string SPRING_4_1_KUROKAWA_WHO {
            get {
                return ResourceManager.GetString("SPRING_4_1_KUROKAWA_WHO", resourceCulture);
            }
        }

        internal static string SPRING_4_1_KUROKAWA_YOU {
            get {
                return ResourceManager.GetString("SPRING_4_1_KUROKAWA_YOU", resourceCulture);
            }
        }

        internal static string SPRING_4_1_SPRINGGENERAL_DEFEAT {
            get {
                return ResourceManager.GetString("SPRING_4_1_SPRINGGENERAL_DEFEAT", resourceCulture);
            }
        }

        internal static string SPRING_4_1_SPRINGGENERAL_POSITIONS {
            get {
                return ResourceManager.GetString("SPRING_4_1_SPRINGGENERAL_POSITIONS", resourceCulture);
            }
        }

        internal static string SPRING_4_1_SPRINGGENERAL_RALLY {
            get {
                return ResourceManager.GetString("SPRING_4_1_SPRINGGENERAL_RALLY", resourceCulture);
            }
        }

        internal static string SPRING_4_1_SPRINGGENERAL_SHOGUN {
            get {
                return ResourceManager.GetString("SPRING_4_1_SPRINGGENERAL_SHOGUN", resourceCulture);
            }
        }

        internal static string SPRING_4_1_SPRINGGENERAL_SORRY {
            get {
                return ResourceManager.GetString("SPRING_4_1_SPRINGGENERAL_SORRY", resourceCulture);
            }
        }

        internal static string SPRING_4_1SCNA_SPRINGGENERAL_1 {
            get {
                return ResourceManager.GetString("SPRING_4_1SCNA_SPRINGGENERAL_1", resourceCulture);
            }
        }

        internal static string SPRING_4_1SCNA_SPRINGGENERAL_2 {
            get {
                return ResourceManager.GetString("SPRING_4_1SCNA_SPRINGGENERAL_2", resourceCulture);
            }
        }

        internal static string STAT_ATTACKS {
            get {
                return ResourceManager.GetString("STAT_ATTACKS", resourceCulture);
            }
        }

        internal static string STAT_CUR_XP {
            get {
                return ResourceManager.GetString("STAT_CUR_XP", resourceCulture);
            }
        }

        internal static string STAT_DEATHS {
            get {
                return ResourceManager.GetString("STAT_DEATHS", resourceCulture);
            }
        }

        internal static string STAT_DEMONS {
            get {
                return ResourceManager.GetString("STAT_DEMONS", resourceCulture);
            }
        }

        internal static string STAT_EMBLEM_PLURAL {
            get {
                return ResourceManager.GetString("STAT_EMBLEM_PLURAL", resourceCulture);
            }
        }

        internal static string STAT_EMBLEM_SINGULAR {
            get {
                return ResourceManager.GetString("STAT_EMBLEM_SINGULAR", resourceCulture);
            }
        }

        internal static string STAT_FINISH_SEASON {
            get {
                return ResourceManager.GetString("STAT_FINISH_SEASON", resourceCulture);
            }
        }

        internal static string STAT_FIRST_WIN_TODAY {
            get {
                return ResourceManager.GetString("STAT_FIRST_WIN_TODAY", resourceCulture);
            }
        }

        internal static string STAT_GENERAL_KILLS {
            get {
                return ResourceManager.GetString("STAT_GENERAL_KILLS", resourceCulture);
            }
        }

        internal static string STAT_GOLD_SKULLS {
            get {
                return ResourceManager.GetString("STAT_GOLD_SKULLS", resourceCulture);
            }
        }

        internal static string STAT_HAUNTINGS {
            get {
                return ResourceManager.GetString("STAT_HAUNTINGS", resourceCulture);
            }
        }

        internal static string STAT_HEALS {
            get {
                return ResourceManager.GetString("STAT_HEALS", resourceCulture);
            }
        }

        internal static string STAT_KILL_SHOGUN {
            get {
                return ResourceManager.GetString("STAT_KILL_SHOGUN", resourceCulture);
            }
        }

        internal static string STAT_KILL_YUKI {
            get {
                return ResourceManager.GetString("STAT_KILL_YUKI", resourceCulture);
            }
        }

        internal static string STAT_KILLS {
            get {
                return ResourceManager.GetString("STAT_KILLS", resourceCulture);
            }
        }

        internal static string STAT_NEXT_XP {
            get {
                return ResourceManager.GetString("STAT_NEXT_XP", resourceCulture);
            }
        }

        internal static string STAT_NO {
            get {
                return ResourceManager.GetString("STAT_NO", resourceCulture);
            }
        }

        internal static string STAT_RANK_01 {
            get {
                return ResourceManager.GetString("STAT_RANK_01", resourceCulture);
            }
        }

        internal static string STAT_RANK_02 {
            get {
                return ResourceManager.GetString("STAT_RANK_02", resourceCulture);
            }
        }

        internal static string STAT_RANK_03 {
            get {
                return ResourceManager.GetString("STAT_RANK_03", resourceCulture);
            }
        }

        internal static string STAT_RANK_04 {
            get {
                return ResourceManager.GetString("STAT_RANK_04", resourceCulture);
            }
        }

        internal static string STAT_RANK_05 {
            get {
                return ResourceManager.GetString("STAT_RANK_05", resourceCulture);
            }
        }

        internal static string STAT_RANK_06 {
            get {
                return ResourceManager.GetString("STAT_RANK_06", resourceCulture);
            }
        }

        internal static string STAT_RANK_07 {
            get {
                return ResourceManager.GetString("STAT_RANK_07", resourceCulture);
            }
        }

        internal static string STAT_RANK_08 {
            get {
                return ResourceManager.GetString("STAT_RANK_08", resourceCulture);
            }
        }

        internal static string STAT_RANK_09 {
            get {
                return ResourceManager.GetString("STAT_RANK_09", resourceCulture);
            }
        }

        internal static string STAT_RANK_10 {
            get {
                return ResourceManager.GetString("STAT_RANK_10", resourceCulture);
            }
        }

        internal static string STAT_RANK_11 {
            get {
                return ResourceManager.GetString("STAT_RANK_11", resourceCulture);
            }
        }

        internal static string STAT_RANK_12 {
            get {
                return ResourceManager.GetString("STAT_RANK_12", resourceCulture);
            }
        }

        internal static string STAT_RANK_13 {
            get {
                return ResourceManager.GetString("STAT_RANK_13", resourceCulture);
            }
        }

        internal static string STAT_RANK_14 {
            get {
                return ResourceManager.GetString("STAT_RANK_14", resourceCulture);
            }
        }

        internal static string STAT_RANK_15 {
            get {
                return ResourceManager.GetString("STAT_RANK_15", resourceCulture);
            }
        }

        internal static string STAT_RANK_16 {
            get {
                return ResourceManager.GetString("STAT_RANK_16", resourceCulture);
            }
        }

        internal static string STAT_RICEEND {
            get {
                return ResourceManager.GetString("STAT_RICEEND", resourceCulture);
            }
        }

        internal static string STAT_RICEMAX {
            get {
                return ResourceManager.GetString("STAT_RICEMAX", resourceCulture);
            }
        }

        internal static string STAT_ROUNDS {
            get {
                return ResourceManager.GetString("STAT_ROUNDS", resourceCulture);
            }
        }

        internal static string STAT_SKULLS {
            get {
                return ResourceManager.GetString("STAT_SKULLS", resourceCulture);
            }
        }

        internal static string STAT_SUMMON_STEALS {
            get {
                return ResourceManager.GetString("STAT_SUMMON_STEALS", resourceCulture);
            }
        }

        internal static string STAT_SUMMONS {
            get {
                return ResourceManager.GetString("STAT_SUMMONS", resourceCulture);
            }
        }

        internal static string STAT_TOTAL {
            get {
                return ResourceManager.GetString("STAT_TOTAL", resourceCulture);
            }
        }

        internal static string STAT_WON {
            get {
                return ResourceManager.GetString("STAT_WON", resourceCulture);
            }
        }

        internal static string STAT_XP_ACRONYM {
            get {
                return ResourceManager.GetString("STAT_XP_ACRONYM", resourceCulture);
            }
        }

        internal static string STAT_YES {
            get {
                return ResourceManager.GetString("STAT_YES", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_ANY_END1 {
            get {
                return ResourceManager.GetString("SUMMER_1_1_ANY_END1", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_ANY_END3 {
            get {
                return ResourceManager.GetString("SUMMER_1_1_ANY_END3", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_ANY_GRAVESITE {
            get {
                return ResourceManager.GetString("SUMMER_1_1_ANY_GRAVESITE", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_ARCHER_CRAZY {
            get {
                return ResourceManager.GetString("SUMMER_1_1_ARCHER_CRAZY", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_HERO_END4 {
            get {
                return ResourceManager.GetString("SUMMER_1_1_HERO_END4", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_HERO_REVENGE {
            get {
                return ResourceManager.GetString("SUMMER_1_1_HERO_REVENGE", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_HERO_SKULLS {
            get {
                return ResourceManager.GetString("SUMMER_1_1_HERO_SKULLS", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_HERO_SUPRISE {
            get {
                return ResourceManager.GetString("SUMMER_1_1_HERO_SUPRISE", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_SALMONK_HUH {
            get {
                return ResourceManager.GetString("SUMMER_1_1_SALMONK_HUH", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_SALMONK_MAGIC {
            get {
                return ResourceManager.GetString("SUMMER_1_1_SALMONK_MAGIC", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_SALMONK_SKULLS {
            get {
                return ResourceManager.GetString("SUMMER_1_1_SALMONK_SKULLS", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_SALMONK_YOU {
            get {
                return ResourceManager.GetString("SUMMER_1_1_SALMONK_YOU", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_SUMMERGENERAL_IRRITATED {
            get {
                return ResourceManager.GetString("SUMMER_1_1_SUMMERGENERAL_IRRITATED", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_SUMMERGENERAL_PAIN {
            get {
                return ResourceManager.GetString("SUMMER_1_1_SUMMERGENERAL_PAIN", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_SUMMERGENERAL_PROMOTED {
            get {
                return ResourceManager.GetString("SUMMER_1_1_SUMMERGENERAL_PROMOTED", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_SUMMERGENERAL_SUMMER {
            get {
                return ResourceManager.GetString("SUMMER_1_1_SUMMERGENERAL_SUMMER", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_SUMMERGENERAL_TICKET {
            get {
                return ResourceManager.GetString("SUMMER_1_1_SUMMERGENERAL_TICKET", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_SUMMERGOD_BRUSHOFF {
            get {
                return ResourceManager.GetString("SUMMER_1_1_SUMMERGOD_BRUSHOFF", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_SUMMERGOD_DISTURB {
            get {
                return ResourceManager.GetString("SUMMER_1_1_SUMMERGOD_DISTURB", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_SUMMERGOD_END2 {
            get {
                return ResourceManager.GetString("SUMMER_1_1_SUMMERGOD_END2", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_SUMMERGOD_FEISTY {
            get {
                return ResourceManager.GetString("SUMMER_1_1_SUMMERGOD_FEISTY", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_SUMMERGOD_FUNGUY {
            get {
                return ResourceManager.GetString("SUMMER_1_1_SUMMERGOD_FUNGUY", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_SUMMERGOD_KILL {
            get {
                return ResourceManager.GetString("SUMMER_1_1_SUMMERGOD_KILL", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_SUMMERGOD_LAUGH {
            get {
                return ResourceManager.GetString("SUMMER_1_1_SUMMERGOD_LAUGH", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_SUMMERGOD_MONK {
            get {
                return ResourceManager.GetString("SUMMER_1_1_SUMMERGOD_MONK", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_SUMMERGOD_NOW {
            get {
                return ResourceManager.GetString("SUMMER_1_1_SUMMERGOD_NOW", resourceCulture);
            }
        }

        internal static string SUMMER_1_1_SUMMERGOD_WOOHOO {
            get {
                return ResourceManager.GetString("SUMMER_1_1_SUMMERGOD_WOOHOO", resourceCulture);
            }
        }

        internal static string SUMMER_2_1_ARCHER_TARGET {
            get {
                return ResourceManager.GetString("SUMMER_2_1_ARCHER_TARGET", resourceCulture);
            }
        }

        internal static string SUMMER_2_1_CAV2_BRIDGE {
            get {
                return ResourceManager.GetString("SUMMER_2_1_CAV2_BRIDGE", resourceCulture);
            }
        }

        internal static string SUMMER_2_1_CAV2_FEED {
            get {
                return ResourceManager.GetString("SUMMER_2_1_CAV2_FEED", resourceCulture);
            }
        }

        internal static string SUMMER_2_1_CAV2_OK {
            get {
                return ResourceManager.GetString("SUMMER_2_1_CAV2_OK", resourceCulture);
            }
        }

        internal static string SUMMER_2_1_ENEMY1_GRR {
            get {
                return ResourceManager.GetString("SUMMER_2_1_ENEMY1_GRR", resourceCulture);
            }
        }

        internal static string SUMMER_2_1_ENEMY1_THREAT {
            get {
                return ResourceManager.GetString("SUMMER_2_1_ENEMY1_THREAT", resourceCulture);
            }
        }

        internal static string SUMMER_2_1_HERO_CAREFUL {
            get {
                return ResourceManager.GetString("SUMMER_2_1_HERO_CAREFUL", resourceCulture);
            }
        }

        internal static string SUMMER_2_1_HERO_MISSION {
            get {
                return ResourceManager.GetString("SUMMER_2_1_HERO_MISSION", resourceCulture);
            }
        }

        internal static string SUMMER_2_1_HERO_NO {
            get {
                return ResourceManager.GetString("SUMMER_2_1_HERO_NO", resourceCulture);
            }
        }

        internal static string SUMMER_2_1_HERO_PREPARED {
            get {
                return ResourceManager.GetString("SUMMER_2_1_HERO_PREPARED", resourceCulture);
            }
        }

        internal static string SUMMER_2_1_HERO_SNEAK {
            get {
                return ResourceManager.GetString("SUMMER_2_1_HERO_SNEAK", resourceCulture);
            }
        }

        internal static string SUMMER_2_1_HERO_SWEAR {
            get {
                return ResourceManager.GetString("SUMMER_2_1_HERO_SWEAR", resourceCulture);
            }
        }

        internal static string SUMMER_2_1_HERO_WHERE {
            get {
                return ResourceManager.GetString("SUMMER_2_1_HERO_WHERE", resourceCulture);
            }
        }

        internal static string SUMMER_2_1_SAL_FEEDME {
            get {
                return ResourceManager.GetString("SUMMER_2_1_SAL_FEEDME", resourceCulture);
            }
        }

        internal static string SUMMER_2_1_SAL_RAIDEN {
            get {
                return ResourceManager.GetString("SUMMER_2_1_SAL_RAIDEN", resourceCulture);
            }
        }

        internal static string SUMMER_2_2_ANY_SNEAK {
            get {
                return ResourceManager.GetString("SUMMER_2_2_ANY_SNEAK", resourceCulture);
            }
        }

        internal static string SUMMER_2_2_HERO_CAMP {
            get {
                return ResourceManager.GetString("SUMMER_2_2_HERO_CAMP", resourceCulture);
            }
        }

        internal static string SUMMER_2_2_HERO_GO {
            get {
                return ResourceManager.GetString("SUMMER_2_2_HERO_GO", resourceCulture);
            }
        }

        internal static string SUMMER_2_2_HERO_STEALTH {
            get {
                return ResourceManager.GetString("SUMMER_2_2_HERO_STEALTH", resourceCulture);
            }
        }

        internal static string SUMMER_2_2_HERO_TRAINING {
            get {
                return ResourceManager.GetString("SUMMER_2_2_HERO_TRAINING", resourceCulture);
            }
        }

        internal static string SUMMER_2_2_SAL_LET_EAT {
            get {
                return ResourceManager.GetString("SUMMER_2_2_SAL_LET_EAT", resourceCulture);
            }
        }

        internal static string SUMMER_2_2_SAL_LET_USE {
            get {
                return ResourceManager.GetString("SUMMER_2_2_SAL_LET_USE", resourceCulture);
            }
        }

        internal static string SUMMER_2_2_SUMMERGENERALDECO_ATTACK {
            get {
                return ResourceManager.GetString("SUMMER_2_2_SUMMERGENERALDECO_ATTACK", resourceCulture);
            }
        }

        internal static string SUMMER_2_2_SUMMERGENERALDECO_NOT {
            get {
                return ResourceManager.GetString("SUMMER_2_2_SUMMERGENERALDECO_NOT", resourceCulture);
            }
        }

        internal static string SUMMER_2_2_SUMMERGENERALDECO_SUCK {
            get {
                return ResourceManager.GetString("SUMMER_2_2_SUMMERGENERALDECO_SUCK", resourceCulture);
            }
        }

        internal static string SUMMER_2_2_SUMMERGENERALDECO_TRAINING {
            get {
                return ResourceManager.GetString("SUMMER_2_2_SUMMERGENERALDECO_TRAINING", resourceCulture);
            }
        }

        internal static string SUMMER_2_3_ANY_LOVELY {
            get {
                return ResourceManager.GetString("SUMMER_2_3_ANY_LOVELY", resourceCulture);
            }
        }

        internal static string SUMMER_2_3_ANY_SLEEP {
            get {
                return ResourceManager.GetString("SUMMER_2_3_ANY_SLEEP", resourceCulture);
            }
        }

        internal static string SUMMER_2_3_ARCHER_TIEDUP {
            get {
                return ResourceManager.GetString("SUMMER_2_3_ARCHER_TIEDUP", resourceCulture);
            }
        }

        internal static string SUMMER_2_3_HERO_AGITATE {
            get {
                return ResourceManager.GetString("SUMMER_2_3_HERO_AGITATE", resourceCulture);
            }
        }

        internal static string SUMMER_2_3_HERO_BETRAYED {
            get {
                return ResourceManager.GetString("SUMMER_2_3_HERO_BETRAYED", resourceCulture);
            }
        }

        internal static string SUMMER_2_3_HERO_CRUSH {
            get {
                return ResourceManager.GetString("SUMMER_2_3_HERO_CRUSH", resourceCulture);
            }
        }

        internal static string SUMMER_2_3_HERO_LIKES {
            get {
                return ResourceManager.GetString("SUMMER_2_3_HERO_LIKES", resourceCulture);
            }
        }

        internal static string SUMMER_2_3_HERO_MEDITATE {
            get {
                return ResourceManager.GetString("SUMMER_2_3_HERO_MEDITATE", resourceCulture);
            }
        }

        internal static string SUMMER_2_3_HERO_MEDITATE2 {
            get {
                return ResourceManager.GetString("SUMMER_2_3_HERO_MEDITATE2", resourceCulture);
            }
        }

        internal static string SUMMER_2_3_HERO_NOBODY {
            get {
                return ResourceManager.GetString("SUMMER_2_3_HERO_NOBODY", resourceCulture);
            }
        }

        internal static string SUMMER_2_3_HERO_NOTSAFE {
            get {
                return ResourceManager.GetString("SUMMER_2_3_HERO_NOTSAFE", resourceCulture);
            }
        }

        internal static string SUMMER_2_3_HERO_PLANS2 {
            get {
                return ResourceManager.GetString("SUMMER_2_3_HERO_PLANS2", resourceCulture);
            }
        }

        internal static string SUMMER_2_3_HERO_SUPRISES {
            get {
                return ResourceManager.GetString("SUMMER_2_3_HERO_SUPRISES", resourceCulture);
            }
        }

        internal static string SUMMER_2_3_HERO_TRAITOR {
            get {
                return ResourceManager.GetString("SUMMER_2_3_HERO_TRAITOR", resourceCulture);
            }
        }

        internal static string SUMMER_2_3_HERO_WAIT {
            get {
                return ResourceManager.GetString("SUMMER_2_3_HERO_WAIT", resourceCulture);
            }
        }

        internal static string SUMMER_2_3_HERO_WHERE {
            get {
                return ResourceManager.GetString("SUMMER_2_3_HERO_WHERE", resourceCulture);
            }
        }

        internal static string SUMMER_2_3_HERO_WORTH {
            get {
                return ResourceManager.GetString("SUMMER_2_3_HERO_WORTH", resourceCulture);
            }
        }

        internal static string SUMMER_2_3_INF_MISS {
            get {
                return ResourceManager.GetString("SUMMER_2_3_INF_MISS", resourceCulture);
            }
        }

        internal static string SUMMER_2_3_INF_TROUBLE {
            get {
                return ResourceManager.GetString("SUMMER_2_3_INF_TROUBLE", resourceCulture);
            }
        }

        internal static string SUMMER_2_3_KUROKAWA_CANNOTWATCH {
            get {
                return ResourceManager.GetString("SUMMER_2_3_KUROKAWA_CANNOTWATCH", resourceCulture);
            }
        }

        internal static string SUMMER_2_3_KUROKAWA_DISBELIEF {
            get {
                return ResourceManager.GetString("SUMMER_2_3_KUROKAWA_DISBELIEF", resourceCulture);
            }
        }
    }
}
