namespace TBS.Properties {
    internal partial class AllResources {
        
        internal static string DLG_PARSE_INVITE_NOSTEAMNAME {
            get {
                return ResourceManager.GetString("DLG_PARSE_INVITE_NOSTEAMNAME", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_INVITEBYNAME {
            get {
                return ResourceManager.GetString("DLG_PARSE_INVITEBYNAME", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_INVITEBYSTEAM {
            get {
                return ResourceManager.GetString("DLG_PARSE_INVITEBYSTEAM", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_NEW {
            get {
                return ResourceManager.GetString("DLG_PARSE_NEW", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_PSWD {
            get {
                return ResourceManager.GetString("DLG_PARSE_PSWD", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_PSWDMISMATCH {
            get {
                return ResourceManager.GetString("DLG_PARSE_PSWDMISMATCH", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_REMEMBERPSWD {
            get {
                return ResourceManager.GetString("DLG_PARSE_REMEMBERPSWD", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_RESETPSWD {
            get {
                return ResourceManager.GetString("DLG_PARSE_RESETPSWD", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_RESETPSWD_COMPLETE {
            get {
                return ResourceManager.GetString("DLG_PARSE_RESETPSWD_COMPLETE", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_RESETPSWD_NOEMAIL {
            get {
                return ResourceManager.GetString("DLG_PARSE_RESETPSWD_NOEMAIL", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_RETYPEPSWD {
            get {
                return ResourceManager.GetString("DLG_PARSE_RETYPEPSWD", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_SIGNIN {
            get {
                return ResourceManager.GetString("DLG_PARSE_SIGNIN", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_SIGNINFAIL {
            get {
                return ResourceManager.GetString("DLG_PARSE_SIGNINFAIL", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_STEAMREQUIRED {
            get {
                return ResourceManager.GetString("DLG_PARSE_STEAMREQUIRED", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_STEAMUSERDIFFNAME {
            get {
                return ResourceManager.GetString("DLG_PARSE_STEAMUSERDIFFNAME", resourceCulture);
            }
        }
        
        internal static string DLG_PARSE_USER {
            get {
                return ResourceManager.GetString("DLG_PARSE_USER", resourceCulture);
            }
        }
        
        internal static string DLG_PAUSE_ACHIEVEMENTS {
            get {
                return ResourceManager.GetString("DLG_PAUSE_ACHIEVEMENTS", resourceCulture);
            }
        }
        
        internal static string DLG_PAUSE_LEADERBOARDS {
            get {
                return ResourceManager.GetString("DLG_PAUSE_LEADERBOARDS", resourceCulture);
            }
        }
        
        internal static string DLG_PAUSE_LEAVEGAME {
            get {
                return ResourceManager.GetString("DLG_PAUSE_LEAVEGAME", resourceCulture);
            }
        }
        
        internal static string DLG_PAUSE_OPTIONS_DISPLAY {
            get {
                return ResourceManager.GetString("DLG_PAUSE_OPTIONS_DISPLAY", resourceCulture);
            }
        }
        
        internal static string DLG_PAUSE_QUITMENU {
            get {
                return ResourceManager.GetString("DLG_PAUSE_QUITMENU", resourceCulture);
            }
        }
        
        internal static string DLG_PAUSE_RESTARTCHECKPOINT {
            get {
                return ResourceManager.GetString("DLG_PAUSE_RESTARTCHECKPOINT", resourceCulture);
            }
        }
        
        internal static string DLG_PAUSE_RESTARTMAP {
            get {
                return ResourceManager.GetString("DLG_PAUSE_RESTARTMAP", resourceCulture);
            }
        }
        
        internal static string DLG_PAUSE_RESTARTTURN {
            get {
                return ResourceManager.GetString("DLG_PAUSE_RESTARTTURN", resourceCulture);
            }
        }
        
        internal static string DLG_PAUSE_RESUME {
            get {
                return ResourceManager.GetString("DLG_PAUSE_RESUME", resourceCulture);
            }
        }
        
        internal static string DLG_PAUSE_SAVE_LOAD {
            get {
                return ResourceManager.GetString("DLG_PAUSE_SAVE_LOAD", resourceCulture);
            }
        }
        
        internal static string DLG_PAUSE_SAVE_LOAD_RESTART {
            get {
                return ResourceManager.GetString("DLG_PAUSE_SAVE_LOAD_RESTART", resourceCulture);
            }
        }
        
        internal static string DLG_PICK_EMBLEM {
            get {
                return ResourceManager.GetString("DLG_PICK_EMBLEM", resourceCulture);
            }
        }
        
        internal static string DLG_PLEASE_WAIT {
            get {
                return ResourceManager.GetString("DLG_PLEASE_WAIT", resourceCulture);
            }
        }
        
        internal static string DLG_PROFILE {
            get {
                return ResourceManager.GetString("DLG_PROFILE", resourceCulture);
            }
        }
        
        internal static string DLG_QUITGAME {
            get {
                return ResourceManager.GetString("DLG_QUITGAME", resourceCulture);
            }
        }
        
        internal static string DLG_RANKS_OWNED {
            get {
                return ResourceManager.GetString("DLG_RANKS_OWNED", resourceCulture);
            }
        }
        
        internal static string DLG_RARITY_COMMON {
            get {
                return ResourceManager.GetString("DLG_RARITY_COMMON", resourceCulture);
            }
        }
        
        internal static string DLG_RARITY_RARE {
            get {
                return ResourceManager.GetString("DLG_RARITY_RARE", resourceCulture);
            }
        }
        
        internal static string DLG_RARITY_SPECIAL {
            get {
                return ResourceManager.GetString("DLG_RARITY_SPECIAL", resourceCulture);
            }
        }
        
        internal static string DLG_RARITY_UNCOMMON {
            get {
                return ResourceManager.GetString("DLG_RARITY_UNCOMMON", resourceCulture);
            }
        }
        
        internal static string DLG_RARITY_VERYRARE {
            get {
                return ResourceManager.GetString("DLG_RARITY_VERYRARE", resourceCulture);
            }
        }
        
        internal static string DLG_RESET_RANK {
            get {
                return ResourceManager.GetString("DLG_RESET_RANK", resourceCulture);
            }
        }
        
        internal static string DLG_RESTARTCHECKPOINT {
            get {
                return ResourceManager.GetString("DLG_RESTARTCHECKPOINT", resourceCulture);
            }
        }
        
        internal static string DLG_RESTARTMAP {
            get {
                return ResourceManager.GetString("DLG_RESTARTMAP", resourceCulture);
            }
        }
        
        internal static string DLG_RETRY {
            get {
                return ResourceManager.GetString("DLG_RETRY", resourceCulture);
            }
        }
        
        internal static string DLG_SAVE_CAMPAIGN {
            get {
                return ResourceManager.GetString("DLG_SAVE_CAMPAIGN", resourceCulture);
            }
        }
        
        internal static string DLG_SAVE_CLOUDSAVE_DESC {
            get {
                return ResourceManager.GetString("DLG_SAVE_CLOUDSAVE_DESC", resourceCulture);
            }
        }
        
        internal static string DLG_SAVE_ERROR {
            get {
                return ResourceManager.GetString("DLG_SAVE_ERROR", resourceCulture);
            }
        }
        
        internal static string DLG_SAVE_KYBD_DEFAULT {
            get {
                return ResourceManager.GetString("DLG_SAVE_KYBD_DEFAULT", resourceCulture);
            }
        }
        
        internal static string DLG_SAVE_KYBD_DESC {
            get {
                return ResourceManager.GetString("DLG_SAVE_KYBD_DESC", resourceCulture);
            }
        }
        
        internal static string DLG_SAVE_KYBD_TITLE {
            get {
                return ResourceManager.GetString("DLG_SAVE_KYBD_TITLE", resourceCulture);
            }
        }
        
        internal static string DLG_SAVE_MP2 {
            get {
                return ResourceManager.GetString("DLG_SAVE_MP2", resourceCulture);
            }
        }
        
        internal static string DLG_SAVE_MP3 {
            get {
                return ResourceManager.GetString("DLG_SAVE_MP3", resourceCulture);
            }
        }
        
        internal static string DLG_SAVE_MP4 {
            get {
                return ResourceManager.GetString("DLG_SAVE_MP4", resourceCulture);
            }
        }
        
        internal static string DLG_SAVE_NOSPACE {
            get {
                return ResourceManager.GetString("DLG_SAVE_NOSPACE", resourceCulture);
            }
        }
        
        internal static string DLG_SAVE_OVERWRITE {
            get {
                return ResourceManager.GetString("DLG_SAVE_OVERWRITE", resourceCulture);
            }
        }
        
        internal static string DLG_SAVEICON_AUTOSAVEINPROGRESS {
            get {
                return ResourceManager.GetString("DLG_SAVEICON_AUTOSAVEINPROGRESS", resourceCulture);
            }
        }
        
        internal static string DLG_SAVEICON_INPROGRESS {
            get {
                return ResourceManager.GetString("DLG_SAVEICON_INPROGRESS", resourceCulture);
            }
        }
        
        internal static string DLG_SAVEICON_NOTIFY {
            get {
                return ResourceManager.GetString("DLG_SAVEICON_NOTIFY", resourceCulture);
            }
        }
        
        internal static string DLG_SAVEICON_WAIT {
            get {
                return ResourceManager.GetString("DLG_SAVEICON_WAIT", resourceCulture);
            }
        }
        
        internal static string DLG_SIGNIN {
            get {
                return ResourceManager.GetString("DLG_SIGNIN", resourceCulture);
            }
        }
        
        internal static string DLG_SIGNIN_LIVE {
            get {
                return ResourceManager.GetString("DLG_SIGNIN_LIVE", resourceCulture);
            }
        }
        
        internal static string DLG_SIGNOUT {
            get {
                return ResourceManager.GetString("DLG_SIGNOUT", resourceCulture);
            }
        }
        
        internal static string DLG_SINGLEPLAYER_NEWCAMPAIGN {
            get {
                return ResourceManager.GetString("DLG_SINGLEPLAYER_NEWCAMPAIGN", resourceCulture);
            }
        }
        
        internal static string DLG_SPEECHSCROLL_CONTINUEKEY {
            get {
                return ResourceManager.GetString("DLG_SPEECHSCROLL_CONTINUEKEY", resourceCulture);
            }
        }
        
        internal static string DLG_SPELLINFO_2SKULLS {
            get {
                return ResourceManager.GetString("DLG_SPELLINFO_2SKULLS", resourceCulture);
            }
        }
        
        internal static string DLG_SPELLINFO_3SKULLS {
            get {
                return ResourceManager.GetString("DLG_SPELLINFO_3SKULLS", resourceCulture);
            }
        }
        
        internal static string DLG_SPELLINFO_DEFBLESS {
            get {
                return ResourceManager.GetString("DLG_SPELLINFO_DEFBLESS", resourceCulture);
            }
        }
        
        internal static string DLG_SPELLINFO_EATSKULL {
            get {
                return ResourceManager.GetString("DLG_SPELLINFO_EATSKULL", resourceCulture);
            }
        }
        
        internal static string DLG_SPELLINFO_FIREBALL {
            get {
                return ResourceManager.GetString("DLG_SPELLINFO_FIREBALL", resourceCulture);
            }
        }
        
        internal static string DLG_SPELLINFO_GUST {
            get {
                return ResourceManager.GetString("DLG_SPELLINFO_GUST", resourceCulture);
            }
        }
        
        internal static string DLG_SPELLINFO_HAUNT {
            get {
                return ResourceManager.GetString("DLG_SPELLINFO_HAUNT", resourceCulture);
            }
        }
        
        internal static string DLG_SPELLINFO_HEAL {
            get {
                return ResourceManager.GetString("DLG_SPELLINFO_HEAL", resourceCulture);
            }
        }
        
        internal static string DLG_SPELLINFO_ICE_PUDDLE {
            get {
                return ResourceManager.GetString("DLG_SPELLINFO_ICE_PUDDLE", resourceCulture);
            }
        }
        
        internal static string DLG_SPELLINFO_LIGHTNING {
            get {
                return ResourceManager.GetString("DLG_SPELLINFO_LIGHTNING", resourceCulture);
            }
        }
        
        internal static string DLG_SPELLINFO_LIGHTNINGSHIELD {
            get {
                return ResourceManager.GetString("DLG_SPELLINFO_LIGHTNINGSHIELD", resourceCulture);
            }
        }
        
        internal static string DLG_SPELLINFO_MISSCHANCE {
            get {
                return ResourceManager.GetString("DLG_SPELLINFO_MISSCHANCE", resourceCulture);
            }
        }
        
        internal static string DLG_SPELLINFO_PURIFYSKULL {
            get {
                return ResourceManager.GetString("DLG_SPELLINFO_PURIFYSKULL", resourceCulture);
            }
        }
        
        internal static string DLG_SPELLINFO_RESURRECT {
            get {
                return ResourceManager.GetString("DLG_SPELLINFO_RESURRECT", resourceCulture);
            }
        }
        
        internal static string DLG_SPELLINFO_STEALRICE {
            get {
                return ResourceManager.GetString("DLG_SPELLINFO_STEALRICE", resourceCulture);
            }
        }
        
        internal static string DLG_SPELLINFO_STONE_FORM {
            get {
                return ResourceManager.GetString("DLG_SPELLINFO_STONE_FORM", resourceCulture);
            }
        }
        
        internal static string DLG_SPELLINFO_SUMMONONI {
            get {
                return ResourceManager.GetString("DLG_SPELLINFO_SUMMONONI", resourceCulture);
            }
        }
        
        internal static string DLG_SPELLINFO_TAUNT {
            get {
                return ResourceManager.GetString("DLG_SPELLINFO_TAUNT", resourceCulture);
            }
        }
        
        internal static string DLG_SPELLINFO_TELEPORT {
            get {
                return ResourceManager.GetString("DLG_SPELLINFO_TELEPORT", resourceCulture);
            }
        }
        
        internal static string DLG_SPELLINFO_TYPHOON {
            get {
                return ResourceManager.GetString("DLG_SPELLINFO_TYPHOON", resourceCulture);
            }
        }
        
        internal static string DLG_TITLEUPDATE_MSG {
            get {
                return ResourceManager.GetString("DLG_TITLEUPDATE_MSG", resourceCulture);
            }
        }
        
        internal static string DLG_TITLEUPDATE_TITLE {
            get {
                return ResourceManager.GetString("DLG_TITLEUPDATE_TITLE", resourceCulture);
            }
        }
        
        internal static string DLG_TRYASYNC {
            get {
                return ResourceManager.GetString("DLG_TRYASYNC", resourceCulture);
            }
        }
        
        internal static string DLG_TRYCASUAL {
            get {
                return ResourceManager.GetString("DLG_TRYCASUAL", resourceCulture);
            }
        }
        
        internal static string DLG_VICTORY_BESTMATCH {
            get {
                return ResourceManager.GetString("DLG_VICTORY_BESTMATCH", resourceCulture);
            }
        }
        
        internal static string DLG_VICTORY_ROUNDS {
            get {
                return ResourceManager.GetString("DLG_VICTORY_ROUNDS", resourceCulture);
            }
        }
        
        internal static string DLG_VICTORY_STATS {
            get {
                return ResourceManager.GetString("DLG_VICTORY_STATS", resourceCulture);
            }
        }
        
        internal static string DLG_VICTORY_TIME {
            get {
                return ResourceManager.GetString("DLG_VICTORY_TIME", resourceCulture);
            }
        }
        
        internal static string DLG_VICTORY_TITLE {
            get {
                return ResourceManager.GetString("DLG_VICTORY_TITLE", resourceCulture);
            }
        }
        
        internal static string DLG_XBL_CONNECTFAIL {
            get {
                return ResourceManager.GetString("DLG_XBL_CONNECTFAIL", resourceCulture);
            }
        }
        
        internal static string DLG_XBL_DISCONNECT {
            get {
                return ResourceManager.GetString("DLG_XBL_DISCONNECT", resourceCulture);
            }
        }
        
        internal static string DUMMY_SAVECHARS {
            get {
                return ResourceManager.GetString("DUMMY_SAVECHARS", resourceCulture);
            }
        }
        
        internal static string FALL_1_1_ARCH_EAT {
            get {
                return ResourceManager.GetString("FALL_1_1_ARCH_EAT", resourceCulture);
            }
        }
        
        internal static string FALL_1_1_ARCH_JERK {
            get {
                return ResourceManager.GetString("FALL_1_1_ARCH_JERK", resourceCulture);
            }
        }
        
        internal static string FALL_1_1_ARCH_SHOOTAT {
            get {
                return ResourceManager.GetString("FALL_1_1_ARCH_SHOOTAT", resourceCulture);
            }
        }
        
        internal static string FALL_1_1_CAV_CREW {
            get {
                return ResourceManager.GetString("FALL_1_1_CAV_CREW", resourceCulture);
            }
        }
        
        internal static string FALL_1_1_CAV_QUIET {
            get {
                return ResourceManager.GetString("FALL_1_1_CAV_QUIET", resourceCulture);
            }
        }
        
        internal static string FALL_1_1_HERO_HARVEST {
            get {
                return ResourceManager.GetString("FALL_1_1_HERO_HARVEST", resourceCulture);
            }
        }
        
        internal static string FALL_1_1_HERO_MEETUP {
            get {
                return ResourceManager.GetString("FALL_1_1_HERO_MEETUP", resourceCulture);
            }
        }
        
        internal static string FALL_1_1_HERO_WIND {
            get {
                return ResourceManager.GetString("FALL_1_1_HERO_WIND", resourceCulture);
            }
        }
        
        internal static string FALL_1_1_INF_COMEBACK {
            get {
                return ResourceManager.GetString("FALL_1_1_INF_COMEBACK", resourceCulture);
            }
        }
        
        internal static string FALL_1_1_INF_HAUNT {
            get {
                return ResourceManager.GetString("FALL_1_1_INF_HAUNT", resourceCulture);
            }
        }
        
        internal static string FALL_1_1_INF_LOSTYOU {
            get {
                return ResourceManager.GetString("FALL_1_1_INF_LOSTYOU", resourceCulture);
            }
        }
        
        internal static string FALL_1_1_INF_WHO {
            get {
                return ResourceManager.GetString("FALL_1_1_INF_WHO", resourceCulture);
            }
        }
        
        internal static string FALL_1_2_INF_WINDCAV {
            get {
                return ResourceManager.GetString("FALL_1_2_INF_WINDCAV", resourceCulture);
            }
        }
        
        internal static string FALL_1_2_NEARCROW_CROW {
            get {
                return ResourceManager.GetString("FALL_1_2_NEARCROW_CROW", resourceCulture);
            }
        }
        
        internal static string FALL_1_2_NEARCROW_GUST {
            get {
                return ResourceManager.GetString("FALL_1_2_NEARCROW_GUST", resourceCulture);
            }
        }
        
        internal static string FALL_1_2_NEARCROW_NOTALK {
            get {
                return ResourceManager.GetString("FALL_1_2_NEARCROW_NOTALK", resourceCulture);
            }
        }
        
        internal static string FALL_1_2_NEARCROW_WIND {
            get {
                return ResourceManager.GetString("FALL_1_2_NEARCROW_WIND", resourceCulture);
            }
        }
        
        internal static string FALL_1_3_AIARCH_GARDEN {
            get {
                return ResourceManager.GetString("FALL_1_3_AIARCH_GARDEN", resourceCulture);
            }
        }
        
        internal static string FALL_1_3_AICAV_INTERRUPT {
            get {
                return ResourceManager.GetString("FALL_1_3_AICAV_INTERRUPT", resourceCulture);
            }
        }
        
        internal static string FALL_1_3_AIINF_DOOM {
            get {
                return ResourceManager.GetString("FALL_1_3_AIINF_DOOM", resourceCulture);
            }
        }
        
        internal static string FALL_1_3_AIINF_GRASS {
            get {
                return ResourceManager.GetString("FALL_1_3_AIINF_GRASS", resourceCulture);
            }
        }
        
        internal static string FALL_1_3_ANY_STYLE {
            get {
                return ResourceManager.GetString("FALL_1_3_ANY_STYLE", resourceCulture);
            }
        }
        
        internal static string FALL_1_3_CAV_WHAT {
            get {
                return ResourceManager.GetString("FALL_1_3_CAV_WHAT", resourceCulture);
            }
        }
        
        internal static string FALL_1_3_CLOSETOGODDESS_GODDESS {
            get {
                return ResourceManager.GetString("FALL_1_3_CLOSETOGODDESS_GODDESS", resourceCulture);
            }
        }
        
        internal static string FALL_1_3_HERO_EVERYTHING {
            get {
                return ResourceManager.GetString("FALL_1_3_HERO_EVERYTHING", resourceCulture);
            }
        }
        
        internal static string FALL_1_3_HERO_HOWLONG {
            get {
                return ResourceManager.GetString("FALL_1_3_HERO_HOWLONG", resourceCulture);
            }
        }
        
        internal static string FALL_1_3_HERO_HUNT {
            get {
                return ResourceManager.GetString("FALL_1_3_HERO_HUNT", resourceCulture);
            }
        }
        
        internal static string FALL_1_3_HERO_NAME {
            get {
                return ResourceManager.GetString("FALL_1_3_HERO_NAME", resourceCulture);
            }
        }
        
        internal static string FALL_1_3_HERO_NOTRAIDEN {
            get {
                return ResourceManager.GetString("FALL_1_3_HERO_NOTRAIDEN", resourceCulture);
            }
        }
        
        internal static string FALL_1_3_HERO_WHERE {
            get {
                return ResourceManager.GetString("FALL_1_3_HERO_WHERE", resourceCulture);
            }
        }
        
        internal static string FALL_1_3_HERO_YOUDO {
            get {
                return ResourceManager.GetString("FALL_1_3_HERO_YOUDO", resourceCulture);
            }
        }
        
        internal static string FALL_1_3_WINTERGODDESS_KNOW {
            get {
                return ResourceManager.GetString("FALL_1_3_WINTERGODDESS_KNOW", resourceCulture);
            }
        }
        
        internal static string FALL_1_3_WINTERGODDESS_KURO {
            get {
                return ResourceManager.GetString("FALL_1_3_WINTERGODDESS_KURO", resourceCulture);
            }
        }
        
        internal static string FALL_1_3_WINTERGODDESS_LATE {
            get {
                return ResourceManager.GetString("FALL_1_3_WINTERGODDESS_LATE", resourceCulture);
            }
        }
        
        internal static string FALL_1_3_WINTERGODDESS_SECOND {
            get {
                return ResourceManager.GetString("FALL_1_3_WINTERGODDESS_SECOND", resourceCulture);
            }
        }
        
        internal static string FALL_1_3_WINTERGODDESS_TOOKSPOT {
            get {
                return ResourceManager.GetString("FALL_1_3_WINTERGODDESS_TOOKSPOT", resourceCulture);
            }
        }
        
        internal static string FALL_1_3_WINTERGODDESS_WARRIOR {
            get {
                return ResourceManager.GetString("FALL_1_3_WINTERGODDESS_WARRIOR", resourceCulture);
            }
        }
        
        internal static string FALL_1_3_WINTERGODDESS_WATCHING {
            get {
                return ResourceManager.GetString("FALL_1_3_WINTERGODDESS_WATCHING", resourceCulture);
            }
        }
        
        internal static string FALL_1_3_WINTERGODESS_TIMING {
            get {
                return ResourceManager.GetString("FALL_1_3_WINTERGODESS_TIMING", resourceCulture);
            }
        }
        
        internal static string FALL_1_4_ANY_LAZY {
            get {
                return ResourceManager.GetString("FALL_1_4_ANY_LAZY", resourceCulture);
            }
        }
        
        internal static string FALL_1_4_ANY_TONE {
            get {
                return ResourceManager.GetString("FALL_1_4_ANY_TONE", resourceCulture);
            }
        }
        
        internal static string FALL_1_4_FALLGENERAL_CAPABLE {
            get {
                return ResourceManager.GetString("FALL_1_4_FALLGENERAL_CAPABLE", resourceCulture);
            }
        }
        
        internal static string FALL_1_4_FALLGENERAL_CHALLENGE {
            get {
                return ResourceManager.GetString("FALL_1_4_FALLGENERAL_CHALLENGE", resourceCulture);
            }
        }
        
        internal static string FALL_1_4_FALLGENERAL_STONES {
            get {
                return ResourceManager.GetString("FALL_1_4_FALLGENERAL_STONES", resourceCulture);
            }
        }
        
        internal static string FALL_1_4_FALLGENERAL_WORTHY {
            get {
                return ResourceManager.GetString("FALL_1_4_FALLGENERAL_WORTHY", resourceCulture);
            }
        }
        
        internal static string FALL_1_4_FALLGOD_FUJIN {
            get {
                return ResourceManager.GetString("FALL_1_4_FALLGOD_FUJIN", resourceCulture);
            }
        }
        
        internal static string FALL_1_4_HERO_MEDITATE {
            get {
                return ResourceManager.GetString("FALL_1_4_HERO_MEDITATE", resourceCulture);
            }
        }
        
        internal static string FALL_1_4_HERO_QUIET {
            get {
                return ResourceManager.GetString("FALL_1_4_HERO_QUIET", resourceCulture);
            }
        }
        
        internal static string FALL_1_4_HERO_REAL {
            get {
                return ResourceManager.GetString("FALL_1_4_HERO_REAL", resourceCulture);
            }
        }
        
        internal static string FALL_1_4_HERO_TAKEDOWN {
            get {
                return ResourceManager.GetString("FALL_1_4_HERO_TAKEDOWN", resourceCulture);
            }
        }
        
        internal static string FALL_1_5_ALLY_NORTH {
            get {
                return ResourceManager.GetString("FALL_1_5_ALLY_NORTH", resourceCulture);
            }
        }
        
        internal static string FALL_1_5_ANY_UM {
            get {
                return ResourceManager.GetString("FALL_1_5_ANY_UM", resourceCulture);
            }
        }
        
        internal static string FALL_1_5_ANY_WHOA {
            get {
                return ResourceManager.GetString("FALL_1_5_ANY_WHOA", resourceCulture);
            }
        }
        
        internal static string FALL_1_5_CROW_CAW {
            get {
                return ResourceManager.GetString("FALL_1_5_CROW_CAW", resourceCulture);
            }
        }
        
        internal static string FALL_1_5_FALLGENERAL_WELLDONE {
            get {
                return ResourceManager.GetString("FALL_1_5_FALLGENERAL_WELLDONE", resourceCulture);
            }
        }
        
        internal static string FALL_1_5_HERO_GODDESS {
            get {
                return ResourceManager.GetString("FALL_1_5_HERO_GODDESS", resourceCulture);
            }
        }
        
        internal static string FALL_1_5_HERO_NAME {
            get {
                return ResourceManager.GetString("FALL_1_5_HERO_NAME", resourceCulture);
            }
        }
        
        internal static string FALL_1_5_HERO_RIVER {
            get {
                return ResourceManager.GetString("FALL_1_5_HERO_RIVER", resourceCulture);
            }
        }
        
        internal static string FALL_1_5_HERO_SOLDIERS {
            get {
                return ResourceManager.GetString("FALL_1_5_HERO_SOLDIERS", resourceCulture);
            }
        }
        
        internal static string FALL_1_5_HERO_STONES {
            get {
                return ResourceManager.GetString("FALL_1_5_HERO_STONES", resourceCulture);
            }
        }
        
        internal static string FALL_1_5_HERO_SWEAR {
            get {
                return ResourceManager.GetString("FALL_1_5_HERO_SWEAR", resourceCulture);
            }
        }
        
        internal static string FALL_1_5_INF_HERE {
            get {
                return ResourceManager.GetString("FALL_1_5_INF_HERE", resourceCulture);
            }
        }
        
        internal static string FALL_1_5_WINTERGODDESS_IMPRESSED {
            get {
                return ResourceManager.GetString("FALL_1_5_WINTERGODDESS_IMPRESSED", resourceCulture);
            }
        }
        
        internal static string FALL_1_5_WINTERGODDESS_SHORTCUT {
            get {
                return ResourceManager.GetString("FALL_1_5_WINTERGODDESS_SHORTCUT", resourceCulture);
            }
        }
        
        internal static string FALL_2_1_ARCH1_TEST {
            get {
                return ResourceManager.GetString("FALL_2_1_ARCH1_TEST", resourceCulture);
            }
        }
        
        internal static string FALL_2_1_CAV1_SHORTCUT {
            get {
                return ResourceManager.GetString("FALL_2_1_CAV1_SHORTCUT", resourceCulture);
            }
        }
        
        internal static string FALL_2_1_HERO_EYE {
            get {
                return ResourceManager.GetString("FALL_2_1_HERO_EYE", resourceCulture);
            }
        }
        
        internal static string FALL_2_1_INF1_LIONS {
            get {
                return ResourceManager.GetString("FALL_2_1_INF1_LIONS", resourceCulture);
            }
        }
        
        internal static string FALL_2_1_INF1_TRANSFORM {
            get {
                return ResourceManager.GetString("FALL_2_1_INF1_TRANSFORM", resourceCulture);
            }
        }
        
        internal static string FALL_2_2_ALLY_3 {
            get {
                return ResourceManager.GetString("FALL_2_2_ALLY_3", resourceCulture);
            }
        }
        
        internal static string FALL_2_2_ENEMY_1 {
            get {
                return ResourceManager.GetString("FALL_2_2_ENEMY_1", resourceCulture);
            }
        }
        
        internal static string FALL_2_2_ENEMY_2 {
            get {
                return ResourceManager.GetString("FALL_2_2_ENEMY_2", resourceCulture);
            }
        }
        
        internal static string FALL_2_3_ALLY_3 {
            get {
                return ResourceManager.GetString("FALL_2_3_ALLY_3", resourceCulture);
            }
        }
        
        internal static string FALL_2_3_ENEMY_1 {
            get {
                return ResourceManager.GetString("FALL_2_3_ENEMY_1", resourceCulture);
            }
        }
        
        internal static string FALL_2_3_ENEMY_2 {
            get {
                return ResourceManager.GetString("FALL_2_3_ENEMY_2", resourceCulture);
            }
        }
        
        internal static string FALL_2_5_ALLY_2 {
            get {
                return ResourceManager.GetString("FALL_2_5_ALLY_2", resourceCulture);
            }
        }
        
        internal static string FALL_2_5_ENEMY_1 {
            get {
                return ResourceManager.GetString("FALL_2_5_ENEMY_1", resourceCulture);
            }
        }
        
        internal static string FALL_2_6_ALLY_2 {
            get {
                return ResourceManager.GetString("FALL_2_6_ALLY_2", resourceCulture);
            }
        }
        
        internal static string FALL_2_6_ENEMY_1 {
            get {
                return ResourceManager.GetString("FALL_2_6_ENEMY_1", resourceCulture);
            }
        }
        
        internal static string FALL_2_7_ALLY_2 {
            get {
                return ResourceManager.GetString("FALL_2_7_ALLY_2", resourceCulture);
            }
        }
        
        internal static string FALL_2_7_ENEMY_1 {
            get {
                return ResourceManager.GetString("FALL_2_7_ENEMY_1", resourceCulture);
            }
        }
        
        internal static string FALL_2_8_ALLY_BAD {
            get {
                return ResourceManager.GetString("FALL_2_8_ALLY_BAD", resourceCulture);
            }
        }
        
        internal static string FALL_2_8_ALLY_TEARS {
            get {
                return ResourceManager.GetString("FALL_2_8_ALLY_TEARS", resourceCulture);
            }
        }
        
        internal static string FALL_2_8_ALLY_UNNATURAL {
            get {
                return ResourceManager.GetString("FALL_2_8_ALLY_UNNATURAL", resourceCulture);
            }
        }
        
        internal static string FALL_2_8_ENEMY_PAIN {
            get {
                return ResourceManager.GetString("FALL_2_8_ENEMY_PAIN", resourceCulture);
            }
        }
    }
}
