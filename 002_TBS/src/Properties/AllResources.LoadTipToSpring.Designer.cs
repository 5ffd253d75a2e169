namespace TBS.Properties {
    internal partial class AllResources {
        
        internal static string LOADTIP_FOX_2 {
            get {
                return ResourceManager.GetString("LOADTIP_FOX_2", resourceCulture);
            }
        }

        internal static string LOADTIP_FOX_3 {
            get {
                return ResourceManager.GetString("LOADTIP_FOX_3", resourceCulture);
            }
        }

        internal static string LOADTIP_HUMOR_1 {
            get {
                return ResourceManager.GetString("LOADTIP_HUMOR_1", resourceCulture);
            }
        }

        internal static string LOADTIP_MP_1 {
            get {
                return ResourceManager.GetString("LOADTIP_MP_1", resourceCulture);
            }
        }

        internal static string LOADTIP_MP_2 {
            get {
                return ResourceManager.GetString("LOADTIP_MP_2", resourceCulture);
            }
        }

        internal static string LOADTIP_MP_3 {
            get {
                return ResourceManager.GetString("LOADTIP_MP_3", resourceCulture);
            }
        }

        internal static string LOADTIP_MP_4 {
            get {
                return ResourceManager.GetString("LOADTIP_MP_4", resourceCulture);
            }
        }

        internal static string LOADTIP_PC_1 {
            get {
                return ResourceManager.GetString("LOADTIP_PC_1", resourceCulture);
            }
        }

        internal static string LOADTIP_PHONE_1 {
            get {
                return ResourceManager.GetString("LOADTIP_PHONE_1", resourceCulture);
            }
        }

        internal static string LOADTIP_PHONE_2 {
            get {
                return ResourceManager.GetString("LOADTIP_PHONE_2", resourceCulture);
            }
        }

        internal static string LOADTIP_PHONE_3 {
            get {
                return ResourceManager.GetString("LOADTIP_PHONE_3", resourceCulture);
            }
        }

        internal static string LOADTIP_SAL_1 {
            get {
                return ResourceManager.GetString("LOADTIP_SAL_1", resourceCulture);
            }
        }

        internal static string LOADTIP_SAL_2 {
            get {
                return ResourceManager.GetString("LOADTIP_SAL_2", resourceCulture);
            }
        }

        internal static string LOADTIP_SAL_3 {
            get {
                return ResourceManager.GetString("LOADTIP_SAL_3", resourceCulture);
            }
        }

        internal static string LOADTIP_TANUKI_1 {
            get {
                return ResourceManager.GetString("LOADTIP_TANUKI_1", resourceCulture);
            }
        }

        internal static string LOADTIP_TANUKI_2 {
            get {
                return ResourceManager.GetString("LOADTIP_TANUKI_2", resourceCulture);
            }
        }

        internal static string LOADTIP_TANUKI_3 {
            get {
                return ResourceManager.GetString("LOADTIP_TANUKI_3", resourceCulture);
            }
        }

        internal static string LOADTIP_TANUKI_4 {
            get {
                return ResourceManager.GetString("LOADTIP_TANUKI_4", resourceCulture);
            }
        }

        internal static string LOADTIP_TRYCASUAL {
            get {
                return ResourceManager.GetString("LOADTIP_TRYCASUAL", resourceCulture);
            }
        }

        internal static string LOADTIP_TRYCASUAL_2 {
            get {
                return ResourceManager.GetString("LOADTIP_TRYCASUAL_2", resourceCulture);
            }
        }

        internal static string LOADTIP_VERSUS_1 {
            get {
                return ResourceManager.GetString("LOADTIP_VERSUS_1", resourceCulture);
            }
        }

        internal static string LOADTIP_VERSUS_2 {
            get {
                return ResourceManager.GetString("LOADTIP_VERSUS_2", resourceCulture);
            }
        }

        internal static string LOADTIP_VERSUS_3 {
            get {
                return ResourceManager.GetString("LOADTIP_VERSUS_3", resourceCulture);
            }
        }

        internal static string LOADTIP_XBOX_1 {
            get {
                return ResourceManager.GetString("LOADTIP_XBOX_1", resourceCulture);
            }
        }

        internal static string MAP_MP2_BEACH1 {
            get {
                return ResourceManager.GetString("MAP_MP2_BEACH1", resourceCulture);
            }
        }

        internal static string MAP_MP2_FALL2 {
            get {
                return ResourceManager.GetString("MAP_MP2_FALL2", resourceCulture);
            }
        }

        internal static string MAP_MP2_FALL3 {
            get {
                return ResourceManager.GetString("MAP_MP2_FALL3", resourceCulture);
            }
        }

        internal static string MAP_MP2_FALL4 {
            get {
                return ResourceManager.GetString("MAP_MP2_FALL4", resourceCulture);
            }
        }

        internal static string MAP_MP2_FALL5 {
            get {
                return ResourceManager.GetString("MAP_MP2_FALL5", resourceCulture);
            }
        }
        
        internal static string MAP_MP2_SPRING1 {
            get {
                return ResourceManager.GetString("MAP_MP2_SPRING1", resourceCulture);
            }
        }

        internal static string MAP_MP2_SPRING2 {
            get {
                return ResourceManager.GetString("MAP_MP2_SPRING2", resourceCulture);
            }
        }

        internal static string MAP_MP2_SPRING3 {
            get {
                return ResourceManager.GetString("MAP_MP2_SPRING3", resourceCulture);
            }
        }

        internal static string MAP_MP2_SPRING5 {
            get {
                return ResourceManager.GetString("MAP_MP2_SPRING5", resourceCulture);
            }
        }

        internal static string MAP_MP2_SUMMER1 {
            get {
                return ResourceManager.GetString("MAP_MP2_SUMMER1", resourceCulture);
            }
        }

        internal static string MAP_MP2_SUMMER2 {
            get {
                return ResourceManager.GetString("MAP_MP2_SUMMER2", resourceCulture);
            }
        }

        internal static string MAP_MP2_SUMMER3 {
            get {
                return ResourceManager.GetString("MAP_MP2_SUMMER3", resourceCulture);
            }
        }

        internal static string MAP_MP2_SUMMER5 {
            get {
                return ResourceManager.GetString("MAP_MP2_SUMMER5", resourceCulture);
            }
        }

        internal static string MAP_MP2_WINTER1 {
            get {
                return ResourceManager.GetString("MAP_MP2_WINTER1", resourceCulture);
            }
        }

        internal static string MAP_MP2_WINTER2 {
            get {
                return ResourceManager.GetString("MAP_MP2_WINTER2", resourceCulture);
            }
        }

        internal static string MAP_MP2_WINTER5 {
            get {
                return ResourceManager.GetString("MAP_MP2_WINTER5", resourceCulture);
            }
        }

        internal static string MAP_MP3_BEACH1 {
            get {
                return ResourceManager.GetString("MAP_MP3_BEACH1", resourceCulture);
            }
        }

        internal static string MAP_MP3_FALL1 {
            get {
                return ResourceManager.GetString("MAP_MP3_FALL1", resourceCulture);
            }
        }

        internal static string MAP_MP3_FALL2 {
            get {
                return ResourceManager.GetString("MAP_MP3_FALL2", resourceCulture);
            }
        }

        internal static string MAP_MP3_SPRING2 {
            get {
                return ResourceManager.GetString("MAP_MP3_SPRING2", resourceCulture);
            }
        }

        internal static string MAP_MP3_SUMMER1 {
            get {
                return ResourceManager.GetString("MAP_MP3_SUMMER1", resourceCulture);
            }
        }

        internal static string MAP_MP3_SUMMER2 {
            get {
                return ResourceManager.GetString("MAP_MP3_SUMMER2", resourceCulture);
            }
        }

        internal static string MAP_MP3_WINTER1 {
            get {
                return ResourceManager.GetString("MAP_MP3_WINTER1", resourceCulture);
            }
        }

        internal static string MAP_MP4_FALL1 {
            get {
                return ResourceManager.GetString("MAP_MP4_FALL1", resourceCulture);
            }
        }

        internal static string MAP_MP4_FALL2 {
            get {
                return ResourceManager.GetString("MAP_MP4_FALL2", resourceCulture);
            }
        }

        internal static string MAP_MP4_SPRING1 {
            get {
                return ResourceManager.GetString("MAP_MP4_SPRING1", resourceCulture);
            }
        }

        internal static string MAP_MP4_SUMMER1 {
            get {
                return ResourceManager.GetString("MAP_MP4_SUMMER1", resourceCulture);
            }
        }

        internal static string MAP_MP4_SUMMER2 {
            get {
                return ResourceManager.GetString("MAP_MP4_SUMMER2", resourceCulture);
            }
        }

        internal static string MAP_MP4_WINTER1 {
            get {
                return ResourceManager.GetString("MAP_MP4_WINTER1", resourceCulture);
            }
        }

        internal static string MAP_TITLE_BEACH1 {
            get {
                return ResourceManager.GetString("MAP_TITLE_BEACH1", resourceCulture);
            }
        }

        internal static string MAP_TITLE_BEACH2 {
            get {
                return ResourceManager.GetString("MAP_TITLE_BEACH2", resourceCulture);
            }
        }

        internal static string MAP_TITLE_BEACH3 {
            get {
                return ResourceManager.GetString("MAP_TITLE_BEACH3", resourceCulture);
            }
        }

        internal static string MAP_TITLE_BEACH5 {
            get {
                return ResourceManager.GetString("MAP_TITLE_BEACH5", resourceCulture);
            }
        }

        internal static string MAP_TITLE_FALL1 {
            get {
                return ResourceManager.GetString("MAP_TITLE_FALL1", resourceCulture);
            }
        }

        internal static string MAP_TITLE_FALL2 {
            get {
                return ResourceManager.GetString("MAP_TITLE_FALL2", resourceCulture);
            }
        }

        internal static string MAP_TITLE_FALL3 {
            get {
                return ResourceManager.GetString("MAP_TITLE_FALL3", resourceCulture);
            }
        }

        internal static string MAP_TITLE_FALL4 {
            get {
                return ResourceManager.GetString("MAP_TITLE_FALL4", resourceCulture);
            }
        }

        internal static string MAP_TITLE_ISLAND1 {
            get {
                return ResourceManager.GetString("MAP_TITLE_ISLAND1", resourceCulture);
            }
        }

        internal static string MAP_TITLE_ISLAND2 {
            get {
                return ResourceManager.GetString("MAP_TITLE_ISLAND2", resourceCulture);
            }
        }

        internal static string MAP_TITLE_ISLAND3 {
            get {
                return ResourceManager.GetString("MAP_TITLE_ISLAND3", resourceCulture);
            }
        }

        internal static string MAP_TITLE_ISLAND4 {
            get {
                return ResourceManager.GetString("MAP_TITLE_ISLAND4", resourceCulture);
            }
        }

        internal static string MAP_TITLE_SPRING1 {
            get {
                return ResourceManager.GetString("MAP_TITLE_SPRING1", resourceCulture);
            }
        }

        internal static string MAP_TITLE_SPRING2 {
            get {
                return ResourceManager.GetString("MAP_TITLE_SPRING2", resourceCulture);
            }
        }

        internal static string MAP_TITLE_SPRING3 {
            get {
                return ResourceManager.GetString("MAP_TITLE_SPRING3", resourceCulture);
            }
        }

        internal static string MAP_TITLE_SPRING4 {
            get {
                return ResourceManager.GetString("MAP_TITLE_SPRING4", resourceCulture);
            }
        }

        internal static string MAP_TITLE_SUMMER1 {
            get {
                return ResourceManager.GetString("MAP_TITLE_SUMMER1", resourceCulture);
            }
        }

        internal static string MAP_TITLE_SUMMER2 {
            get {
                return ResourceManager.GetString("MAP_TITLE_SUMMER2", resourceCulture);
            }
        }

        internal static string MAP_TITLE_SUMMER3 {
            get {
                return ResourceManager.GetString("MAP_TITLE_SUMMER3", resourceCulture);
            }
        }

        internal static string MAP_TITLE_SUMMER4 {
            get {
                return ResourceManager.GetString("MAP_TITLE_SUMMER4", resourceCulture);
            }
        }

        internal static string MAP_TITLE_WINTER1 {
            get {
                return ResourceManager.GetString("MAP_TITLE_WINTER1", resourceCulture);
            }
        }

        internal static string MAP_TITLE_WINTER2 {
            get {
                return ResourceManager.GetString("MAP_TITLE_WINTER2", resourceCulture);
            }
        }

        internal static string MAP_TITLE_WINTER3 {
            get {
                return ResourceManager.GetString("MAP_TITLE_WINTER3", resourceCulture);
            }
        }

        internal static string MAP_TITLE_WINTER4 {
            get {
                return ResourceManager.GetString("MAP_TITLE_WINTER4", resourceCulture);
            }
        }
        
        internal static string MISSION_ARROW {
            get {
                return ResourceManager.GetString("MISSION_ARROW", resourceCulture);
            }
        }

        internal static string MISSION_BRIDGE {
            get {
                return ResourceManager.GetString("MISSION_BRIDGE", resourceCulture);
            }
        }

        internal static string MISSION_KILLALL {
            get {
                return ResourceManager.GetString("MISSION_KILLALL", resourceCulture);
            }
        }

        internal static string MISSION_KILLGENERAL {
            get {
                return ResourceManager.GetString("MISSION_KILLGENERAL", resourceCulture);
            }
        }

        internal static string MISSION_SHRINE {
            get {
                return ResourceManager.GetString("MISSION_SHRINE", resourceCulture);
            }
        }

        internal static string SAVEDEVICE_CANCELSELECT {
            get {
                return ResourceManager.GetString("SAVEDEVICE_CANCELSELECT", resourceCulture);
            }
        }

        internal static string SAVEDEVICE_DISCONNECTRESELECT {
            get {
                return ResourceManager.GetString("SAVEDEVICE_DISCONNECTRESELECT", resourceCulture);
            }
        }

        internal static string SAVEDEVICE_NO {
            get {
                return ResourceManager.GetString("SAVEDEVICE_NO", resourceCulture);
            }
        }

        internal static string SAVEDEVICE_OK {
            get {
                return ResourceManager.GetString("SAVEDEVICE_OK", resourceCulture);
            }
        }

        internal static string SAVEDEVICE_PROMPTFORCANCEL {
            get {
                return ResourceManager.GetString("SAVEDEVICE_PROMPTFORCANCEL", resourceCulture);
            }
        }

        internal static string SAVEDEVICE_REQUIRED {
            get {
                return ResourceManager.GetString("SAVEDEVICE_REQUIRED", resourceCulture);
            }
        }

        internal static string SAVEDEVICE_YES {
            get {
                return ResourceManager.GetString("SAVEDEVICE_YES", resourceCulture);
            }
        }

        internal static string SPRING_1_1_ALLY_TWOSWORDREMINDER {
            get {
                return ResourceManager.GetString("SPRING_1_1_ALLY_TWOSWORDREMINDER", resourceCulture);
            }
        }

        internal static string SPRING_1_1_BLUEFOX_BUSINESS {
            get {
                return ResourceManager.GetString("SPRING_1_1_BLUEFOX_BUSINESS", resourceCulture);
            }
        }

        internal static string SPRING_1_1_BLUEFOX_INTRO {
            get {
                return ResourceManager.GetString("SPRING_1_1_BLUEFOX_INTRO", resourceCulture);
            }
        }

        internal static string SPRING_1_1_CAV1_SHRINE {
            get {
                return ResourceManager.GetString("SPRING_1_1_CAV1_SHRINE", resourceCulture);
            }
        }

        internal static string SPRING_1_1_ENEMY1_OH {
            get {
                return ResourceManager.GetString("SPRING_1_1_ENEMY1_OH", resourceCulture);
            }
        }

        internal static string SPRING_1_1_ENEMY2_KICK {
            get {
                return ResourceManager.GetString("SPRING_1_1_ENEMY2_KICK", resourceCulture);
            }
        }

        internal static string SPRING_1_1_FOX_HEAL {
            get {
                return ResourceManager.GetString("SPRING_1_1_FOX_HEAL", resourceCulture);
            }
        }

        internal static string SPRING_1_1_FOX_JEALOUS {
            get {
                return ResourceManager.GetString("SPRING_1_1_FOX_JEALOUS", resourceCulture);
            }
        }

        internal static string SPRING_1_1_FOX_MEET {
            get {
                return ResourceManager.GetString("SPRING_1_1_FOX_MEET", resourceCulture);
            }
        }

        internal static string SPRING_1_1_FOX_OFCOURSE {
            get {
                return ResourceManager.GetString("SPRING_1_1_FOX_OFCOURSE", resourceCulture);
            }
        }

        internal static string SPRING_1_1_FOX_SAKURA {
            get {
                return ResourceManager.GetString("SPRING_1_1_FOX_SAKURA", resourceCulture);
            }
        }

        internal static string SPRING_1_1_HERO_DISMISS {
            get {
                return ResourceManager.GetString("SPRING_1_1_HERO_DISMISS", resourceCulture);
            }
        }

        internal static string SPRING_1_1_HERO_LUCK {
            get {
                return ResourceManager.GetString("SPRING_1_1_HERO_LUCK", resourceCulture);
            }
        }

        internal static string SPRING_1_1_HERO_MOVE {
            get {
                return ResourceManager.GetString("SPRING_1_1_HERO_MOVE", resourceCulture);
            }
        }

        internal static string SPRING_1_1_HERO_TWOSWORDREMINDER {
            get {
                return ResourceManager.GetString("SPRING_1_1_HERO_TWOSWORDREMINDER", resourceCulture);
            }
        }

        internal static string SPRING_1_1_INF1_TEASE {
            get {
                return ResourceManager.GetString("SPRING_1_1_INF1_TEASE", resourceCulture);
            }
        }

        internal static string SPRING_1_1SCNA_ENEMY1_1 {
            get {
                return ResourceManager.GetString("SPRING_1_1SCNA_ENEMY1_1", resourceCulture);
            }
        }

        internal static string SPRING_1_1SCNA_ENEMY1_3 {
            get {
                return ResourceManager.GetString("SPRING_1_1SCNA_ENEMY1_3", resourceCulture);
            }
        }

        internal static string SPRING_1_1SCNA_ENEMY1_5 {
            get {
                return ResourceManager.GetString("SPRING_1_1SCNA_ENEMY1_5", resourceCulture);
            }
        }

        internal static string SPRING_1_1SCNA_ENEMY2_2 {
            get {
                return ResourceManager.GetString("SPRING_1_1SCNA_ENEMY2_2", resourceCulture);
            }
        }

        internal static string SPRING_1_1SCNA_ENEMY2_4 {
            get {
                return ResourceManager.GetString("SPRING_1_1SCNA_ENEMY2_4", resourceCulture);
            }
        }

        internal static string SPRING_1_1SCNB_HERO_3 {
            get {
                return ResourceManager.GetString("SPRING_1_1SCNB_HERO_3", resourceCulture);
            }
        }

        internal static string SPRING_1_1SCNB_HERO_8 {
            get {
                return ResourceManager.GetString("SPRING_1_1SCNB_HERO_8", resourceCulture);
            }
        }

        internal static string SPRING_1_1SCNB_SPIRIT_1 {
            get {
                return ResourceManager.GetString("SPRING_1_1SCNB_SPIRIT_1", resourceCulture);
            }
        }

        internal static string SPRING_1_1SCNB_SPIRIT_2 {
            get {
                return ResourceManager.GetString("SPRING_1_1SCNB_SPIRIT_2", resourceCulture);
            }
        }

        internal static string SPRING_1_1SCNB_SPIRIT_4 {
            get {
                return ResourceManager.GetString("SPRING_1_1SCNB_SPIRIT_4", resourceCulture);
            }
        }

        internal static string SPRING_1_1SCNB_SPIRIT_5 {
            get {
                return ResourceManager.GetString("SPRING_1_1SCNB_SPIRIT_5", resourceCulture);
            }
        }

        internal static string SPRING_1_1SCNB_SPIRIT_6 {
            get {
                return ResourceManager.GetString("SPRING_1_1SCNB_SPIRIT_6", resourceCulture);
            }
        }

        internal static string SPRING_1_1SCNB_SPIRIT_7 {
            get {
                return ResourceManager.GetString("SPRING_1_1SCNB_SPIRIT_7", resourceCulture);
            }
        }

        internal static string SPRING_1_1SCNB_SPIRIT_9 {
            get {
                return ResourceManager.GetString("SPRING_1_1SCNB_SPIRIT_9", resourceCulture);
            }
        }

        internal static string SPRING_1_1SCND_SPRINGGENERAL_1 {
            get {
                return ResourceManager.GetString("SPRING_1_1SCND_SPRINGGENERAL_1", resourceCulture);
            }
        }

        internal static string SPRING_1_1SCND_SPRINGGENERAL_2 {
            get {
                return ResourceManager.GetString("SPRING_1_1SCND_SPRINGGENERAL_2", resourceCulture);
            }
        }

        internal static string SPRING_1_2_ANY_HOW {
            get {
                return ResourceManager.GetString("SPRING_1_2_ANY_HOW", resourceCulture);
            }
        }

        internal static string SPRING_1_2_HERO_BONES {
            get {
                return ResourceManager.GetString("SPRING_1_2_HERO_BONES", resourceCulture);
            }
        }

        internal static string SPRING_1_2_HERO_ME {
            get {
                return ResourceManager.GetString("SPRING_1_2_HERO_ME", resourceCulture);
            }
        }

        internal static string SPRING_1_2SCNA_SPRINGGENERAL_1 {
            get {
                return ResourceManager.GetString("SPRING_1_2SCNA_SPRINGGENERAL_1", resourceCulture);
            }
        }

        internal static string SPRING_1_2SCNA_SPRINGGENERAL_2 {
            get {
                return ResourceManager.GetString("SPRING_1_2SCNA_SPRINGGENERAL_2", resourceCulture);
            }
        }

        internal static string SPRING_1_2SCNB_HERO_1 {
            get {
                return ResourceManager.GetString("SPRING_1_2SCNB_HERO_1", resourceCulture);
            }
        }

        internal static string SPRING_1_2SCNB_HERO_3 {
            get {
                return ResourceManager.GetString("SPRING_1_2SCNB_HERO_3", resourceCulture);
            }
        }

        internal static string SPRING_1_2SCNB_SPRINGGENERAL_2 {
            get {
                return ResourceManager.GetString("SPRING_1_2SCNB_SPRINGGENERAL_2", resourceCulture);
            }
        }

        internal static string SPRING_1_2SCNB_SPRINGGENERAL_4 {
            get {
                return ResourceManager.GetString("SPRING_1_2SCNB_SPRINGGENERAL_4", resourceCulture);
            }
        }

        internal static string SPRING_1_2SCNC_HERO_2 {
            get {
                return ResourceManager.GetString("SPRING_1_2SCNC_HERO_2", resourceCulture);
            }
        }

        internal static string SPRING_1_2SCNC_SPIRIT_1 {
            get {
                return ResourceManager.GetString("SPRING_1_2SCNC_SPIRIT_1", resourceCulture);
            }
        }

        internal static string SPRING_1_2SCNC_SPIRIT_3 {
            get {
                return ResourceManager.GetString("SPRING_1_2SCNC_SPIRIT_3", resourceCulture);
            }
        }

        internal static string SPRING_1_2SCNC_SPIRIT_4 {
            get {
                return ResourceManager.GetString("SPRING_1_2SCNC_SPIRIT_4", resourceCulture);
            }
        }

        internal static string SPRING_2_0_ATTACKER_THORNS {
            get {
                return ResourceManager.GetString("SPRING_2_0_ATTACKER_THORNS", resourceCulture);
            }
        }

        internal static string SPRING_2_0_DAMAGED_OK {
            get {
                return ResourceManager.GetString("SPRING_2_0_DAMAGED_OK", resourceCulture);
            }
        }

        internal static string SPRING_2_0_DAMAGED_OUCH {
            get {
                return ResourceManager.GetString("SPRING_2_0_DAMAGED_OUCH", resourceCulture);
            }
        }

        internal static string SPRING_2_0_DAMAGED_THORNS {
            get {
                return ResourceManager.GetString("SPRING_2_0_DAMAGED_THORNS", resourceCulture);
            }
        }

        internal static string SPRING_2_0_HERO_MANUP {
            get {
                return ResourceManager.GetString("SPRING_2_0_HERO_MANUP", resourceCulture);
            }
        }

        internal static string SPRING_2_0_HEROQUIP_1 {
            get {
                return ResourceManager.GetString("SPRING_2_0_HEROQUIP_1", resourceCulture);
            }
        }

        internal static string SPRING_2_0_HEROQUIP_2 {
            get {
                return ResourceManager.GetString("SPRING_2_0_HEROQUIP_2", resourceCulture);
            }
        }

        internal static string SPRING_2_0_HEROQUIP_3 {
            get {
                return ResourceManager.GetString("SPRING_2_0_HEROQUIP_3", resourceCulture);
            }
        }

        internal static string SPRING_2_0_HEROQUIP_4 {
            get {
                return ResourceManager.GetString("SPRING_2_0_HEROQUIP_4", resourceCulture);
            }
        }

        internal static string SPRING_2_0_HEROQUIP_5 {
            get {
                return ResourceManager.GetString("SPRING_2_0_HEROQUIP_5", resourceCulture);
            }
        }

        internal static string SPRING_2_0_HEROQUIP_6 {
            get {
                return ResourceManager.GetString("SPRING_2_0_HEROQUIP_6", resourceCulture);
            }
        }

        internal static string SPRING_2_0_HEROQUIP_7 {
            get {
                return ResourceManager.GetString("SPRING_2_0_HEROQUIP_7", resourceCulture);
            }
        }

        internal static string SPRING_2_0_RECRUITQUIP_1 {
            get {
                return ResourceManager.GetString("SPRING_2_0_RECRUITQUIP_1", resourceCulture);
            }
        }

        internal static string SPRING_2_0_RECRUITQUIP_10 {
            get {
                return ResourceManager.GetString("SPRING_2_0_RECRUITQUIP_10", resourceCulture);
            }
        }

        internal static string SPRING_2_0_RECRUITQUIP_2 {
            get {
                return ResourceManager.GetString("SPRING_2_0_RECRUITQUIP_2", resourceCulture);
            }
        }

        internal static string SPRING_2_0_RECRUITQUIP_3 {
            get {
                return ResourceManager.GetString("SPRING_2_0_RECRUITQUIP_3", resourceCulture);
            }
        }

        internal static string SPRING_2_0_RECRUITQUIP_4 {
            get {
                return ResourceManager.GetString("SPRING_2_0_RECRUITQUIP_4", resourceCulture);
            }
        }

        internal static string SPRING_2_0_RECRUITQUIP_5 {
            get {
                return ResourceManager.GetString("SPRING_2_0_RECRUITQUIP_5", resourceCulture);
            }
        }

        internal static string SPRING_2_0_RECRUITQUIP_6 {
            get {
                return ResourceManager.GetString("SPRING_2_0_RECRUITQUIP_6", resourceCulture);
            }
        }

        internal static string SPRING_2_0_RECRUITQUIP_7 {
            get {
                return ResourceManager.GetString("SPRING_2_0_RECRUITQUIP_7", resourceCulture);
            }
        }

        internal static string SPRING_2_0_RECRUITQUIP_8 {
            get {
                return ResourceManager.GetString("SPRING_2_0_RECRUITQUIP_8", resourceCulture);
            }
        }

        internal static string SPRING_2_0_RECRUITQUIP_9 {
            get {
                return ResourceManager.GetString("SPRING_2_0_RECRUITQUIP_9", resourceCulture);
            }
        }

        internal static string SPRING_2_1_ARCHER_EASY {
            get {
                return ResourceManager.GetString("SPRING_2_1_ARCHER_EASY", resourceCulture);
            }
        }

        internal static string SPRING_2_1_CAV_RESURRECT {
            get {
                return ResourceManager.GetString("SPRING_2_1_CAV_RESURRECT", resourceCulture);
            }
        }

        internal static string SPRING_2_1_ENEMYINF_SHUTUP {
            get {
                return ResourceManager.GetString("SPRING_2_1_ENEMYINF_SHUTUP", resourceCulture);
            }
        }

        internal static string SPRING_2_1_HERO_BRIDGE {
            get {
                return ResourceManager.GetString("SPRING_2_1_HERO_BRIDGE", resourceCulture);
            }
        }

        internal static string SPRING_2_1_HERO_GIVEUP {
            get {
                return ResourceManager.GetString("SPRING_2_1_HERO_GIVEUP", resourceCulture);
            }
        }

        internal static string SPRING_2_2_ARCHER_HEAR {
            get {
                return ResourceManager.GetString("SPRING_2_2_ARCHER_HEAR", resourceCulture);
            }
        }

        internal static string SPRING_2_2_ARCHER_LIKES {
            get {
                return ResourceManager.GetString("SPRING_2_2_ARCHER_LIKES", resourceCulture);
            }
        }

        internal static string SPRING_2_2_CAV_MOVE {
            get {
                return ResourceManager.GetString("SPRING_2_2_CAV_MOVE", resourceCulture);
            }
        }

        internal static string SPRING_2_2_ENEMYINF_BONES {
            get {
                return ResourceManager.GetString("SPRING_2_2_ENEMYINF_BONES", resourceCulture);
            }
        }

        internal static string SPRING_2_2_ENEMYINF_STAYAWAY {
            get {
                return ResourceManager.GetString("SPRING_2_2_ENEMYINF_STAYAWAY", resourceCulture);
            }
        }

        internal static string SPRING_2_2_ENEMYINF_THREAT {
            get {
                return ResourceManager.GetString("SPRING_2_2_ENEMYINF_THREAT", resourceCulture);
            }
        }

        internal static string SPRING_2_2_HERO_UM {
            get {
                return ResourceManager.GetString("SPRING_2_2_HERO_UM", resourceCulture);
            }
        }

        internal static string SPRING_2_3_HERO_MORE {
            get {
                return ResourceManager.GetString("SPRING_2_3_HERO_MORE", resourceCulture);
            }
        }

        internal static string SPRING_2_4_ENEMYARCH_ATTACK {
            get {
                return ResourceManager.GetString("SPRING_2_4_ENEMYARCH_ATTACK", resourceCulture);
            }
        }

        internal static string SPRING_2_5_HERO_SUCCESS {
            get {
                return ResourceManager.GetString("SPRING_2_5_HERO_SUCCESS", resourceCulture);
            }
        }

        internal static string SPRING_3_1_ARC_GODDESS {
            get {
                return ResourceManager.GetString("SPRING_3_1_ARC_GODDESS", resourceCulture);
            }
        }

        internal static string SPRING_3_1_CAV_GATES {
            get {
                return ResourceManager.GetString("SPRING_3_1_CAV_GATES", resourceCulture);
            }
        }

        internal static string SPRING_3_1_HERO_ANSWERS {
            get {
                return ResourceManager.GetString("SPRING_3_1_HERO_ANSWERS", resourceCulture);
            }
        }

        internal static string SPRING_3_1_HERO_ATTACK2 {
            get {
                return ResourceManager.GetString("SPRING_3_1_HERO_ATTACK2", resourceCulture);
            }
        }

        internal static string SPRING_3_1_HERO_HI {
            get {
                return ResourceManager.GetString("SPRING_3_1_HERO_HI", resourceCulture);
            }
        }

        internal static string SPRING_3_1_HERO_NONSENSE {
            get {
                return ResourceManager.GetString("SPRING_3_1_HERO_NONSENSE", resourceCulture);
            }
        }

        internal static string SPRING_3_1_HERO_SERIOUS {
            get {
                return ResourceManager.GetString("SPRING_3_1_HERO_SERIOUS", resourceCulture);
            }
        }

        internal static string SPRING_3_1_HERO_SHOGUN {
            get {
                return ResourceManager.GetString("SPRING_3_1_HERO_SHOGUN", resourceCulture);
            }
        }

        internal static string SPRING_3_1_HERO_UM {
            get {
                return ResourceManager.GetString("SPRING_3_1_HERO_UM", resourceCulture);
            }
        }
    }
}
