namespace TBS.Properties {
    internal partial class AllResources {
        
        internal static string DLG_EMBLEMS_TEXT55 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT55", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT56 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT56", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT57 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT57", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT58 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT58", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT59 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT59", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT60 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT60", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT61 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT61", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT62 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT62", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT63 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT63", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT64 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT64", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT65 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT65", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT66 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT66", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_UNEQUIP {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_UNEQUIP", resourceCulture);
            }
        }
        
        internal static string DLG_ENDTURN {
            get {
                return ResourceManager.GetString("DLG_ENDTURN", resourceCulture);
            }
        }
        
        internal static string DLG_ENDTURN_ACTIONS1 {
            get {
                return ResourceManager.GetString("DLG_ENDTURN_ACTIONS1", resourceCulture);
            }
        }
        
        internal static string DLG_ENDTURN_ACTIONS2_PLURAL {
            get {
                return ResourceManager.GetString("DLG_ENDTURN_ACTIONS2_PLURAL", resourceCulture);
            }
        }
        
        internal static string DLG_ENDTURN_ACTIONS2_SINGULAR {
            get {
                return ResourceManager.GetString("DLG_ENDTURN_ACTIONS2_SINGULAR", resourceCulture);
            }
        }
        
        internal static string DLG_ENDTURN_CANCEL {
            get {
                return ResourceManager.GetString("DLG_ENDTURN_CANCEL", resourceCulture);
            }
        }
        
        internal static string DLG_ENDTURN_ORDERS_ALLUSED {
            get {
                return ResourceManager.GetString("DLG_ENDTURN_ORDERS_ALLUSED", resourceCulture);
            }
        }
        
        internal static string DLG_ENDTURN_ORDERS1 {
            get {
                return ResourceManager.GetString("DLG_ENDTURN_ORDERS1", resourceCulture);
            }
        }
        
        internal static string DLG_ENDTURN_ORDERS2_PLURAL {
            get {
                return ResourceManager.GetString("DLG_ENDTURN_ORDERS2_PLURAL", resourceCulture);
            }
        }
        
        internal static string DLG_ENDTURN_ORDERS2_SINGULAR {
            get {
                return ResourceManager.GetString("DLG_ENDTURN_ORDERS2_SINGULAR", resourceCulture);
            }
        }
        
        internal static string DLG_EXITCONFIRM_WIN {
            get {
                return ResourceManager.GetString("DLG_EXITCONFIRM_WIN", resourceCulture);
            }
        }
        
        internal static string DLG_EXITCONFIRM_XBOX {
            get {
                return ResourceManager.GetString("DLG_EXITCONFIRM_XBOX", resourceCulture);
            }
        }
        
        internal static string DLG_EXPERIENCE_GAIN_TITLE {
            get {
                return ResourceManager.GetString("DLG_EXPERIENCE_GAIN_TITLE", resourceCulture);
            }
        }
        
        internal static string DLG_FORGE_CONFIRM {
            get {
                return ResourceManager.GetString("DLG_FORGE_CONFIRM", resourceCulture);
            }
        }
        
        internal static string DLG_FORGE_EMBLEMS {
            get {
                return ResourceManager.GetString("DLG_FORGE_EMBLEMS", resourceCulture);
            }
        }
        
        internal static string DLG_FORGE_HELP {
            get {
                return ResourceManager.GetString("DLG_FORGE_HELP", resourceCulture);
            }
        }
        
        internal static string DLG_FORGE_SELECT_HELP_BRONZE {
            get {
                return ResourceManager.GetString("DLG_FORGE_SELECT_HELP_BRONZE", resourceCulture);
            }
        }
        
        internal static string DLG_FORGE_SELECT_HELP_GOLD {
            get {
                return ResourceManager.GetString("DLG_FORGE_SELECT_HELP_GOLD", resourceCulture);
            }
        }
        
        internal static string DLG_FORGE_SELECT_HELP_NONE {
            get {
                return ResourceManager.GetString("DLG_FORGE_SELECT_HELP_NONE", resourceCulture);
            }
        }
        
        internal static string DLG_FORGE_SELECT_HELP_SILVER {
            get {
                return ResourceManager.GetString("DLG_FORGE_SELECT_HELP_SILVER", resourceCulture);
            }
        }
        
        internal static string DLG_FUSE_CONFIRM {
            get {
                return ResourceManager.GetString("DLG_FUSE_CONFIRM", resourceCulture);
            }
        }
        
        internal static string DLG_FUSE_EMBLEMS {
            get {
                return ResourceManager.GetString("DLG_FUSE_EMBLEMS", resourceCulture);
            }
        }
        
        internal static string DLG_FUSE_HELP {
            get {
                return ResourceManager.GetString("DLG_FUSE_HELP", resourceCulture);
            }
        }
        
        internal static string DLG_FUSE_SELECT_HELP {
            get {
                return ResourceManager.GetString("DLG_FUSE_SELECT_HELP", resourceCulture);
            }
        }
        
        internal static string DLG_FUSE_SELECT_HELP2 {
            get {
                return ResourceManager.GetString("DLG_FUSE_SELECT_HELP2", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_AINAME1 {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_AINAME1", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_AINAME2 {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_AINAME2", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_AINAME3 {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_AINAME3", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_ALLY {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_ALLY", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_ALLYPROMPT {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_ALLYPROMPT", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_ARCHER {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_ARCHER", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_BREAK {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_BREAK", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_CAVALRY {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_CAVALRY", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_CLEANSINGSHRINE {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_CLEANSINGSHRINE", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_CROWMONK {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_CROWMONK", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_CROWSHRINE {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_CROWSHRINE", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_DEADLYALLIANCEBREAK {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_DEADLYALLIANCEBREAK", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_DEADLYALLIANCEFORM {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_DEADLYALLIANCEFORM", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_FORM {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_FORM", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_FOXMONK {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_FOXMONK", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_FOXSHRINE {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_FOXSHRINE", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_GAMERCARD {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_GAMERCARD", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_INFANTRY {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_INFANTRY", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_MONKSHRINE {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_MONKSHRINE", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_NOTALLIED {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_NOTALLIED", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_SALAMANDERMONK {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_SALAMANDERMONK", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_SALAMANDERSHRINE {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_SALAMANDERSHRINE", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_SUMMONSHRINE {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_SUMMONSHRINE", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_TANUKI {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_TANUKI", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_TANUKISHRINE {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_TANUKISHRINE", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEINFO_TEAMMATE {
            get {
                return ResourceManager.GetString("DLG_GAMEINFO_TEAMMATE", resourceCulture);
            }
        }
        
        internal static string DLG_GAMEOVER_TITLE {
            get {
                return ResourceManager.GetString("DLG_GAMEOVER_TITLE", resourceCulture);
            }
        }
        
        internal static string DLG_GAMERCARD_REP {
            get {
                return ResourceManager.GetString("DLG_GAMERCARD_REP", resourceCulture);
            }
        }
        
        internal static string DLG_GAMERCARD_SCORE {
            get {
                return ResourceManager.GetString("DLG_GAMERCARD_SCORE", resourceCulture);
            }
        }
        
        internal static string DLG_GAMERCARDS_VIEW {
            get {
                return ResourceManager.GetString("DLG_GAMERCARDS_VIEW", resourceCulture);
            }
        }
        
        internal static string DLG_GET_EMBLEM {
            get {
                return ResourceManager.GetString("DLG_GET_EMBLEM", resourceCulture);
            }
        }
        
        internal static string DLG_GET_RARE_EMBLEM {
            get {
                return ResourceManager.GetString("DLG_GET_RARE_EMBLEM", resourceCulture);
            }
        }
        
        internal static string DLG_GPLAY_SIGNIN {
            get {
                return ResourceManager.GetString("DLG_GPLAY_SIGNIN", resourceCulture);
            }
        }
        
        internal static string DLG_GPLAY_SIGNOUT {
            get {
                return ResourceManager.GetString("DLG_GPLAY_SIGNOUT", resourceCulture);
            }
        }
        
        internal static string DLG_H2P1_MOVE {
            get {
                return ResourceManager.GetString("DLG_H2P1_MOVE", resourceCulture);
            }
        }
        
        internal static string DLG_H2P10_SPIRITWALL {
            get {
                return ResourceManager.GetString("DLG_H2P10_SPIRITWALL", resourceCulture);
            }
        }
        
        internal static string DLG_H2P11_RANGEDMELEE {
            get {
                return ResourceManager.GetString("DLG_H2P11_RANGEDMELEE", resourceCulture);
            }
        }
        
        internal static string DLG_H2P12_KNOCKBACK {
            get {
                return ResourceManager.GetString("DLG_H2P12_KNOCKBACK", resourceCulture);
            }
        }
        
        internal static string DLG_H2P2_ATTACK {
            get {
                return ResourceManager.GetString("DLG_H2P2_ATTACK", resourceCulture);
            }
        }
        
        internal static string DLG_H2P3_ORDERS {
            get {
                return ResourceManager.GetString("DLG_H2P3_ORDERS", resourceCulture);
            }
        }
        
        internal static string DLG_H2P4_UNITS {
            get {
                return ResourceManager.GetString("DLG_H2P4_UNITS", resourceCulture);
            }
        }
        
        internal static string DLG_H2P5_FLAGS {
            get {
                return ResourceManager.GetString("DLG_H2P5_FLAGS", resourceCulture);
            }
        }
        
        internal static string DLG_H2P6_HAUNTING {
            get {
                return ResourceManager.GetString("DLG_H2P6_HAUNTING", resourceCulture);
            }
        }
        
        internal static string DLG_H2P7_SKULLS {
            get {
                return ResourceManager.GetString("DLG_H2P7_SKULLS", resourceCulture);
            }
        }
        
        internal static string DLG_H2P8_MONKS {
            get {
                return ResourceManager.GetString("DLG_H2P8_MONKS", resourceCulture);
            }
        }
        
        internal static string DLG_H2P9_GENERAL {
            get {
                return ResourceManager.GetString("DLG_H2P9_GENERAL", resourceCulture);
            }
        }
        
        internal static string DLG_H2PTEXT_ATTACK {
            get {
                return ResourceManager.GetString("DLG_H2PTEXT_ATTACK", resourceCulture);
            }
        }
        
        internal static string DLG_H2PTEXT_FLAGS {
            get {
                return ResourceManager.GetString("DLG_H2PTEXT_FLAGS", resourceCulture);
            }
        }
        
        internal static string DLG_H2PTEXT_GENERAL {
            get {
                return ResourceManager.GetString("DLG_H2PTEXT_GENERAL", resourceCulture);
            }
        }
        
        internal static string DLG_H2PTEXT_HAUNTING {
            get {
                return ResourceManager.GetString("DLG_H2PTEXT_HAUNTING", resourceCulture);
            }
        }
        
        internal static string DLG_H2PTEXT_KNOCKBACK {
            get {
                return ResourceManager.GetString("DLG_H2PTEXT_KNOCKBACK", resourceCulture);
            }
        }
        
        internal static string DLG_H2PTEXT_MONKS {
            get {
                return ResourceManager.GetString("DLG_H2PTEXT_MONKS", resourceCulture);
            }
        }
        
        internal static string DLG_H2PTEXT_MOVEMENT {
            get {
                return ResourceManager.GetString("DLG_H2PTEXT_MOVEMENT", resourceCulture);
            }
        }
        
        internal static string DLG_H2PTEXT_ORDERS {
            get {
                return ResourceManager.GetString("DLG_H2PTEXT_ORDERS", resourceCulture);
            }
        }
        
        internal static string DLG_H2PTEXT_RANGEDMELEE {
            get {
                return ResourceManager.GetString("DLG_H2PTEXT_RANGEDMELEE", resourceCulture);
            }
        }
        
        internal static string DLG_H2PTEXT_SKULLS {
            get {
                return ResourceManager.GetString("DLG_H2PTEXT_SKULLS", resourceCulture);
            }
        }
        
        internal static string DLG_H2PTEXT_SPIRITWALLS {
            get {
                return ResourceManager.GetString("DLG_H2PTEXT_SPIRITWALLS", resourceCulture);
            }
        }
        
        internal static string DLG_H2PTEXT_UNITS_ARC {
            get {
                return ResourceManager.GetString("DLG_H2PTEXT_UNITS_ARC", resourceCulture);
            }
        }
        
        internal static string DLG_H2PTEXT_UNITS_CAV {
            get {
                return ResourceManager.GetString("DLG_H2PTEXT_UNITS_CAV", resourceCulture);
            }
        }
        
        internal static string DLG_H2PTEXT_UNITS_INF {
            get {
                return ResourceManager.GetString("DLG_H2PTEXT_UNITS_INF", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_2PMPWINS {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_2PMPWINS", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_3PMPWINS {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_3PMPWINS", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_4PMPWINS {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_4PMPWINS", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_ALL {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_ALL", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_BESTTIME {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_BESTTIME", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_CHANGE {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_CHANGE", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_CHANGEVIEW {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_CHANGEVIEW", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_COMPLETE {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_COMPLETE", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_COMPLETION {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_COMPLETION", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_FRIENDS {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_FRIENDS", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_GOLDSKULLS {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_GOLDSKULLS", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_LEVELTIME {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_LEVELTIME", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_MONTHLY {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_MONTHLY", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_MPWINCOUNT {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_MPWINCOUNT", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_MYSCORE {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_MYSCORE", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_NOENTRIES {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_NOENTRIES", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_NORMALDIFF_REQ {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_NORMALDIFF_REQ", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_OVERALL {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_OVERALL", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_PLAYER {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_PLAYER", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_PLAYER_GENERIC {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_PLAYER_GENERIC", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_PLAYERINFO {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_PLAYERINFO", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_POST_SIGNIN {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_POST_SIGNIN", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_RANK {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_RANK", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_SKULLS {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_SKULLS", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_TIME {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_TIME", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_TOTAL {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_TOTAL", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_TOTALTIME {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_TOTALTIME", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_VIEW {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_VIEW", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_VIEW_SIGNIN {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_VIEW_SIGNIN", resourceCulture);
            }
        }
        
        internal static string DLG_LBOARDS_WEEKLY {
            get {
                return ResourceManager.GetString("DLG_LBOARDS_WEEKLY", resourceCulture);
            }
        }
        
        internal static string DLG_LEAVEASYNCGAME {
            get {
                return ResourceManager.GetString("DLG_LEAVEASYNCGAME", resourceCulture);
            }
        }
        
        internal static string DLG_LEVEL_UP {
            get {
                return ResourceManager.GetString("DLG_LEVEL_UP", resourceCulture);
            }
        }
        
        internal static string DLG_LEVEL_UP_PREPEND {
            get {
                return ResourceManager.GetString("DLG_LEVEL_UP_PREPEND", resourceCulture);
            }
        }
        
        internal static string DLG_LOAD_AUTOSAVEDESC {
            get {
                return ResourceManager.GetString("DLG_LOAD_AUTOSAVEDESC", resourceCulture);
            }
        }
        
        internal static string DLG_LOAD_CAMPAIGN {
            get {
                return ResourceManager.GetString("DLG_LOAD_CAMPAIGN", resourceCulture);
            }
        }
        
        internal static string DLG_LOAD_EMPTY {
            get {
                return ResourceManager.GetString("DLG_LOAD_EMPTY", resourceCulture);
            }
        }
        
        internal static string DLG_LOAD_MP2 {
            get {
                return ResourceManager.GetString("DLG_LOAD_MP2", resourceCulture);
            }
        }
        
        internal static string DLG_LOAD_MP3 {
            get {
                return ResourceManager.GetString("DLG_LOAD_MP3", resourceCulture);
            }
        }
        
        internal static string DLG_LOAD_MP4 {
            get {
                return ResourceManager.GetString("DLG_LOAD_MP4", resourceCulture);
            }
        }
        
        internal static string DLG_LOAD_WAITCLOUDSAVELIST {
            get {
                return ResourceManager.GetString("DLG_LOAD_WAITCLOUDSAVELIST", resourceCulture);
            }
        }
        
        internal static string DLG_LOADCONFIRM {
            get {
                return ResourceManager.GetString("DLG_LOADCONFIRM", resourceCulture);
            }
        }
        
        internal static string DLG_LOADPROFILEERROR {
            get {
                return ResourceManager.GetString("DLG_LOADPROFILEERROR", resourceCulture);
            }
        }
        
        internal static string DLG_LOCALPLAYER_CANCEL {
            get {
                return ResourceManager.GetString("DLG_LOCALPLAYER_CANCEL", resourceCulture);
            }
        }
        
        internal static string DLG_LOCALPLAYER_JOIN {
            get {
                return ResourceManager.GetString("DLG_LOCALPLAYER_JOIN", resourceCulture);
            }
        }
        
        internal static string DLG_LOCALPLAYER_LEAVE {
            get {
                return ResourceManager.GetString("DLG_LOCALPLAYER_LEAVE", resourceCulture);
            }
        }
        
        internal static string DLG_LOCALPLAYER_TEAM {
            get {
                return ResourceManager.GetString("DLG_LOCALPLAYER_TEAM", resourceCulture);
            }
        }
        
        internal static string DLG_MATCH_AUTOSAVEDESC {
            get {
                return ResourceManager.GetString("DLG_MATCH_AUTOSAVEDESC", resourceCulture);
            }
        }
        
        internal static string DLG_MATCH_SAVEDESC {
            get {
                return ResourceManager.GetString("DLG_MATCH_SAVEDESC", resourceCulture);
            }
        }
        
        internal static string DLG_NETJOIN_CONFIRM {
            get {
                return ResourceManager.GetString("DLG_NETJOIN_CONFIRM", resourceCulture);
            }
        }
        
        internal static string DLG_NETJOIN_ERROR {
            get {
                return ResourceManager.GetString("DLG_NETJOIN_ERROR", resourceCulture);
            }
        }
        
        internal static string DLG_NETJOIN_MAXPLAYERS {
            get {
                return ResourceManager.GetString("DLG_NETJOIN_MAXPLAYERS", resourceCulture);
            }
        }
        
        internal static string DLG_NETJOIN_ONLINEPERMISSIONS {
            get {
                return ResourceManager.GetString("DLG_NETJOIN_ONLINEPERMISSIONS", resourceCulture);
            }
        }
        
        internal static string DLG_NETJOIN_OTHERPROFILE_CONFIRM {
            get {
                return ResourceManager.GetString("DLG_NETJOIN_OTHERPROFILE_CONFIRM", resourceCulture);
            }
        }
        
        internal static string DLG_NETJOIN_PLAYING {
            get {
                return ResourceManager.GetString("DLG_NETJOIN_PLAYING", resourceCulture);
            }
        }
        
        internal static string DLG_NETJOIN_TOOMANYLOCALPLAYERS {
            get {
                return ResourceManager.GetString("DLG_NETJOIN_TOOMANYLOCALPLAYERS", resourceCulture);
            }
        }
        
        internal static string DLG_NETPLAYERLEAVE_CONTINUE {
            get {
                return ResourceManager.GetString("DLG_NETPLAYERLEAVE_CONTINUE", resourceCulture);
            }
        }
        
        internal static string DLG_NETPLAYERLEAVE_CONTINUENOEXIT {
            get {
                return ResourceManager.GetString("DLG_NETPLAYERLEAVE_CONTINUENOEXIT", resourceCulture);
            }
        }
        
        internal static string DLG_NETPLAYERLEAVE_DISCONNECTED {
            get {
                return ResourceManager.GetString("DLG_NETPLAYERLEAVE_DISCONNECTED", resourceCulture);
            }
        }
        
        internal static string DLG_NETPLAYERLEAVE_DISCONNECTED_SYSTEMLINK {
            get {
                return ResourceManager.GetString("DLG_NETPLAYERLEAVE_DISCONNECTED_SYSTEMLINK", resourceCulture);
            }
        }
        
        internal static string DLG_NETPLAYERLEAVE_DISCONNECTEDASYNC {
            get {
                return ResourceManager.GetString("DLG_NETPLAYERLEAVE_DISCONNECTEDASYNC", resourceCulture);
            }
        }
        
        internal static string DLG_NETPLAYERLEAVE_DISCONNECTEDCAMPAIGN {
            get {
                return ResourceManager.GetString("DLG_NETPLAYERLEAVE_DISCONNECTEDCAMPAIGN", resourceCulture);
            }
        }
        
        internal static string DLG_NETPLAYERLEAVE_SAVECONFIRM {
            get {
                return ResourceManager.GetString("DLG_NETPLAYERLEAVE_SAVECONFIRM", resourceCulture);
            }
        }
        
        internal static string DLG_NETPLAYERLEAVE_SAVEGAME {
            get {
                return ResourceManager.GetString("DLG_NETPLAYERLEAVE_SAVEGAME", resourceCulture);
            }
        }
        
        internal static string DLG_OK {
            get {
                return ResourceManager.GetString("DLG_OK", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_CHANGEUSERWARN {
            get {
                return ResourceManager.GetString("DLG_PARSE_CHANGEUSERWARN", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_CHATSEND {
            get {
                return ResourceManager.GetString("DLG_PARSE_CHATSEND", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_CREATE_EMAILEXISTS {
            get {
                return ResourceManager.GetString("DLG_PARSE_CREATE_EMAILEXISTS", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_CREATE_INVALIDEMAIL {
            get {
                return ResourceManager.GetString("DLG_PARSE_CREATE_INVALIDEMAIL", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_CREATE_USEREXISTS {
            get {
                return ResourceManager.GetString("DLG_PARSE_CREATE_USEREXISTS", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_CREATEBTN {
            get {
                return ResourceManager.GetString("DLG_PARSE_CREATEBTN", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_CREATETITLE {
            get {
                return ResourceManager.GetString("DLG_PARSE_CREATETITLE", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_EMAIL {
            get {
                return ResourceManager.GetString("DLG_PARSE_EMAIL", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_EMPTYFIELD {
            get {
                return ResourceManager.GetString("DLG_PARSE_EMPTYFIELD", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_FORGOTPSWD {
            get {
                return ResourceManager.GetString("DLG_PARSE_FORGOTPSWD", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_INVITE_BADNAME {
            get {
                return ResourceManager.GetString("DLG_PARSE_INVITE_BADNAME", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_INVITE_NOSELF {
            get {
                return ResourceManager.GetString("DLG_PARSE_INVITE_NOSELF", resourceCulture);
            }
        }
    }
}
