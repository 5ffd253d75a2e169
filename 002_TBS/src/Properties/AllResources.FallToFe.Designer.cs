namespace TBS.Properties {
    internal partial class AllResources {
        
        internal static string FALL_2_8_FALLGOD_NOTBAD {
            get { return ResourceManager.GetString("FALL_2_8_FALLGOD_NOTBAD", resourceCulture); }
        }

        internal static string FALL_2_8_FALLGOD_TOOCLOSE {
            get { return ResourceManager.GetString("FALL_2_8_FALLGOD_TOOCLOSE", resourceCulture); }
        }

        internal static string FALL_2_8_FALLGOD_WEEP {
            get { return ResourceManager.GetString("FALL_2_8_FALLGOD_WEEP", resourceCulture); }
        }

        internal static string FALL_3_1_ALLY_ACK {
            get { return ResourceManager.GetString("FALL_3_1_ALLY_ACK", resourceCulture); }
        }

        internal static string FALL_3_1_ALLY_HEAR {
            get { return ResourceManager.GetString("FALL_3_1_ALLY_HEAR", resourceCulture); }
        }

        internal static string FALL_3_1_ANY_YUKI {
            get { return ResourceManager.GetString("FALL_3_1_ANY_YUKI", resourceCulture); }
        }

        internal static string FALL_3_1_ARCH1_SHORTCUT {
            get { return ResourceManager.GetString("FALL_3_1_ARCH1_SHORTCUT", resourceCulture); }
        }

        internal static string FALL_3_1_FALLGENERAL_BEGONE {
            get { return ResourceManager.GetString("FALL_3_1_FALLGENERAL_BEGONE", resourceCulture); }
        }

        internal static string FALL_3_1_FALLGENERAL_CLOUDS {
            get { return ResourceManager.GetString("FALL_3_1_FALLGENERAL_CLOUDS", resourceCulture); }
        }

        internal static string FALL_3_1_FALLGENERAL_NOTBELONG {
            get { return ResourceManager.GetString("FALL_3_1_FALLGENERAL_NOTBELONG", resourceCulture); }
        }

        internal static string FALL_3_1_FALLGENERAL_REINFORCEMENTS {
            get { return ResourceManager.GetString("FALL_3_1_FALLGENERAL_REINFORCEMENTS", resourceCulture); }
        }

        internal static string FALL_3_1_FALLGENERAL_SALMON {
            get { return ResourceManager.GetString("FALL_3_1_FALLGENERAL_SALMON", resourceCulture); }
        }

        internal static string FALL_3_1_FALLGENERAL_SCRAM {
            get { return ResourceManager.GetString("FALL_3_1_FALLGENERAL_SCRAM", resourceCulture); }
        }

        internal static string FALL_3_1_FALLGENERAL_TEST {
            get { return ResourceManager.GetString("FALL_3_1_FALLGENERAL_TEST", resourceCulture); }
        }

        internal static string FALL_3_1_HERO_BATTLE {
            get { return ResourceManager.GetString("FALL_3_1_HERO_BATTLE", resourceCulture); }
        }

        internal static string FALL_3_1_HERO_FEELSWRONG {
            get { return ResourceManager.GetString("FALL_3_1_HERO_FEELSWRONG", resourceCulture); }
        }

        internal static string FALL_3_1_HERO_GOODTOSEE {
            get { return ResourceManager.GetString("FALL_3_1_HERO_GOODTOSEE", resourceCulture); }
        }

        internal static string FALL_3_1_HERO_IMPOLITE {
            get { return ResourceManager.GetString("FALL_3_1_HERO_IMPOLITE", resourceCulture); }
        }

        internal static string FALL_3_1_HERO_SHATTER {
            get { return ResourceManager.GetString("FALL_3_1_HERO_SHATTER", resourceCulture); }
        }

        internal static string FALL_3_1_HERO_WHAT {
            get { return ResourceManager.GetString("FALL_3_1_HERO_WHAT", resourceCulture); }
        }

        internal static string FALL_3_1_WINTERGODDESS_BADINFO {
            get { return ResourceManager.GetString("FALL_3_1_WINTERGODDESS_BADINFO", resourceCulture); }
        }

        internal static string FALL_3_1_WINTERGODDESS_BADINFO2 {
            get { return ResourceManager.GetString("FALL_3_1_WINTERGODDESS_BADINFO2", resourceCulture); }
        }

        internal static string FALL_3_1_WINTERGODDESS_CANNOTBELIEVE {
            get { return ResourceManager.GetString("FALL_3_1_WINTERGODDESS_CANNOTBELIEVE", resourceCulture); }
        }

        internal static string FALL_3_1_WINTERGODDESS_IMPRESSED {
            get { return ResourceManager.GetString("FALL_3_1_WINTERGODDESS_IMPRESSED", resourceCulture); }
        }

        internal static string FALL_3_1_WINTERGODDESS_RICE {
            get { return ResourceManager.GetString("FALL_3_1_WINTERGODDESS_RICE", resourceCulture); }
        }

        internal static string FALL_3_1_WINTERGODDESS_SHUTUP {
            get { return ResourceManager.GetString("FALL_3_1_WINTERGODDESS_SHUTUP", resourceCulture); }
        }

        internal static string FALL_3_2_AICAV_GREETINGS {
            get { return ResourceManager.GetString("FALL_3_2_AICAV_GREETINGS", resourceCulture); }
        }

        internal static string FALL_3_2_FALLGENERAL_IMPOSTER {
            get { return ResourceManager.GetString("FALL_3_2_FALLGENERAL_IMPOSTER", resourceCulture); }
        }

        internal static string FALL_3_2_HERO_THREAT {
            get { return ResourceManager.GetString("FALL_3_2_HERO_THREAT", resourceCulture); }
        }

        internal static string FALL_3_2_HERO_TOOEASY {
            get { return ResourceManager.GetString("FALL_3_2_HERO_TOOEASY", resourceCulture); }
        }

        internal static string FALL_4_1_FALLGENERAL_FEELIT {
            get { return ResourceManager.GetString("FALL_4_1_FALLGENERAL_FEELIT", resourceCulture); }
        }

        internal static string FALL_4_1_FALLGENERAL_FIGHT {
            get { return ResourceManager.GetString("FALL_4_1_FALLGENERAL_FIGHT", resourceCulture); }
        }

        internal static string FALL_4_1_FALLGENERAL_RELAXED {
            get { return ResourceManager.GetString("FALL_4_1_FALLGENERAL_RELAXED", resourceCulture); }
        }

        internal static string FALL_4_1_FALLGENERAL_STAKE {
            get { return ResourceManager.GetString("FALL_4_1_FALLGENERAL_STAKE", resourceCulture); }
        }

        internal static string FALL_4_1_HERO_AKAMOTO {
            get { return ResourceManager.GetString("FALL_4_1_HERO_AKAMOTO", resourceCulture); }
        }

        internal static string FALL_4_1_HERO_IMPOSTER {
            get { return ResourceManager.GetString("FALL_4_1_HERO_IMPOSTER", resourceCulture); }
        }

        internal static string FALL_4_1_HERO_SOBEIT {
            get { return ResourceManager.GetString("FALL_4_1_HERO_SOBEIT", resourceCulture); }
        }

        internal static string FALL_4_2_ALLY_EYES {
            get { return ResourceManager.GetString("FALL_4_2_ALLY_EYES", resourceCulture); }
        }

        internal static string FALL_4_2_FALLGENERAL_TRUTH {
            get { return ResourceManager.GetString("FALL_4_2_FALLGENERAL_TRUTH", resourceCulture); }
        }

        internal static string FALL_4_2_FALLGOD_FLOAT {
            get { return ResourceManager.GetString("FALL_4_2_FALLGOD_FLOAT", resourceCulture); }
        }

        internal static string FALL_4_2_FALLGOD_FROZEN {
            get { return ResourceManager.GetString("FALL_4_2_FALLGOD_FROZEN", resourceCulture); }
        }

        internal static string FALL_4_2_FALLGOD_HARVESTING {
            get { return ResourceManager.GetString("FALL_4_2_FALLGOD_HARVESTING", resourceCulture); }
        }

        internal static string FALL_4_2_FALLGOD_LEAVES {
            get { return ResourceManager.GetString("FALL_4_2_FALLGOD_LEAVES", resourceCulture); }
        }

        internal static string FALL_4_2_FALLGOD_STING {
            get { return ResourceManager.GetString("FALL_4_2_FALLGOD_STING", resourceCulture); }
        }

        internal static string FALL_4_3_FALLGENERAL_DISTRUST {
            get { return ResourceManager.GetString("FALL_4_3_FALLGENERAL_DISTRUST", resourceCulture); }
        }

        internal static string FALL_4_3_FALLGENERAL_TESTS {
            get { return ResourceManager.GetString("FALL_4_3_FALLGENERAL_TESTS", resourceCulture); }
        }

        internal static string FALL_4_3_HERO_TESTS {
            get { return ResourceManager.GetString("FALL_4_3_HERO_TESTS", resourceCulture); }
        }

        internal static string FALL_4_4_ALLY_YUKI {
            get { return ResourceManager.GetString("FALL_4_4_ALLY_YUKI", resourceCulture); }
        }

        internal static string FALL_4_4_HERO_FIND {
            get { return ResourceManager.GetString("FALL_4_4_HERO_FIND", resourceCulture); }
        }

        internal static string FALL_4_4_HERO_HOPEYUKI {
            get { return ResourceManager.GetString("FALL_4_4_HERO_HOPEYUKI", resourceCulture); }
        }

        internal static string FALL_4_4_HERO_HUH {
            get { return ResourceManager.GetString("FALL_4_4_HERO_HUH", resourceCulture); }
        }

        internal static string FALL_4_4_HERO_WARRIOR {
            get { return ResourceManager.GetString("FALL_4_4_HERO_WARRIOR", resourceCulture); }
        }

        internal static string FALL_4_4_HERO_YUKI {
            get { return ResourceManager.GetString("FALL_4_4_HERO_YUKI", resourceCulture); }
        }

        internal static string FE_ASYNC_CREATEFAILED {
            get { return ResourceManager.GetString("FE_ASYNC_CREATEFAILED", resourceCulture); }
        }

        internal static string FE_ASYNC_CREATING {
            get { return ResourceManager.GetString("FE_ASYNC_CREATING", resourceCulture); }
        }

        internal static string FE_ASYNC_DELETEFAILED {
            get { return ResourceManager.GetString("FE_ASYNC_DELETEFAILED", resourceCulture); }
        }

        internal static string FE_ASYNC_DELETESUCCESS {
            get { return ResourceManager.GetString("FE_ASYNC_DELETESUCCESS", resourceCulture); }
        }

        internal static string FE_ASYNC_DELETING {
            get { return ResourceManager.GetString("FE_ASYNC_DELETING", resourceCulture); }
        }

        internal static string FE_ASYNC_JOINFAILED {
            get { return ResourceManager.GetString("FE_ASYNC_JOINFAILED", resourceCulture); }
        }

        internal static string FE_ASYNC_JOINING {
            get { return ResourceManager.GetString("FE_ASYNC_JOINING", resourceCulture); }
        }

        internal static string FE_ASYNC_LEAVEFAILED {
            get { return ResourceManager.GetString("FE_ASYNC_LEAVEFAILED", resourceCulture); }
        }

        internal static string FE_ASYNC_LEAVEGAME {
            get { return ResourceManager.GetString("FE_ASYNC_LEAVEGAME", resourceCulture); }
        }

        internal static string FE_ASYNC_LEAVING {
            get { return ResourceManager.GetString("FE_ASYNC_LEAVING", resourceCulture); }
        }

        internal static string FE_ASYNC_LOADING {
            get { return ResourceManager.GetString("FE_ASYNC_LOADING", resourceCulture); }
        }

        internal static string FE_ASYNC_NUDGE {
            get { return ResourceManager.GetString("FE_ASYNC_NUDGE", resourceCulture); }
        }

        internal static string FE_ASYNC_PLAYGAME {
            get { return ResourceManager.GetString("FE_ASYNC_PLAYGAME", resourceCulture); }
        }

        internal static string FE_ASYNC_REMATCH {
            get { return ResourceManager.GetString("FE_ASYNC_REMATCH", resourceCulture); }
        }

        internal static string FE_ASYNC_SEARCH {
            get { return ResourceManager.GetString("FE_ASYNC_SEARCH", resourceCulture); }
        }

        internal static string FE_ASYNC_SEARCHFAILED {
            get { return ResourceManager.GetString("FE_ASYNC_SEARCHFAILED", resourceCulture); }
        }

        internal static string FE_ASYNC_SEARCHING {
            get { return ResourceManager.GetString("FE_ASYNC_SEARCHING", resourceCulture); }
        }

        internal static string FE_ASYNC_SENDTURNFAILED {
            get { return ResourceManager.GetString("FE_ASYNC_SENDTURNFAILED", resourceCulture); }
        }

        internal static string FE_ASYNC_SENDTURNFAILED_MULTIPLE {
            get { return ResourceManager.GetString("FE_ASYNC_SENDTURNFAILED_MULTIPLE", resourceCulture); }
        }

        internal static string FE_ASYNC_SERVERCONNECTFAIL {
            get { return ResourceManager.GetString("FE_ASYNC_SERVERCONNECTFAIL", resourceCulture); }
        }

        internal static string FE_ASYNC_SERVERCONNECTING {
            get { return ResourceManager.GetString("FE_ASYNC_SERVERCONNECTING", resourceCulture); }
        }

        internal static string FE_ASYNC_STARTFAILED {
            get { return ResourceManager.GetString("FE_ASYNC_STARTFAILED", resourceCulture); }
        }

        internal static string FE_ASYNC_STARTING {
            get { return ResourceManager.GetString("FE_ASYNC_STARTING", resourceCulture); }
        }

        internal static string FE_ASYNC_STATUS_FINDINGPLAYERS {
            get { return ResourceManager.GetString("FE_ASYNC_STATUS_FINDINGPLAYERS", resourceCulture); }
        }

        internal static string FE_ASYNC_STATUS_LOADING {
            get { return ResourceManager.GetString("FE_ASYNC_STATUS_LOADING", resourceCulture); }
        }

        internal static string FE_ASYNC_STATUS_PLAY {
            get { return ResourceManager.GetString("FE_ASYNC_STATUS_PLAY", resourceCulture); }
        }

        internal static string FE_ASYNC_STATUS_THEIRTURN {
            get { return ResourceManager.GetString("FE_ASYNC_STATUS_THEIRTURN", resourceCulture); }
        }

        internal static string FE_ASYNC_STATUS_WAITING {
            get { return ResourceManager.GetString("FE_ASYNC_STATUS_WAITING", resourceCulture); }
        }

        internal static string FE_ASYNGAMELIST_COL_DATE {
            get { return ResourceManager.GetString("FE_ASYNGAMELIST_COL_DATE", resourceCulture); }
        }

        internal static string FE_ASYNGAMELIST_COL_LASTUPDATE {
            get { return ResourceManager.GetString("FE_ASYNGAMELIST_COL_LASTUPDATE", resourceCulture); }
        }

        internal static string FE_ASYNGAMELIST_COL_MAP {
            get { return ResourceManager.GetString("FE_ASYNGAMELIST_COL_MAP", resourceCulture); }
        }

        internal static string FE_ASYNGAMELIST_COL_NUM {
            get { return ResourceManager.GetString("FE_ASYNGAMELIST_COL_NUM", resourceCulture); }
        }

        internal static string FE_ASYNGAMELIST_COL_PLAYERS {
            get { return ResourceManager.GetString("FE_ASYNGAMELIST_COL_PLAYERS", resourceCulture); }
        }

        internal static string FE_ASYNGAMELIST_COL_STATUS {
            get { return ResourceManager.GetString("FE_ASYNGAMELIST_COL_STATUS", resourceCulture); }
        }

        internal static string FE_BACK {
            get { return ResourceManager.GetString("FE_BACK", resourceCulture); }
        }

        internal static string FE_CAMPAIGN_DELETEGAME {
            get { return ResourceManager.GetString("FE_CAMPAIGN_DELETEGAME", resourceCulture); }
        }

        internal static string FE_CREATEGAME {
            get { return ResourceManager.GetString("FE_CREATEGAME", resourceCulture); }
        }

        internal static string FE_EMAIL_US {
            get { return ResourceManager.GetString("FE_EMAIL_US", resourceCulture); }
        }

        internal static string FE_GAMETYPE_ANY {
            get { return ResourceManager.GetString("FE_GAMETYPE_ANY", resourceCulture); }
        }

        internal static string FE_GAMETYPE_DEATHMATCH {
            get { return ResourceManager.GetString("FE_GAMETYPE_DEATHMATCH", resourceCulture); }
        }

        internal static string FE_GAMETYPE_TEAMDEATHMATCH {
            get { return ResourceManager.GetString("FE_GAMETYPE_TEAMDEATHMATCH", resourceCulture); }
        }

        internal static string FE_IOS_GAME_CENTER {
            get { return ResourceManager.GetString("FE_IOS_GAME_CENTER", resourceCulture); }
        }

        internal static string FE_IOS_RATE {
            get { return ResourceManager.GetString("FE_IOS_RATE", resourceCulture); }
        }

        internal static string FE_IOS_RATE_INVITATION {
            get { return ResourceManager.GetString("FE_IOS_RATE_INVITATION", resourceCulture); }
        }

        internal static string FE_IOS_RATE_LATER {
            get { return ResourceManager.GetString("FE_IOS_RATE_LATER", resourceCulture); }
        }

        internal static string FE_IOS_RATE_NOTHANKS {
            get { return ResourceManager.GetString("FE_IOS_RATE_NOTHANKS", resourceCulture); }
        }

        internal static string FE_LOAD_GAME {
            get { return ResourceManager.GetString("FE_LOAD_GAME", resourceCulture); }
        }

        internal static string FE_MAPSELECT {
            get { return ResourceManager.GetString("FE_MAPSELECT", resourceCulture); }
        }

        internal static string FE_MAPSELECT_ANY {
            get { return ResourceManager.GetString("FE_MAPSELECT_ANY", resourceCulture); }
        }

        internal static string FE_MAPSELECT_RANDOM {
            get { return ResourceManager.GetString("FE_MAPSELECT_RANDOM", resourceCulture); }
        }

        internal static string FE_MATCH_ADD_HOTSEAT {
            get { return ResourceManager.GetString("FE_MATCH_ADD_HOTSEAT", resourceCulture); }
        }

        internal static string FE_MATCH_ADD_HOTSEAT_ONLINE {
            get { return ResourceManager.GetString("FE_MATCH_ADD_HOTSEAT_ONLINE", resourceCulture); }
        }

        internal static string FE_MATCH_ADD_PLAYER {
            get { return ResourceManager.GetString("FE_MATCH_ADD_PLAYER", resourceCulture); }
        }

        internal static string FE_MATCH_CANCEL {
            get { return ResourceManager.GetString("FE_MATCH_CANCEL", resourceCulture); }
        }

        internal static string FE_MATCH_CONTINUE {
            get { return ResourceManager.GetString("FE_MATCH_CONTINUE", resourceCulture); }
        }

        internal static string FE_MATCH_LOCAL {
            get { return ResourceManager.GetString("FE_MATCH_LOCAL", resourceCulture); }
        }

        internal static string FE_MATCH_LOCALPC {
            get { return ResourceManager.GetString("FE_MATCH_LOCALPC", resourceCulture); }
        }

        internal static string FE_MATCH_LOCALPHONE {
            get { return ResourceManager.GetString("FE_MATCH_LOCALPHONE", resourceCulture); }
        }

        internal static string FE_MATCH_NUMARMIES {
            get { return ResourceManager.GetString("FE_MATCH_NUMARMIES", resourceCulture); }
        }

        internal static string FE_MATCH_NUMHUMANS {
            get { return ResourceManager.GetString("FE_MATCH_NUMHUMANS", resourceCulture); }
        }

        internal static string FE_MATCH_PLAYER {
            get { return ResourceManager.GetString("FE_MATCH_PLAYER", resourceCulture); }
        }

        internal static string FE_MATCH_PLAYERREADY {
            get { return ResourceManager.GetString("FE_MATCH_PLAYERREADY", resourceCulture); }
        }

        internal static string FE_MATCH_PLAYERTEAM1READY {
            get { return ResourceManager.GetString("FE_MATCH_PLAYERTEAM1READY", resourceCulture); }
        }

        internal static string FE_MATCH_PLAYERTEAM2READY {
            get { return ResourceManager.GetString("FE_MATCH_PLAYERTEAM2READY", resourceCulture); }
        }

        internal static string FE_MATCH_PRESSSTART {
            get { return ResourceManager.GetString("FE_MATCH_PRESSSTART", resourceCulture); }
        }

        internal static string FE_MATCH_RANKED {
            get { return ResourceManager.GetString("FE_MATCH_RANKED", resourceCulture); }
        }

        internal static string FE_MATCH_SELECT {
            get { return ResourceManager.GetString("FE_MATCH_SELECT", resourceCulture); }
        }

        internal static string FE_MATCH_TEAM1 {
            get { return ResourceManager.GetString("FE_MATCH_TEAM1", resourceCulture); }
        }

        internal static string FE_MATCH_TEAM2 {
            get { return ResourceManager.GetString("FE_MATCH_TEAM2", resourceCulture); }
        }

        internal static string FE_MP_ASYNC {
            get { return ResourceManager.GetString("FE_MP_ASYNC", resourceCulture); }
        }

        internal static string FE_MP_ASYNC_DESC {
            get { return ResourceManager.GetString("FE_MP_ASYNC_DESC", resourceCulture); }
        }

        internal static string FE_MP_LOCAL_DESC {
            get { return ResourceManager.GetString("FE_MP_LOCAL_DESC", resourceCulture); }
        }

        internal static string FE_MP_REALTIME {
            get { return ResourceManager.GetString("FE_MP_REALTIME", resourceCulture); }
        }

        internal static string FE_MP_REALTIME_DESC {
            get { return ResourceManager.GetString("FE_MP_REALTIME_DESC", resourceCulture); }
        }

        internal static string FE_NET_CHANGEOPTIONS {
            get { return ResourceManager.GetString("FE_NET_CHANGEOPTIONS", resourceCulture); }
        }

        internal static string FE_NET_CREATEMATCH {
            get { return ResourceManager.GetString("FE_NET_CREATEMATCH", resourceCulture); }
        }

        internal static string FE_NET_JOIN_JOINGAME {
            get { return ResourceManager.GetString("FE_NET_JOIN_JOINGAME", resourceCulture); }
        }

        internal static string FE_NET_JOINFAILED {
            get { return ResourceManager.GetString("FE_NET_JOINFAILED", resourceCulture); }
        }

        internal static string FE_NET_JOINMATCH {
            get { return ResourceManager.GetString("FE_NET_JOINMATCH", resourceCulture); }
        }

        internal static string FE_NET_KEEPSEARCHING {
            get { return ResourceManager.GetString("FE_NET_KEEPSEARCHING", resourceCulture); }
        }

        internal static string FE_NET_MATCH_INVITE {
            get { return ResourceManager.GetString("FE_NET_MATCH_INVITE", resourceCulture); }
        }

        internal static string FE_NET_MATCH_LAN {
            get { return ResourceManager.GetString("FE_NET_MATCH_LAN", resourceCulture); }
        }

        internal static string FE_NET_MATCH_PRIVATESLOTS {
            get { return ResourceManager.GetString("FE_NET_MATCH_PRIVATESLOTS", resourceCulture); }
        }

        internal static string FE_NET_MATCH_READY {
            get { return ResourceManager.GetString("FE_NET_MATCH_READY", resourceCulture); }
        }

        internal static string FE_NET_MATCH_SYSTEMLINK {
            get { return ResourceManager.GetString("FE_NET_MATCH_SYSTEMLINK", resourceCulture); }
        }

        internal static string FE_NET_MATCH_TYPE {
            get { return ResourceManager.GetString("FE_NET_MATCH_TYPE", resourceCulture); }
        }

        internal static string FE_NET_MSG_GUESTFALLBACK {
            get { return ResourceManager.GetString("FE_NET_MSG_GUESTFALLBACK", resourceCulture); }
        }

        internal static string FE_NET_MSG_JOINING {
            get { return ResourceManager.GetString("FE_NET_MSG_JOINING", resourceCulture); }
        }

        internal static string FE_NET_MSG_NOASYNCSESSIONS {
            get { return ResourceManager.GetString("FE_NET_MSG_NOASYNCSESSIONS", resourceCulture); }
        }

        internal static string FE_NET_MSG_NOGAMES {
            get { return ResourceManager.GetString("FE_NET_MSG_NOGAMES", resourceCulture); }
        }

        internal static string FE_NET_MSG_SEARCHING {
            get { return ResourceManager.GetString("FE_NET_MSG_SEARCHING", resourceCulture); }
        }

        internal static string FE_NET_MSG_SIGNINGOLD {
            get { return ResourceManager.GetString("FE_NET_MSG_SIGNINGOLD", resourceCulture); }
        }

        internal static string FE_NET_MSG_SIGNINLIVE {
            get { return ResourceManager.GetString("FE_NET_MSG_SIGNINLIVE", resourceCulture); }
        }

        internal static string FE_NET_QUICKMATCH {
            get { return ResourceManager.GetString("FE_NET_QUICKMATCH", resourceCulture); }
        }

        internal static string FE_NET_SIGNIN {
            get { return ResourceManager.GetString("FE_NET_SIGNIN", resourceCulture); }
        }

        internal static string FE_NET_SIGNINS_JOIN {
            get { return ResourceManager.GetString("FE_NET_SIGNINS_JOIN", resourceCulture); }
        }

        internal static string FE_NET_SIGNINS_JOINED {
            get { return ResourceManager.GetString("FE_NET_SIGNINS_JOINED", resourceCulture); }
        }

        internal static string FE_NET_SIGNINS_NOTJOINED {
            get { return ResourceManager.GetString("FE_NET_SIGNINS_NOTJOINED", resourceCulture); }
        }

        internal static string FE_NET_SIGNINS_TITLE {
            get { return ResourceManager.GetString("FE_NET_SIGNINS_TITLE", resourceCulture); }
        }

        internal static string FE_NET_VIEWGAMERCARDS {
            get { return ResourceManager.GetString("FE_NET_VIEWGAMERCARDS", resourceCulture); }
        }

        internal static string FE_NUMARMIES_2 {
            get { return ResourceManager.GetString("FE_NUMARMIES_2", resourceCulture); }
        }

        internal static string FE_NUMARMIES_3 {
            get { return ResourceManager.GetString("FE_NUMARMIES_3", resourceCulture); }
        }

        internal static string FE_NUMARMIES_4 {
            get { return ResourceManager.GetString("FE_NUMARMIES_4", resourceCulture); }
        }

        internal static string FE_NUMARMIES_ANY {
            get { return ResourceManager.GetString("FE_NUMARMIES_ANY", resourceCulture); }
        }

        internal static string FE_PRESS_START {
            get { return ResourceManager.GetString("FE_PRESS_START", resourceCulture); }
        }

        internal static string FE_ROUNDTIME {
            get { return ResourceManager.GetString("FE_ROUNDTIME", resourceCulture); }
        }

        internal static string FE_ROUNDTIME_120 {
            get { return ResourceManager.GetString("FE_ROUNDTIME_120", resourceCulture); }
        }

        internal static string FE_ROUNDTIME_20 {
            get { return ResourceManager.GetString("FE_ROUNDTIME_20", resourceCulture); }
        }

        internal static string FE_ROUNDTIME_30 {
            get { return ResourceManager.GetString("FE_ROUNDTIME_30", resourceCulture); }
        }

        internal static string FE_ROUNDTIME_45 {
            get { return ResourceManager.GetString("FE_ROUNDTIME_45", resourceCulture); }
        }

        internal static string FE_ROUNDTIME_60 {
            get { return ResourceManager.GetString("FE_ROUNDTIME_60", resourceCulture); }
        }

        internal static string FE_ROUNDTIME_90 {
            get { return ResourceManager.GetString("FE_ROUNDTIME_90", resourceCulture); }
        }

        internal static string FE_ROUNDTIME_ANY {
            get { return ResourceManager.GetString("FE_ROUNDTIME_ANY", resourceCulture); }
        }

        internal static string FE_ROUNDTIME_LIMITED {
            get { return ResourceManager.GetString("FE_ROUNDTIME_LIMITED", resourceCulture); }
        }

        internal static string FE_ROUNDTIME_NONE {
            get { return ResourceManager.GetString("FE_ROUNDTIME_NONE", resourceCulture); }
        }

        internal static string FE_SAVE_GAME {
            get { return ResourceManager.GetString("FE_SAVE_GAME", resourceCulture); }
        }

        internal static string FE_SELECT {
            get { return ResourceManager.GetString("FE_SELECT", resourceCulture); }
        }

        internal static string FE_SIGNOUT {
            get { return ResourceManager.GetString("FE_SIGNOUT", resourceCulture); }
        }

        internal static string FE_SINGLEPLAYER_LOAD {
            get { return ResourceManager.GetString("FE_SINGLEPLAYER_LOAD", resourceCulture); }
        }

        internal static string FE_SINGLEPLAYER_NEW {
            get { return ResourceManager.GetString("FE_SINGLEPLAYER_NEW", resourceCulture); }
        }

        internal static string FE_SINGLEPLAYER_RESUME {
            get { return ResourceManager.GetString("FE_SINGLEPLAYER_RESUME", resourceCulture); }
        }

        internal static string FE_START_CAMPAIGN {
            get { return ResourceManager.GetString("FE_START_CAMPAIGN", resourceCulture); }
        }

        internal static string FE_START_MULTIPLAYER {
            get { return ResourceManager.GetString("FE_START_MULTIPLAYER", resourceCulture); }
        }

        internal static string FE_START_QUIT {
            get { return ResourceManager.GetString("FE_START_QUIT", resourceCulture); }
        }

        internal static string FE_STARTINGRICE {
            get { return ResourceManager.GetString("FE_STARTINGRICE", resourceCulture); }
        }

        internal static string FE_STORE_STEAM {
            get { return ResourceManager.GetString("FE_STORE_STEAM", resourceCulture); }
        }

        internal static string FE_TECHSUPPORT {
            get { return ResourceManager.GetString("FE_TECHSUPPORT", resourceCulture); }
        }
    }
}
