namespace TBS.Properties {
    internal partial class AllResources {

        internal static string BEACH_2_3_HERO_VICTORY {
            get {
                return ResourceManager.GetString("BEACH_2_3_HERO_VICTORY", resourceCulture);
            }
        }
        
        internal static string BEACH_2_3_INFANTRY_KNOCK {
            get {
                return ResourceManager.GetString("BEACH_2_3_INFANTRY_KNOCK", resourceCulture);
            }
        }
        
        internal static string BEACH_2_3SCNA_HERO_2 {
            get {
                return ResourceManager.GetString("BEACH_2_3SCNA_HERO_2", resourceCulture);
            }
        }
        
        internal static string BEACH_2_3SCNA_INFANTRY_1 {
            get {
                return ResourceManager.GetString("BEACH_2_3SCNA_INFANTRY_1", resourceCulture);
            }
        }
        
        internal static string BEACH_2_3SCNA_INFANTRY_3 {
            get {
                return ResourceManager.GetString("BEACH_2_3SCNA_INFANTRY_3", resourceCulture);
            }
        }
        
        internal static string BEACH_2_3SCNA_INFANTRY_4 {
            get {
                return ResourceManager.GetString("BEACH_2_3SCNA_INFANTRY_4", resourceCulture);
            }
        }
        
        internal static string BEACH_2_3SCNC_ARCHER_2 {
            get {
                return ResourceManager.GetString("BEACH_2_3SCNC_ARCHER_2", resourceCulture);
            }
        }
        
        internal static string BEACH_2_3SCNC_ARCHER_3 {
            get {
                return ResourceManager.GetString("BEACH_2_3SCNC_ARCHER_3", resourceCulture);
            }
        }
        
        internal static string BEACH_2_3SCNC_HERO_1 {
            get {
                return ResourceManager.GetString("BEACH_2_3SCNC_HERO_1", resourceCulture);
            }
        }
        
        internal static string BEACH_2_3SCNC_HERO_4 {
            get {
                return ResourceManager.GetString("BEACH_2_3SCNC_HERO_4", resourceCulture);
            }
        }
        
        internal static string BEACH_2_4_UNIT_CANABALISM {
            get {
                return ResourceManager.GetString("BEACH_2_4_UNIT_CANABALISM", resourceCulture);
            }
        }
        
        internal static string BEACH_2_4_UNIT_EW {
            get {
                return ResourceManager.GetString("BEACH_2_4_UNIT_EW", resourceCulture);
            }
        }
        
        internal static string BEACH_2_4_UNIT_GNARLY {
            get {
                return ResourceManager.GetString("BEACH_2_4_UNIT_GNARLY", resourceCulture);
            }
        }
        
        internal static string BEACH_2_4_UNIT_NOTHINGLIKETHIS {
            get {
                return ResourceManager.GetString("BEACH_2_4_UNIT_NOTHINGLIKETHIS", resourceCulture);
            }
        }
        
        internal static string BEACH_2_4_UNIT_STOMACH {
            get {
                return ResourceManager.GetString("BEACH_2_4_UNIT_STOMACH", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_ALLY_ATTACKARCHER {
            get {
                return ResourceManager.GetString("BEACH_2_X_ALLY_ATTACKARCHER", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_ALLY_EATSKULLS {
            get {
                return ResourceManager.GetString("BEACH_2_X_ALLY_EATSKULLS", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_ALLY_EXPOSED {
            get {
                return ResourceManager.GetString("BEACH_2_X_ALLY_EXPOSED", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_ALLY_MORESKULL {
            get {
                return ResourceManager.GetString("BEACH_2_X_ALLY_MORESKULL", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_ALLY_NOCOUNTER {
            get {
                return ResourceManager.GetString("BEACH_2_X_ALLY_NOCOUNTER", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_ALLY_THIRDSKULL {
            get {
                return ResourceManager.GetString("BEACH_2_X_ALLY_THIRDSKULL", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_ARCHER_ATTACKMELEE {
            get {
                return ResourceManager.GetString("BEACH_2_X_ARCHER_ATTACKMELEE", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_ARCHER_BEHINDWALL {
            get {
                return ResourceManager.GetString("BEACH_2_X_ARCHER_BEHINDWALL", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_ARCHER_LEDGE {
            get {
                return ResourceManager.GetString("BEACH_2_X_ARCHER_LEDGE", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_ARCHER_SHOOTBACK {
            get {
                return ResourceManager.GetString("BEACH_2_X_ARCHER_SHOOTBACK", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_ARCHER_WALLWATER {
            get {
                return ResourceManager.GetString("BEACH_2_X_ARCHER_WALLWATER", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_BAMBOO_COVER {
            get {
                return ResourceManager.GetString("BEACH_2_X_BAMBOO_COVER", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_DEMON_FOULDOGS {
            get {
                return ResourceManager.GetString("BEACH_2_X_DEMON_FOULDOGS", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_DEMON_LIKEME {
            get {
                return ResourceManager.GetString("BEACH_2_X_DEMON_LIKEME", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_ENEMY_NOTGOOD {
            get {
                return ResourceManager.GetString("BEACH_2_X_ENEMY_NOTGOOD", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_ENEMY_WHATHAP {
            get {
                return ResourceManager.GetString("BEACH_2_X_ENEMY_WHATHAP", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_ENEMY_WHATTHE {
            get {
                return ResourceManager.GetString("BEACH_2_X_ENEMY_WHATTHE", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_HERO_AVOID {
            get {
                return ResourceManager.GetString("BEACH_2_X_HERO_AVOID", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_HERO_RECOGNIZE {
            get {
                return ResourceManager.GetString("BEACH_2_X_HERO_RECOGNIZE", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_HERO_THIRDSKULL {
            get {
                return ResourceManager.GetString("BEACH_2_X_HERO_THIRDSKULL", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_HERO_UNSTOPPABLE {
            get {
                return ResourceManager.GetString("BEACH_2_X_HERO_UNSTOPPABLE", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_INFANTRY_NOHIT {
            get {
                return ResourceManager.GetString("BEACH_2_X_INFANTRY_NOHIT", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_SKULL_GLUTTONS {
            get {
                return ResourceManager.GetString("BEACH_2_X_SKULL_GLUTTONS", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_TIP_ARCHERCOUNTER {
            get {
                return ResourceManager.GetString("BEACH_2_X_TIP_ARCHERCOUNTER", resourceCulture);
            }
        }
        
        internal static string BEACH_2_X_TIP_OTHERTYPES {
            get {
                return ResourceManager.GetString("BEACH_2_X_TIP_OTHERTYPES", resourceCulture);
            }
        }
        
        internal static string BEACH_3_1_CAVALRY_HAUNT {
            get {
                return ResourceManager.GetString("BEACH_3_1_CAVALRY_HAUNT", resourceCulture);
            }
        }
        
        internal static string BEACH_3_1_CAVALRY_NO {
            get {
                return ResourceManager.GetString("BEACH_3_1_CAVALRY_NO", resourceCulture);
            }
        }
        
        internal static string BEACH_3_1_CAVALRY_SHRINE {
            get {
                return ResourceManager.GetString("BEACH_3_1_CAVALRY_SHRINE", resourceCulture);
            }
        }
        
        internal static string BEACH_3_1_CAVALRY_SUMMON {
            get {
                return ResourceManager.GetString("BEACH_3_1_CAVALRY_SUMMON", resourceCulture);
            }
        }
        
        internal static string BEACH_3_1_ENEMY_TRAP {
            get {
                return ResourceManager.GetString("BEACH_3_1_ENEMY_TRAP", resourceCulture);
            }
        }
        
        internal static string BEACH_3_1_HERO_ARMY {
            get {
                return ResourceManager.GetString("BEACH_3_1_HERO_ARMY", resourceCulture);
            }
        }
        
        internal static string BEACH_3_1_INFANTRY_BAMBOO {
            get {
                return ResourceManager.GetString("BEACH_3_1_INFANTRY_BAMBOO", resourceCulture);
            }
        }
        
        internal static string BEACH_3_1_INFANTRY_HAUNT {
            get {
                return ResourceManager.GetString("BEACH_3_1_INFANTRY_HAUNT", resourceCulture);
            }
        }
        
        internal static string BEACH_3_1_INFANTRY_RICE {
            get {
                return ResourceManager.GetString("BEACH_3_1_INFANTRY_RICE", resourceCulture);
            }
        }
        
        internal static string BEACH_3_1SCNA_HERO_1 {
            get {
                return ResourceManager.GetString("BEACH_3_1SCNA_HERO_1", resourceCulture);
            }
        }
        
        internal static string BEACH_3_1SCNA_HERO_3 {
            get {
                return ResourceManager.GetString("BEACH_3_1SCNA_HERO_3", resourceCulture);
            }
        }
        
        internal static string BEACH_3_1SCNA_INFANTRY_2 {
            get {
                return ResourceManager.GetString("BEACH_3_1SCNA_INFANTRY_2", resourceCulture);
            }
        }
        
        internal static string BEACH_3_2_HERO_ONWARD {
            get {
                return ResourceManager.GetString("BEACH_3_2_HERO_ONWARD", resourceCulture);
            }
        }
        
        internal static string BEACH_3_2_INFANTRY_NEWFORCE {
            get {
                return ResourceManager.GetString("BEACH_3_2_INFANTRY_NEWFORCE", resourceCulture);
            }
        }
        
        internal static string BEACH_3_2_INFANTRY_USESHRINE {
            get {
                return ResourceManager.GetString("BEACH_3_2_INFANTRY_USESHRINE", resourceCulture);
            }
        }
        
        internal static string BEACH_3_2_SPAWNENEMY2_GROSS {
            get {
                return ResourceManager.GetString("BEACH_3_2_SPAWNENEMY2_GROSS", resourceCulture);
            }
        }
        
        internal static string BEACH_3_2B_HERO_1 {
            get {
                return ResourceManager.GetString("BEACH_3_2B_HERO_1", resourceCulture);
            }
        }
        
        internal static string BEACH_3_2B_INFANTRY_2 {
            get {
                return ResourceManager.GetString("BEACH_3_2B_INFANTRY_2", resourceCulture);
            }
        }
        
        internal static string BEACH_3_2D_INFANTRY_1 {
            get {
                return ResourceManager.GetString("BEACH_3_2D_INFANTRY_1", resourceCulture);
            }
        }
        
        internal static string BEACH_3_2SCNA_KUROKAWA_1 {
            get {
                return ResourceManager.GetString("BEACH_3_2SCNA_KUROKAWA_1", resourceCulture);
            }
        }
        
        internal static string BEACH_3_2SCNA_KUROKAWA_4 {
            get {
                return ResourceManager.GetString("BEACH_3_2SCNA_KUROKAWA_4", resourceCulture);
            }
        }
        
        internal static string BEACH_3_2SCNA_KUROKAWA_6 {
            get {
                return ResourceManager.GetString("BEACH_3_2SCNA_KUROKAWA_6", resourceCulture);
            }
        }
        
        internal static string BEACH_3_2SCNA_SPAWNENEMY2_2 {
            get {
                return ResourceManager.GetString("BEACH_3_2SCNA_SPAWNENEMY2_2", resourceCulture);
            }
        }
        
        internal static string BEACH_3_2SCNA_SPAWNENEMY2_3 {
            get {
                return ResourceManager.GetString("BEACH_3_2SCNA_SPAWNENEMY2_3", resourceCulture);
            }
        }
        
        internal static string BEACH_3_2SCNA_SPAWNENEMY2_5 {
            get {
                return ResourceManager.GetString("BEACH_3_2SCNA_SPAWNENEMY2_5", resourceCulture);
            }
        }
        
        internal static string BEACH_3_2SCNC_HERO_1 {
            get {
                return ResourceManager.GetString("BEACH_3_2SCNC_HERO_1", resourceCulture);
            }
        }
        
        internal static string BEACH_3_2SCNC_HERO_2 {
            get {
                return ResourceManager.GetString("BEACH_3_2SCNC_HERO_2", resourceCulture);
            }
        }
        
        internal static string BEACH_3_2SCNC_HERO_3 {
            get {
                return ResourceManager.GetString("BEACH_3_2SCNC_HERO_3", resourceCulture);
            }
        }
        
        internal static string BEACH_3_SCNPOTION_ARCHER_3 {
            get {
                return ResourceManager.GetString("BEACH_3_SCNPOTION_ARCHER_3", resourceCulture);
            }
        }
        
        internal static string BEACH_3_SCNPOTION_ARCHER_4 {
            get {
                return ResourceManager.GetString("BEACH_3_SCNPOTION_ARCHER_4", resourceCulture);
            }
        }
        
        internal static string BEACH_3_SCNPOTION_CAVALRY_2 {
            get {
                return ResourceManager.GetString("BEACH_3_SCNPOTION_CAVALRY_2", resourceCulture);
            }
        }
        
        internal static string BEACH_3_SCNPOTION_INFANTRY_1 {
            get {
                return ResourceManager.GetString("BEACH_3_SCNPOTION_INFANTRY_1", resourceCulture);
            }
        }
        
        internal static string BEACH_3_SCNPOTION_INFANTRY_5 {
            get {
                return ResourceManager.GetString("BEACH_3_SCNPOTION_INFANTRY_5", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1_GATEL_AWAIT {
            get {
                return ResourceManager.GetString("BEACH_5_1_GATEL_AWAIT", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1_GATEL_NEVER {
            get {
                return ResourceManager.GetString("BEACH_5_1_GATEL_NEVER", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1_GATER_LAW {
            get {
                return ResourceManager.GetString("BEACH_5_1_GATER_LAW", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1_INFANTRY_STRONG {
            get {
                return ResourceManager.GetString("BEACH_5_1_INFANTRY_STRONG", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1_UNIT_BLOODBATH {
            get {
                return ResourceManager.GetString("BEACH_5_1_UNIT_BLOODBATH", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1_UNIT_FIGHT {
            get {
                return ResourceManager.GetString("BEACH_5_1_UNIT_FIGHT", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1_UNIT_GETHIM {
            get {
                return ResourceManager.GetString("BEACH_5_1_UNIT_GETHIM", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1_UNIT_OHBOY {
            get {
                return ResourceManager.GetString("BEACH_5_1_UNIT_OHBOY", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1_UNIT_PAYBACK {
            get {
                return ResourceManager.GetString("BEACH_5_1_UNIT_PAYBACK", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1C_GATEL_SOTD {
            get {
                return ResourceManager.GetString("BEACH_5_1C_GATEL_SOTD", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1SCNA_HERO_2 {
            get {
                return ResourceManager.GetString("BEACH_5_1SCNA_HERO_2", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1SCNA_HERO_6 {
            get {
                return ResourceManager.GetString("BEACH_5_1SCNA_HERO_6", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1SCNA_INFANTRY_3 {
            get {
                return ResourceManager.GetString("BEACH_5_1SCNA_INFANTRY_3", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1SCNA_KUROKAWA_1 {
            get {
                return ResourceManager.GetString("BEACH_5_1SCNA_KUROKAWA_1", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1SCNA_KUROKAWA_4 {
            get {
                return ResourceManager.GetString("BEACH_5_1SCNA_KUROKAWA_4", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1SCNA_KUROKAWA_5 {
            get {
                return ResourceManager.GetString("BEACH_5_1SCNA_KUROKAWA_5", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1SCNB_HERO_3 {
            get {
                return ResourceManager.GetString("BEACH_5_1SCNB_HERO_3", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1SCNB_KUROKAWA_1 {
            get {
                return ResourceManager.GetString("BEACH_5_1SCNB_KUROKAWA_1", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1SCNB_KUROKAWA_2 {
            get {
                return ResourceManager.GetString("BEACH_5_1SCNB_KUROKAWA_2", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1SCNB_KUROKAWA_4 {
            get {
                return ResourceManager.GetString("BEACH_5_1SCNB_KUROKAWA_4", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1SCNB_KUROKAWA_5 {
            get {
                return ResourceManager.GetString("BEACH_5_1SCNB_KUROKAWA_5", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1SCNC_HERO_1 {
            get {
                return ResourceManager.GetString("BEACH_5_1SCNC_HERO_1", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1SCNC_HERO_3 {
            get {
                return ResourceManager.GetString("BEACH_5_1SCNC_HERO_3", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1SCNC_KUROKAWA_2 {
            get {
                return ResourceManager.GetString("BEACH_5_1SCNC_KUROKAWA_2", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1SCND_CAVALRY_1 {
            get {
                return ResourceManager.GetString("BEACH_5_1SCND_CAVALRY_1", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1SCND_CAVALRY_3 {
            get {
                return ResourceManager.GetString("BEACH_5_1SCND_CAVALRY_3", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1SCND_CAVALRY_4 {
            get {
                return ResourceManager.GetString("BEACH_5_1SCND_CAVALRY_4", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1SCND_CAVALRY_5 {
            get {
                return ResourceManager.GetString("BEACH_5_1SCND_CAVALRY_5", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1SCND_HERO_2 {
            get {
                return ResourceManager.GetString("BEACH_5_1SCND_HERO_2", resourceCulture);
            }
        }
        
        internal static string BEACH_5_1SCND_HERO_6 {
            get {
                return ResourceManager.GetString("BEACH_5_1SCND_HERO_6", resourceCulture);
            }
        }
        
        internal static string BEACH_5_2_KUROKAWA_RETREAT {
            get {
                return ResourceManager.GetString("BEACH_5_2_KUROKAWA_RETREAT", resourceCulture);
            }
        }
        
        internal static string BEACH_5_2_UNIT_AWE {
            get {
                return ResourceManager.GetString("BEACH_5_2_UNIT_AWE", resourceCulture);
            }
        }
        
        internal static string BEACH_5_2_UNIT_JOIN {
            get {
                return ResourceManager.GetString("BEACH_5_2_UNIT_JOIN", resourceCulture);
            }
        }
        
        internal static string BEACH_5_2_UNIT_ROCK {
            get {
                return ResourceManager.GetString("BEACH_5_2_UNIT_ROCK", resourceCulture);
            }
        }
        
        internal static string BEACH_5_2_UNIT_WOW {
            get {
                return ResourceManager.GetString("BEACH_5_2_UNIT_WOW", resourceCulture);
            }
        }
        
        internal static string BEACH_5_2B_GATEL_1 {
            get {
                return ResourceManager.GetString("BEACH_5_2B_GATEL_1", resourceCulture);
            }
        }
        
        internal static string BEACH_5_2B_GATEL_3 {
            get {
                return ResourceManager.GetString("BEACH_5_2B_GATEL_3", resourceCulture);
            }
        }
        
        internal static string BEACH_5_2B_GATER_2 {
            get {
                return ResourceManager.GetString("BEACH_5_2B_GATER_2", resourceCulture);
            }
        }
        
        internal static string BEACH_5_2B_GATER_4 {
            get {
                return ResourceManager.GetString("BEACH_5_2B_GATER_4", resourceCulture);
            }
        }
        
        internal static string BEACH_5_2SCNASWORD1_HERO_1 {
            get {
                return ResourceManager.GetString("BEACH_5_2SCNASWORD1_HERO_1", resourceCulture);
            }
        }
        
        internal static string BEACH_5_2SCNASWORD2_HERO_2 {
            get {
                return ResourceManager.GetString("BEACH_5_2SCNASWORD2_HERO_2", resourceCulture);
            }
        }
        
        internal static string BEACH_5_2SCNASWORD3_UNIT_1 {
            get {
                return ResourceManager.GetString("BEACH_5_2SCNASWORD3_UNIT_1", resourceCulture);
            }
        }
        
        internal static string BEACH_5_2SCND_HERO_1 {
            get {
                return ResourceManager.GetString("BEACH_5_2SCND_HERO_1", resourceCulture);
            }
        }
        
        internal static string BEACH_5_2SCND_HERO_2 {
            get {
                return ResourceManager.GetString("BEACH_5_2SCND_HERO_2", resourceCulture);
            }
        }
        
        internal static string CREDITS {
            get {
                return ResourceManager.GetString("CREDITS", resourceCulture);
            }
        }
        
        internal static string CREDITS_TITLE {
            get {
                return ResourceManager.GetString("CREDITS_TITLE", resourceCulture);
            }
        }
        
        internal static string CUTSCENE_INTRO3 {
            get {
                return ResourceManager.GetString("CUTSCENE_INTRO3", resourceCulture);
            }
        }
        
        internal static string CUTSCENE_INTRO4 {
            get {
                return ResourceManager.GetString("CUTSCENE_INTRO4", resourceCulture);
            }
        }
        
        internal static string CUTSCENE_INTRO5 {
            get {
                return ResourceManager.GetString("CUTSCENE_INTRO5", resourceCulture);
            }
        }
        
        internal static string CUTSCENE_INTRO6 {
            get {
                return ResourceManager.GetString("CUTSCENE_INTRO6", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME1 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME1", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME10 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME10", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME11 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME11", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME12 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME12", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME13 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME13", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME14 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME14", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME15 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME15", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME16 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME16", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME17 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME17", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME18 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME18", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME19 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME19", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME2 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME2", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME20 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME20", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME21 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME21", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME22 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME22", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME23 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME23", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME24 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME24", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME25 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME25", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME26 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME26", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME27 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME27", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME3 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME3", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME4 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME4", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME5 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME5", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME6 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME6", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME7 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME7", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME8 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME8", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_NAME9 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_NAME9", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_SIGNIN {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_SIGNIN", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT1 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT1", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT10 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT10", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT11 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT11", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT12 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT12", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT13 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT13", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT14 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT14", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT15 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT15", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT16 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT16", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT17 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT17", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT18 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT18", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT19 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT19", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT2 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT2", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT20 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT20", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT21 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT21", resourceCulture);
            }
        }
    }
}
