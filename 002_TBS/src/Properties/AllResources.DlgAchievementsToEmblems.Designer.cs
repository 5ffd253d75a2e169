namespace TBS.Properties {
    internal partial class AllResources {
        
        internal static string DLG_ACHIEVEMENTS_TEXT22 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT22", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT23 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT23", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT24 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT24", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT25 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT25", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT26 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT26", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT27 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT27", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT3 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT3", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT4 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT4", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT5 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT5", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT6 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT6", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT7 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT7", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT8 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT8", resourceCulture);
            }
        }
        
        internal static string DLG_ACHIEVEMENTS_TEXT9 {
            get {
                return ResourceManager.GetString("DLG_ACHIEVEMENTS_TEXT9", resourceCulture);
            }
        }
        
        internal static string DLG_ALLIANCE_ACCEPT {
            get {
                return ResourceManager.GetString("DLG_ALLIANCE_ACCEPT", resourceCulture);
            }
        }
        
        internal static string DLG_ALLIANCE_ACCEPT_TRIBUTEDEMAND {
            get {
                return ResourceManager.GetString("DLG_ALLIANCE_ACCEPT_TRIBUTEDEMAND", resourceCulture);
            }
        }
        
        internal static string DLG_ALLIANCE_ACCEPT_TRIBUTEOFFER {
            get {
                return ResourceManager.GetString("DLG_ALLIANCE_ACCEPT_TRIBUTEOFFER", resourceCulture);
            }
        }
        
        internal static string DLG_ALLIANCE_ACCEPTED {
            get {
                return ResourceManager.GetString("DLG_ALLIANCE_ACCEPTED", resourceCulture);
            }
        }
        
        internal static string DLG_ALLIANCE_BREAK {
            get {
                return ResourceManager.GetString("DLG_ALLIANCE_BREAK", resourceCulture);
            }
        }
        
        internal static string DLG_ALLIANCE_BROKEN {
            get {
                return ResourceManager.GetString("DLG_ALLIANCE_BROKEN", resourceCulture);
            }
        }
        
        internal static string DLG_ALLIANCE_NORICE {
            get {
                return ResourceManager.GetString("DLG_ALLIANCE_NORICE", resourceCulture);
            }
        }
        
        internal static string DLG_ALLIANCE_OFFER_DEMANDRICE {
            get {
                return ResourceManager.GetString("DLG_ALLIANCE_OFFER_DEMANDRICE", resourceCulture);
            }
        }
        
        internal static string DLG_ALLIANCE_OFFER_OFFERRICE {
            get {
                return ResourceManager.GetString("DLG_ALLIANCE_OFFER_OFFERRICE", resourceCulture);
            }
        }
        
        internal static string DLG_ALLIANCE_OFFER_PROMPT {
            get {
                return ResourceManager.GetString("DLG_ALLIANCE_OFFER_PROMPT", resourceCulture);
            }
        }
        
        internal static string DLG_ALLIANCE_REJECTED {
            get {
                return ResourceManager.GetString("DLG_ALLIANCE_REJECTED", resourceCulture);
            }
        }
        
        internal static string DLG_AREYOUSURE {
            get {
                return ResourceManager.GetString("DLG_AREYOUSURE", resourceCulture);
            }
        }
        
        internal static string DLG_ASYNC_DATASENT {
            get {
                return ResourceManager.GetString("DLG_ASYNC_DATASENT", resourceCulture);
            }
        }
        
        internal static string DLG_ASYNC_MAXGAMEERROR {
            get {
                return ResourceManager.GetString("DLG_ASYNC_MAXGAMEERROR", resourceCulture);
            }
        }
        
        internal static string DLG_ASYNC_PLAYERQUIT {
            get {
                return ResourceManager.GetString("DLG_ASYNC_PLAYERQUIT", resourceCulture);
            }
        }
        
        internal static string DLG_ASYNC_POPUP_NEWGAME {
            get {
                return ResourceManager.GetString("DLG_ASYNC_POPUP_NEWGAME", resourceCulture);
            }
        }
        
        internal static string DLG_ASYNC_POPUP_NEWGAMES {
            get {
                return ResourceManager.GetString("DLG_ASYNC_POPUP_NEWGAMES", resourceCulture);
            }
        }
        
        internal static string DLG_ASYNC_QUEUED {
            get {
                return ResourceManager.GetString("DLG_ASYNC_QUEUED", resourceCulture);
            }
        }
        
        internal static string DLG_ASYNC_SENDFAILED {
            get {
                return ResourceManager.GetString("DLG_ASYNC_SENDFAILED", resourceCulture);
            }
        }
        
        internal static string DLG_ASYNC_TURNCOMPLETE {
            get {
                return ResourceManager.GetString("DLG_ASYNC_TURNCOMPLETE", resourceCulture);
            }
        }
        
        internal static string DLG_AWAKEN {
            get {
                return ResourceManager.GetString("DLG_AWAKEN", resourceCulture);
            }
        }
        
        internal static string DLG_BACK {
            get {
                return ResourceManager.GetString("DLG_BACK", resourceCulture);
            }
        }
        
        internal static string DLG_BUY_ACHIEVEMENT {
            get {
                return ResourceManager.GetString("DLG_BUY_ACHIEVEMENT", resourceCulture);
            }
        }
        
        internal static string DLG_BUY_CHEEVO_SUBTEXT {
            get {
                return ResourceManager.GetString("DLG_BUY_CHEEVO_SUBTEXT", resourceCulture);
            }
        }
        
        internal static string DLG_BUY_CONTINUE {
            get {
                return ResourceManager.GetString("DLG_BUY_CONTINUE", resourceCulture);
            }
        }
        
        internal static string DLG_BUY_EXIT {
            get {
                return ResourceManager.GetString("DLG_BUY_EXIT", resourceCulture);
            }
        }
        
        internal static string DLG_BUY_LATER {
            get {
                return ResourceManager.GetString("DLG_BUY_LATER", resourceCulture);
            }
        }
        
        internal static string DLG_BUY_NET {
            get {
                return ResourceManager.GetString("DLG_BUY_NET", resourceCulture);
            }
        }
        
        internal static string DLG_BUY_NET_SUBTEXT {
            get {
                return ResourceManager.GetString("DLG_BUY_NET_SUBTEXT", resourceCulture);
            }
        }
        
        internal static string DLG_BUY_NEXT {
            get {
                return ResourceManager.GetString("DLG_BUY_NEXT", resourceCulture);
            }
        }
        
        internal static string DLG_BUY1_B1 {
            get {
                return ResourceManager.GetString("DLG_BUY1_B1", resourceCulture);
            }
        }
        
        internal static string DLG_BUY1_B2 {
            get {
                return ResourceManager.GetString("DLG_BUY1_B2", resourceCulture);
            }
        }
        
        internal static string DLG_BUY1_B3 {
            get {
                return ResourceManager.GetString("DLG_BUY1_B3", resourceCulture);
            }
        }
        
        internal static string DLG_BUY1_B4 {
            get {
                return ResourceManager.GetString("DLG_BUY1_B4", resourceCulture);
            }
        }
        
        internal static string DLG_BUY1_B5 {
            get {
                return ResourceManager.GetString("DLG_BUY1_B5", resourceCulture);
            }
        }
        
        internal static string DLG_BUY1_DOWNLOAD {
            get {
                return ResourceManager.GetString("DLG_BUY1_DOWNLOAD", resourceCulture);
            }
        }
        
        internal static string DLG_BUY1_H1 {
            get {
                return ResourceManager.GetString("DLG_BUY1_H1", resourceCulture);
            }
        }
        
        internal static string DLG_BUY2_A1 {
            get {
                return ResourceManager.GetString("DLG_BUY2_A1", resourceCulture);
            }
        }
        
        internal static string DLG_BUY2_A2 {
            get {
                return ResourceManager.GetString("DLG_BUY2_A2", resourceCulture);
            }
        }
        
        internal static string DLG_BUY2_A3 {
            get {
                return ResourceManager.GetString("DLG_BUY2_A3", resourceCulture);
            }
        }
        
        internal static string DLG_BUY2_Q1 {
            get {
                return ResourceManager.GetString("DLG_BUY2_Q1", resourceCulture);
            }
        }
        
        internal static string DLG_BUY2_Q2 {
            get {
                return ResourceManager.GetString("DLG_BUY2_Q2", resourceCulture);
            }
        }
        
        internal static string DLG_BUY2_Q3 {
            get {
                return ResourceManager.GetString("DLG_BUY2_Q3", resourceCulture);
            }
        }
        
        internal static string DLG_BUY2_TITLE {
            get {
                return ResourceManager.GetString("DLG_BUY2_TITLE", resourceCulture);
            }
        }
        
        internal static string DLG_BUY3_B1 {
            get {
                return ResourceManager.GetString("DLG_BUY3_B1", resourceCulture);
            }
        }
        
        internal static string DLG_BUY3_B10 {
            get {
                return ResourceManager.GetString("DLG_BUY3_B10", resourceCulture);
            }
        }
        
        internal static string DLG_BUY3_B11 {
            get {
                return ResourceManager.GetString("DLG_BUY3_B11", resourceCulture);
            }
        }
        
        internal static string DLG_BUY3_B12 {
            get {
                return ResourceManager.GetString("DLG_BUY3_B12", resourceCulture);
            }
        }
        
        internal static string DLG_BUY3_B2 {
            get {
                return ResourceManager.GetString("DLG_BUY3_B2", resourceCulture);
            }
        }
        
        internal static string DLG_BUY3_B3 {
            get {
                return ResourceManager.GetString("DLG_BUY3_B3", resourceCulture);
            }
        }
        
        internal static string DLG_BUY3_B4 {
            get {
                return ResourceManager.GetString("DLG_BUY3_B4", resourceCulture);
            }
        }
        
        internal static string DLG_BUY3_B5 {
            get {
                return ResourceManager.GetString("DLG_BUY3_B5", resourceCulture);
            }
        }
        
        internal static string DLG_BUY3_B6 {
            get {
                return ResourceManager.GetString("DLG_BUY3_B6", resourceCulture);
            }
        }
        
        internal static string DLG_BUY3_B7 {
            get {
                return ResourceManager.GetString("DLG_BUY3_B7", resourceCulture);
            }
        }
        
        internal static string DLG_BUY3_B8 {
            get {
                return ResourceManager.GetString("DLG_BUY3_B8", resourceCulture);
            }
        }
        
        internal static string DLG_BUY3_B9 {
            get {
                return ResourceManager.GetString("DLG_BUY3_B9", resourceCulture);
            }
        }
        
        internal static string DLG_BUY3_PROMPT {
            get {
                return ResourceManager.GetString("DLG_BUY3_PROMPT", resourceCulture);
            }
        }
        
        internal static string DLG_BUY3_TITLE {
            get {
                return ResourceManager.GetString("DLG_BUY3_TITLE", resourceCulture);
            }
        }
        
        internal static string DLG_BUYGAME_FAIL {
            get {
                return ResourceManager.GetString("DLG_BUYGAME_FAIL", resourceCulture);
            }
        }
        
        internal static string DLG_BUYGAME_SIGNIN {
            get {
                return ResourceManager.GetString("DLG_BUYGAME_SIGNIN", resourceCulture);
            }
        }
        
        internal static string DLG_BUYGAME_SIGNIN_XBL {
            get {
                return ResourceManager.GetString("DLG_BUYGAME_SIGNIN_XBL", resourceCulture);
            }
        }
        
        internal static string DLG_CANCEL {
            get {
                return ResourceManager.GetString("DLG_CANCEL", resourceCulture);
            }
        }
        
        internal static string DLG_CONFIRM {
            get {
                return ResourceManager.GetString("DLG_CONFIRM", resourceCulture);
            }
        }
        
        internal static string DLG_CONTACTUS {
            get {
                return ResourceManager.GetString("DLG_CONTACTUS", resourceCulture);
            }
        }
        
        internal static string DLG_CONTACTUS_DESC {
            get {
                return ResourceManager.GetString("DLG_CONTACTUS_DESC", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_CAMERA {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_CAMERA", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_CANCEL {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_CANCEL", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_CHAT {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_CHAT", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_CYCLEUNITS {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_CYCLEUNITS", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_DOUBLETAP {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_DOUBLETAP", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_EAT {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_EAT", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_EATSKULL_HAUNT {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_EATSKULL_HAUNT", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_ENDTURN {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_ENDTURN", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_ESCAPEKEY {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_ESCAPEKEY", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_HAUNT {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_HAUNT", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_KEY_B {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_KEY_B", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_KEY_ENTER {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_KEY_ENTER", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_KEY_ESCAPE {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_KEY_ESCAPE", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_KEY_I {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_KEY_I", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_KEY_SPACE {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_KEY_SPACE", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_KEY_X {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_KEY_X", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_KEY_Y {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_KEY_Y", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_LEFTMOUSE {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_LEFTMOUSE", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_MOVESELECT {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_MOVESELECT", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_MWHEEL {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_MWHEEL", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_ORDER {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_ORDER", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_PAUSE {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_PAUSE", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_PINCH {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_PINCH", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_PLAYERINFO {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_PLAYERINFO", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_RIGHTMOUSE {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_RIGHTMOUSE", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_SPACE {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_SPACE", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_TOUCH {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_TOUCH", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_TOUCHDRAG {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_TOUCHDRAG", resourceCulture);
            }
        }
        
        internal static string DLG_CONTROLS_TRIGGERS {
            get {
                return ResourceManager.GetString("DLG_CONTROLS_TRIGGERS", resourceCulture);
            }
        }
        
        internal static string DLG_CRAFT_EMBLEMS {
            get {
                return ResourceManager.GetString("DLG_CRAFT_EMBLEMS", resourceCulture);
            }
        }
        
        internal static string DLG_CUTSCENE_RESUME {
            get {
                return ResourceManager.GetString("DLG_CUTSCENE_RESUME", resourceCulture);
            }
        }
        
        internal static string DLG_CUTSCENE_SKIP {
            get {
                return ResourceManager.GetString("DLG_CUTSCENE_SKIP", resourceCulture);
            }
        }
        
        internal static string DLG_DELETE_CAMPAIGN {
            get {
                return ResourceManager.GetString("DLG_DELETE_CAMPAIGN", resourceCulture);
            }
        }
        
        internal static string DLG_DELETE_MP2 {
            get {
                return ResourceManager.GetString("DLG_DELETE_MP2", resourceCulture);
            }
        }
        
        internal static string DLG_DELETE_MP3 {
            get {
                return ResourceManager.GetString("DLG_DELETE_MP3", resourceCulture);
            }
        }
        
        internal static string DLG_DELETE_MP4 {
            get {
                return ResourceManager.GetString("DLG_DELETE_MP4", resourceCulture);
            }
        }
        
        internal static string DLG_DIE_AGAIN_HELP {
            get {
                return ResourceManager.GetString("DLG_DIE_AGAIN_HELP", resourceCulture);
            }
        }
        
        internal static string DLG_DOWNLOADING {
            get {
                return ResourceManager.GetString("DLG_DOWNLOADING", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEM_CANT_FORGE {
            get {
                return ResourceManager.GetString("DLG_EMBLEM_CANT_FORGE", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEM_RANK_0 {
            get {
                return ResourceManager.GetString("DLG_EMBLEM_RANK_0", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEM_RANK_1 {
            get {
                return ResourceManager.GetString("DLG_EMBLEM_RANK_1", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEM_RANK_2 {
            get {
                return ResourceManager.GetString("DLG_EMBLEM_RANK_2", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEM_RANK_3 {
            get {
                return ResourceManager.GetString("DLG_EMBLEM_RANK_3", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEM_RANK_SELECT_TITLE {
            get {
                return ResourceManager.GetString("DLG_EMBLEM_RANK_SELECT_TITLE", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEM_RARITY_HELP {
            get {
                return ResourceManager.GetString("DLG_EMBLEM_RARITY_HELP", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEM_SELECT_HELP {
            get {
                return ResourceManager.GetString("DLG_EMBLEM_SELECT_HELP", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_EARNED {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_EARNED", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT00 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT00", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT01 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT01", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT02 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT02", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT03 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT03", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT04 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT04", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT05 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT05", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT06 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT06", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT07 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT07", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT08 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT08", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT09 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT09", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT10 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT10", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT11 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT11", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT12 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT12", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT13 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT13", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT14 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT14", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT15 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT15", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT16 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT16", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT17 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT17", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT18 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT18", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT19 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT19", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT20 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT20", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT21 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT21", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT22 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT22", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT23 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT23", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT24 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT24", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT25 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT25", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT26 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT26", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT27 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT27", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT28 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT28", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT29 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT29", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT30 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT30", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT31 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT31", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT32 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT32", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT33 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT33", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT34 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT34", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT35 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT35", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT36 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT36", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT37 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT37", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT38 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT38", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT39 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT39", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT40 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT40", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT41 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT41", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT42 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT42", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT43 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT43", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT44 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT44", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT45 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT45", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT46 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT46", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT47 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT47", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT48 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT48", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT49 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT49", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT50 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT50", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT51 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT51", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT52 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT52", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT53 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT53", resourceCulture);
            }
        }
        
        internal static string DLG_EMBLEMS_TEXT54 {
            get {
                return ResourceManager.GetString("DLG_EMBLEMS_TEXT54", resourceCulture);
            }
        }
    }
}
