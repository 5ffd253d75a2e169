namespace TBS.Properties {
    internal partial class AllResources {
        
        /// <summary>
        ///   Returns a localized string for TT_HAUNTSUMMONSHRINE.
        /// </summary>
        internal static string TT_HAUNTSUMMONSHRINE {
            get {
                return ResourceManager.GetString("TT_HAUNTSUMMONSHRINE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_ITEMDISCOVERED.
        /// </summary>
        internal static string TT_ITEMDISCOVERED {
            get {
                return ResourceManager.GetString("TT_ITEMDISCOVERED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_ITEMDRINK.
        /// </summary>
        internal static string TT_ITEMDRINK {
            get {
                return ResourceManager.GetString("TT_ITEMDRINK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_ITEMDRINK_KEYBD.
        /// </summary>
        internal static string TT_ITEMDRINK_KEYBD {
            get {
                return ResourceManager.GetString("TT_ITEMDRINK_KEYBD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_KEYBOARDMOVE.
        /// </summary>
        internal static string TT_KEYBOARDMOVE {
            get {
                return ResourceManager.GetString("TT_KEYBOARDMOVE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_LEDGEATTACKPROMPT.
        /// </summary>
        internal static string TT_LEDGEATTACKPROMPT {
            get {
                return ResourceManager.GetString("TT_LEDGEATTACKPROMPT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_LEDGEKNOCKOFF.
        /// </summary>
        internal static string TT_LEDGEKNOCKOFF {
            get {
                return ResourceManager.GetString("TT_LEDGEKNOCKOFF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_LSTICKMOVE1.
        /// </summary>
        internal static string TT_LSTICKMOVE1 {
            get {
                return ResourceManager.GetString("TT_LSTICKMOVE1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_LSTICKMOVE2.
        /// </summary>
        internal static string TT_LSTICKMOVE2 {
            get {
                return ResourceManager.GetString("TT_LSTICKMOVE2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_MONKS_EAT_SKULLS.
        /// </summary>
        internal static string TT_MONKS_EAT_SKULLS {
            get {
                return ResourceManager.GetString("TT_MONKS_EAT_SKULLS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_MOVEAFTERATTACK.
        /// </summary>
        internal static string TT_MOVEAFTERATTACK {
            get {
                return ResourceManager.GetString("TT_MOVEAFTERATTACK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_MOVEAFTERATTACK2.
        /// </summary>
        internal static string TT_MOVEAFTERATTACK2 {
            get {
                return ResourceManager.GetString("TT_MOVEAFTERATTACK2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_MOVEANOTHERUNIT.
        /// </summary>
        internal static string TT_MOVEANOTHERUNIT {
            get {
                return ResourceManager.GetString("TT_MOVEANOTHERUNIT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_MOVERADIUS.
        /// </summary>
        internal static string TT_MOVERADIUS {
            get {
                return ResourceManager.GetString("TT_MOVERADIUS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_MOVERANGE.
        /// </summary>
        internal static string TT_MOVERANGE {
            get {
                return ResourceManager.GetString("TT_MOVERANGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_NOSWORDAP.
        /// </summary>
        internal static string TT_NOSWORDAP {
            get {
                return ResourceManager.GetString("TT_NOSWORDAP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_ORDER.
        /// </summary>
        internal static string TT_ORDER {
            get {
                return ResourceManager.GetString("TT_ORDER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_ORDERS1.
        /// </summary>
        internal static string TT_ORDERS1 {
            get {
                return ResourceManager.GetString("TT_ORDERS1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_ORDERS2.
        /// </summary>
        internal static string TT_ORDERS2 {
            get {
                return ResourceManager.GetString("TT_ORDERS2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_ORDERS3.
        /// </summary>
        internal static string TT_ORDERS3 {
            get {
                return ResourceManager.GetString("TT_ORDERS3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_ORDERSREMAINING.
        /// </summary>
        internal static string TT_ORDERSREMAINING {
            get {
                return ResourceManager.GetString("TT_ORDERSREMAINING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_PROGRESS1.
        /// </summary>
        internal static string TT_PROGRESS1 {
            get {
                return ResourceManager.GetString("TT_PROGRESS1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_PROGRESSMONK.
        /// </summary>
        internal static string TT_PROGRESSMONK {
            get {
                return ResourceManager.GetString("TT_PROGRESSMONK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_RICEPADDYHAUNTED1.
        /// </summary>
        internal static string TT_RICEPADDYHAUNTED1 {
            get {
                return ResourceManager.GetString("TT_RICEPADDYHAUNTED1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_RICEPADDYHAUNTED2.
        /// </summary>
        internal static string TT_RICEPADDYHAUNTED2 {
            get {
                return ResourceManager.GetString("TT_RICEPADDYHAUNTED2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_SCROLL1A.
        /// </summary>
        internal static string TT_SCROLL1A {
            get {
                return ResourceManager.GetString("TT_SCROLL1A", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_SCROLL1B.
        /// </summary>
        internal static string TT_SCROLL1B {
            get {
                return ResourceManager.GetString("TT_SCROLL1B", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_SELECTGENERAL.
        /// </summary>
        internal static string TT_SELECTGENERAL {
            get {
                return ResourceManager.GetString("TT_SELECTGENERAL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_SELECTNEWUNIT1.
        /// </summary>
        internal static string TT_SELECTNEWUNIT1 {
            get {
                return ResourceManager.GetString("TT_SELECTNEWUNIT1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_SELECTNEWUNIT2.
        /// </summary>
        internal static string TT_SELECTNEWUNIT2 {
            get {
                return ResourceManager.GetString("TT_SELECTNEWUNIT2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_SELECTOR.
        /// </summary>
        internal static string TT_SELECTOR {
            get {
                return ResourceManager.GetString("TT_SELECTOR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_SHOWRICEPADDY.
        /// </summary>
        internal static string TT_SHOWRICEPADDY {
            get {
                return ResourceManager.GetString("TT_SHOWRICEPADDY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_SHRINEHAUNTED.
        /// </summary>
        internal static string TT_SHRINEHAUNTED {
            get {
                return ResourceManager.GetString("TT_SHRINEHAUNTED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_SKULLEATEN1.
        /// </summary>
        internal static string TT_SKULLEATEN1 {
            get {
                return ResourceManager.GetString("TT_SKULLEATEN1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_SKULLEATEN2.
        /// </summary>
        internal static string TT_SKULLEATEN2 {
            get {
                return ResourceManager.GetString("TT_SKULLEATEN2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_STICKTARGET.
        /// </summary>
        internal static string TT_STICKTARGET {
            get {
                return ResourceManager.GetString("TT_STICKTARGET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_TABSELECT1.
        /// </summary>
        internal static string TT_TABSELECT1 {
            get {
                return ResourceManager.GetString("TT_TABSELECT1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_TABSELECT2.
        /// </summary>
        internal static string TT_TABSELECT2 {
            get {
                return ResourceManager.GetString("TT_TABSELECT2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_TARGET1_PRESS.
        /// </summary>
        internal static string TT_TARGET1_PRESS {
            get {
                return ResourceManager.GetString("TT_TARGET1_PRESS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_TARGET2_TOCONFIRM.
        /// </summary>
        internal static string TT_TARGET2_TOCONFIRM {
            get {
                return ResourceManager.GetString("TT_TARGET2_TOCONFIRM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_TARGETENEMYCOUNTERATTACK.
        /// </summary>
        internal static string TT_TARGETENEMYCOUNTERATTACK {
            get {
                return ResourceManager.GetString("TT_TARGETENEMYCOUNTERATTACK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_TERRAINBAMBOO.
        /// </summary>
        internal static string TT_TERRAINBAMBOO {
            get {
                return ResourceManager.GetString("TT_TERRAINBAMBOO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_TOUCHMOVE.
        /// </summary>
        internal static string TT_TOUCHMOVE {
            get {
                return ResourceManager.GetString("TT_TOUCHMOVE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_TURNFLOW_1.
        /// </summary>
        internal static string TT_TURNFLOW_1 {
            get {
                return ResourceManager.GetString("TT_TURNFLOW_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_TURNFLOW_2.
        /// </summary>
        internal static string TT_TURNFLOW_2 {
            get {
                return ResourceManager.GetString("TT_TURNFLOW_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_UNITSPAWN.
        /// </summary>
        internal static string TT_UNITSPAWN {
            get {
                return ResourceManager.GetString("TT_UNITSPAWN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_UNITSTATSA.
        /// </summary>
        internal static string TT_UNITSTATSA {
            get {
                return ResourceManager.GetString("TT_UNITSTATSA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_UNITSTATSB.
        /// </summary>
        internal static string TT_UNITSTATSB {
            get {
                return ResourceManager.GetString("TT_UNITSTATSB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_UNITSTATSC.
        /// </summary>
        internal static string TT_UNITSTATSC {
            get {
                return ResourceManager.GetString("TT_UNITSTATSC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_USECAVALRY.
        /// </summary>
        internal static string TT_USECAVALRY {
            get {
                return ResourceManager.GetString("TT_USECAVALRY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_WALLATTACKFROMBEHIND.
        /// </summary>
        internal static string TT_WALLATTACKFROMBEHIND {
            get {
                return ResourceManager.GetString("TT_WALLATTACKFROMBEHIND", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_WALLBLOCKING.
        /// </summary>
        internal static string TT_WALLBLOCKING {
            get {
                return ResourceManager.GetString("TT_WALLBLOCKING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_WALLDEFENSE.
        /// </summary>
        internal static string TT_WALLDEFENSE {
            get {
                return ResourceManager.GetString("TT_WALLDEFENSE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_WALLPREVENTSKNOCKBACK.
        /// </summary>
        internal static string TT_WALLPREVENTSKNOCKBACK {
            get {
                return ResourceManager.GetString("TT_WALLPREVENTSKNOCKBACK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for TT_WEAKENEDATTACK.
        /// </summary>
        internal static string TT_WEAKENEDATTACK {
            get {
                return ResourceManager.GetString("TT_WEAKENEDATTACK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_ARMY_BLUE.
        /// </summary>
        internal static string UI_ARMY_BLUE {
            get {
                return ResourceManager.GetString("UI_ARMY_BLUE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_ARMY_GREEN.
        /// </summary>
        internal static string UI_ARMY_GREEN {
            get {
                return ResourceManager.GetString("UI_ARMY_GREEN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_ARMY_KUROKAWA.
        /// </summary>
        internal static string UI_ARMY_KUROKAWA {
            get {
                return ResourceManager.GetString("UI_ARMY_KUROKAWA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_ARMY_ONI.
        /// </summary>
        internal static string UI_ARMY_ONI {
            get {
                return ResourceManager.GetString("UI_ARMY_ONI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_ARMY_PURPLE.
        /// </summary>
        internal static string UI_ARMY_PURPLE {
            get {
                return ResourceManager.GetString("UI_ARMY_PURPLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_ARMY_RED.
        /// </summary>
        internal static string UI_ARMY_RED {
            get {
                return ResourceManager.GetString("UI_ARMY_RED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_ARMY_SHOGUN.
        /// </summary>
        internal static string UI_ARMY_SHOGUN {
            get {
                return ResourceManager.GetString("UI_ARMY_SHOGUN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_ARMY_YELLOW.
        /// </summary>
        internal static string UI_ARMY_YELLOW {
            get {
                return ResourceManager.GetString("UI_ARMY_YELLOW", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_HELP.
        /// </summary>
        internal static string UI_HELP {
            get {
                return ResourceManager.GetString("UI_HELP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_HELP_CONTROLS.
        /// </summary>
        internal static string UI_HELP_CONTROLS {
            get {
                return ResourceManager.GetString("UI_HELP_CONTROLS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_HELP_CREDITS.
        /// </summary>
        internal static string UI_HELP_CREDITS {
            get {
                return ResourceManager.GetString("UI_HELP_CREDITS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_HELP_HOWTOPLAY.
        /// </summary>
        internal static string UI_HELP_HOWTOPLAY {
            get {
                return ResourceManager.GetString("UI_HELP_HOWTOPLAY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_HELP_SETTINGS.
        /// </summary>
        internal static string UI_HELP_SETTINGS {
            get {
                return ResourceManager.GetString("UI_HELP_SETTINGS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_HP.
        /// </summary>
        internal static string UI_HP {
            get {
                return ResourceManager.GetString("UI_HP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_LOAD_CONTINUE_TOUCH.
        /// </summary>
        internal static string UI_LOAD_CONTINUE_TOUCH {
            get {
                return ResourceManager.GetString("UI_LOAD_CONTINUE_TOUCH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_LOAD_CONTINUEBTN.
        /// </summary>
        internal static string UI_LOAD_CONTINUEBTN {
            get {
                return ResourceManager.GetString("UI_LOAD_CONTINUEBTN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_LOAD_CONTINUESPACE.
        /// </summary>
        internal static string UI_LOAD_CONTINUESPACE {
            get {
                return ResourceManager.GetString("UI_LOAD_CONTINUESPACE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_LOADING.
        /// </summary>
        internal static string UI_LOADING {
            get {
                return ResourceManager.GetString("UI_LOADING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_LOGO_ASSOCIATION.
        /// </summary>
        internal static string UI_LOGO_ASSOCIATION {
            get {
                return ResourceManager.GetString("UI_LOGO_ASSOCIATION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_MONKSPELLUNLOCK_1.
        /// </summary>
        internal static string UI_MONKSPELLUNLOCK_1 {
            get {
                return ResourceManager.GetString("UI_MONKSPELLUNLOCK_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_MONKSPELLUNLOCK_2.
        /// </summary>
        internal static string UI_MONKSPELLUNLOCK_2 {
            get {
                return ResourceManager.GetString("UI_MONKSPELLUNLOCK_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_PC_CANCELMOVE.
        /// </summary>
        internal static string UI_PC_CANCELMOVE {
            get {
                return ResourceManager.GetString("UI_PC_CANCELMOVE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_PC_CANCELORDER.
        /// </summary>
        internal static string UI_PC_CANCELORDER {
            get {
                return ResourceManager.GetString("UI_PC_CANCELORDER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_PC_CYCLE.
        /// </summary>
        internal static string UI_PC_CYCLE {
            get {
                return ResourceManager.GetString("UI_PC_CYCLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_PC_CYCLETARGET.
        /// </summary>
        internal static string UI_PC_CYCLETARGET {
            get {
                return ResourceManager.GetString("UI_PC_CYCLETARGET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_PC_DEACTIVATE.
        /// </summary>
        internal static string UI_PC_DEACTIVATE {
            get {
                return ResourceManager.GetString("UI_PC_DEACTIVATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_PC_DOWN.
        /// </summary>
        internal static string UI_PC_DOWN {
            get {
                return ResourceManager.GetString("UI_PC_DOWN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_PC_ENDTURN.
        /// </summary>
        internal static string UI_PC_ENDTURN {
            get {
                return ResourceManager.GetString("UI_PC_ENDTURN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_PC_LEFT.
        /// </summary>
        internal static string UI_PC_LEFT {
            get {
                return ResourceManager.GetString("UI_PC_LEFT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_PC_PAUSEMENU.
        /// </summary>
        internal static string UI_PC_PAUSEMENU {
            get {
                return ResourceManager.GetString("UI_PC_PAUSEMENU", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_PC_RIGHT.
        /// </summary>
        internal static string UI_PC_RIGHT {
            get {
                return ResourceManager.GetString("UI_PC_RIGHT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_PC_UP.
        /// </summary>
        internal static string UI_PC_UP {
            get {
                return ResourceManager.GetString("UI_PC_UP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_PRESENCE_CAMPAIGN.
        /// </summary>
        internal static string UI_PRESENCE_CAMPAIGN {
            get {
                return ResourceManager.GetString("UI_PRESENCE_CAMPAIGN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_PRESENCE_IDLE.
        /// </summary>
        internal static string UI_PRESENCE_IDLE {
            get {
                return ResourceManager.GetString("UI_PRESENCE_IDLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_PRESENCE_MENU.
        /// </summary>
        internal static string UI_PRESENCE_MENU {
            get {
                return ResourceManager.GetString("UI_PRESENCE_MENU", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_PRESENCE_MPASYNC.
        /// </summary>
        internal static string UI_PRESENCE_MPASYNC {
            get {
                return ResourceManager.GetString("UI_PRESENCE_MPASYNC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_PRESENCE_MPLOCAL.
        /// </summary>
        internal static string UI_PRESENCE_MPLOCAL {
            get {
                return ResourceManager.GetString("UI_PRESENCE_MPLOCAL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_PRESENCE_MPONLINE.
        /// </summary>
        internal static string UI_PRESENCE_MPONLINE {
            get {
                return ResourceManager.GetString("UI_PRESENCE_MPONLINE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_PRIVACY.
        /// </summary>
        internal static string UI_PRIVACY {
            get {
                return ResourceManager.GetString("UI_PRIVACY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_RICE.
        /// </summary>
        internal static string UI_RICE {
            get {
                return ResourceManager.GetString("UI_RICE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SCROLL_TARGET.
        /// </summary>
        internal static string UI_SCROLL_TARGET {
            get {
                return ResourceManager.GetString("UI_SCROLL_TARGET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SCROLL_VS.
        /// </summary>
        internal static string UI_SCROLL_VS {
            get {
                return ResourceManager.GetString("UI_SCROLL_VS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_AISPEED.
        /// </summary>
        internal static string UI_SETTINGS_AISPEED {
            get {
                return ResourceManager.GetString("UI_SETTINGS_AISPEED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_AISPEED_FAST.
        /// </summary>
        internal static string UI_SETTINGS_AISPEED_FAST {
            get {
                return ResourceManager.GetString("UI_SETTINGS_AISPEED_FAST", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_AISPEED_REGULAR.
        /// </summary>
        internal static string UI_SETTINGS_AISPEED_REGULAR {
            get {
                return ResourceManager.GetString("UI_SETTINGS_AISPEED_REGULAR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_ASYNCEMAIL.
        /// </summary>
        internal static string UI_SETTINGS_ASYNCEMAIL {
            get {
                return ResourceManager.GetString("UI_SETTINGS_ASYNCEMAIL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_AUTOADVANCE.
        /// </summary>
        internal static string UI_SETTINGS_AUTOADVANCE {
            get {
                return ResourceManager.GetString("UI_SETTINGS_AUTOADVANCE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_AUTOADVANCE_SPEED.
        /// </summary>
        internal static string UI_SETTINGS_AUTOADVANCE_SPEED {
            get {
                return ResourceManager.GetString("UI_SETTINGS_AUTOADVANCE_SPEED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_AUTOADVANCESPEED_FAST.
        /// </summary>
        internal static string UI_SETTINGS_AUTOADVANCESPEED_FAST {
            get {
                return ResourceManager.GetString("UI_SETTINGS_AUTOADVANCESPEED_FAST", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_AUTOADVANCESPEED_MED.
        /// </summary>
        internal static string UI_SETTINGS_AUTOADVANCESPEED_MED {
            get {
                return ResourceManager.GetString("UI_SETTINGS_AUTOADVANCESPEED_MED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_AUTOADVANCESPEED_OFF.
        /// </summary>
        internal static string UI_SETTINGS_AUTOADVANCESPEED_OFF {
            get {
                return ResourceManager.GetString("UI_SETTINGS_AUTOADVANCESPEED_OFF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_AUTOADVANCESPEED_SLOW.
        /// </summary>
        internal static string UI_SETTINGS_AUTOADVANCESPEED_SLOW {
            get {
                return ResourceManager.GetString("UI_SETTINGS_AUTOADVANCESPEED_SLOW", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_CAMPAIGNTIMER.
        /// </summary>
        internal static string UI_SETTINGS_CAMPAIGNTIMER {
            get {
                return ResourceManager.GetString("UI_SETTINGS_CAMPAIGNTIMER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_CAMPAIGNTIMER_OFF.
        /// </summary>
        internal static string UI_SETTINGS_CAMPAIGNTIMER_OFF {
            get {
                return ResourceManager.GetString("UI_SETTINGS_CAMPAIGNTIMER_OFF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_CAMPAIGNTIMER_ON.
        /// </summary>
        internal static string UI_SETTINGS_CAMPAIGNTIMER_ON {
            get {
                return ResourceManager.GetString("UI_SETTINGS_CAMPAIGNTIMER_ON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_COMMENTARY.
        /// </summary>
        internal static string UI_SETTINGS_COMMENTARY {
            get {
                return ResourceManager.GetString("UI_SETTINGS_COMMENTARY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_CONFIRM.
        /// </summary>
        internal static string UI_SETTINGS_CONFIRM {
            get {
                return ResourceManager.GetString("UI_SETTINGS_CONFIRM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_DIFFICULTY.
        /// </summary>
        internal static string UI_SETTINGS_DIFFICULTY {
            get {
                return ResourceManager.GetString("UI_SETTINGS_DIFFICULTY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_DIFFICULTY_EASY.
        /// </summary>
        internal static string UI_SETTINGS_DIFFICULTY_EASY {
            get {
                return ResourceManager.GetString("UI_SETTINGS_DIFFICULTY_EASY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_DIFFICULTY_NORMAL.
        /// </summary>
        internal static string UI_SETTINGS_DIFFICULTY_NORMAL {
            get {
                return ResourceManager.GetString("UI_SETTINGS_DIFFICULTY_NORMAL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_DISPLAY.
        /// </summary>
        internal static string UI_SETTINGS_DISPLAY {
            get {
                return ResourceManager.GetString("UI_SETTINGS_DISPLAY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_DISPLAY_FULLSCREEN.
        /// </summary>
        internal static string UI_SETTINGS_DISPLAY_FULLSCREEN {
            get {
                return ResourceManager.GetString("UI_SETTINGS_DISPLAY_FULLSCREEN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_DISPLAY_WINDOWED.
        /// </summary>
        internal static string UI_SETTINGS_DISPLAY_WINDOWED {
            get {
                return ResourceManager.GetString("UI_SETTINGS_DISPLAY_WINDOWED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_GRAPHICQUALITY.
        /// </summary>
        internal static string UI_SETTINGS_GRAPHICQUALITY {
            get {
                return ResourceManager.GetString("UI_SETTINGS_GRAPHICQUALITY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_GRAPHICQUALITY_AUTO.
        /// </summary>
        internal static string UI_SETTINGS_GRAPHICQUALITY_AUTO {
            get {
                return ResourceManager.GetString("UI_SETTINGS_GRAPHICQUALITY_AUTO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_LANGUAGE.
        /// </summary>
        internal static string UI_SETTINGS_LANGUAGE {
            get {
                return ResourceManager.GetString("UI_SETTINGS_LANGUAGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_LANGUAGE_ENGLISH.
        /// </summary>
        internal static string UI_SETTINGS_LANGUAGE_ENGLISH {
            get {
                return ResourceManager.GetString("UI_SETTINGS_LANGUAGE_ENGLISH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_LANGUAGE_FRENCH.
        /// </summary>
        internal static string UI_SETTINGS_LANGUAGE_FRENCH {
            get {
                return ResourceManager.GetString("UI_SETTINGS_LANGUAGE_FRENCH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_LANGUAGE_GERMAN.
        /// </summary>
        internal static string UI_SETTINGS_LANGUAGE_GERMAN {
            get {
                return ResourceManager.GetString("UI_SETTINGS_LANGUAGE_GERMAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_LANGUAGE_ITALIAN.
        /// </summary>
        internal static string UI_SETTINGS_LANGUAGE_ITALIAN {
            get {
                return ResourceManager.GetString("UI_SETTINGS_LANGUAGE_ITALIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_LANGUAGE_JAPANESE.
        /// </summary>
        internal static string UI_SETTINGS_LANGUAGE_JAPANESE {
            get {
                return ResourceManager.GetString("UI_SETTINGS_LANGUAGE_JAPANESE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_LANGUAGE_KOREAN.
        /// </summary>
        internal static string UI_SETTINGS_LANGUAGE_KOREAN {
            get {
                return ResourceManager.GetString("UI_SETTINGS_LANGUAGE_KOREAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_LANGUAGE_PTBR.
        /// </summary>
        internal static string UI_SETTINGS_LANGUAGE_PTBR {
            get {
                return ResourceManager.GetString("UI_SETTINGS_LANGUAGE_PTBR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_LANGUAGE_RUSSIAN.
        /// </summary>
        internal static string UI_SETTINGS_LANGUAGE_RUSSIAN {
            get {
                return ResourceManager.GetString("UI_SETTINGS_LANGUAGE_RUSSIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_LANGUAGE_SPANISH.
        /// </summary>
        internal static string UI_SETTINGS_LANGUAGE_SPANISH {
            get {
                return ResourceManager.GetString("UI_SETTINGS_LANGUAGE_SPANISH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_LANGUAGE_ZHCN.
        /// </summary>
        internal static string UI_SETTINGS_LANGUAGE_ZHCN {
            get {
                return ResourceManager.GetString("UI_SETTINGS_LANGUAGE_ZHCN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_MUSIC_VOL.
        /// </summary>
        internal static string UI_SETTINGS_MUSIC_VOL {
            get {
                return ResourceManager.GetString("UI_SETTINGS_MUSIC_VOL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_RES1024X768.
        /// </summary>
        internal static string UI_SETTINGS_RES1024X768 {
            get {
                return ResourceManager.GetString("UI_SETTINGS_RES1024X768", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_RES1280x1024.
        /// </summary>
        internal static string UI_SETTINGS_RES1280x1024 {
            get {
                return ResourceManager.GetString("UI_SETTINGS_RES1280x1024", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_RES1280X720.
        /// </summary>
        internal static string UI_SETTINGS_RES1280X720 {
            get {
                return ResourceManager.GetString("UI_SETTINGS_RES1280X720", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_RES1680x1050.
        /// </summary>
        internal static string UI_SETTINGS_RES1680x1050 {
            get {
                return ResourceManager.GetString("UI_SETTINGS_RES1680x1050", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_RES1920x1080.
        /// </summary>
        internal static string UI_SETTINGS_RES1920x1080 {
            get {
                return ResourceManager.GetString("UI_SETTINGS_RES1920x1080", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_RES1920x1200.
        /// </summary>
        internal static string UI_SETTINGS_RES1920x1200 {
            get {
                return ResourceManager.GetString("UI_SETTINGS_RES1920x1200", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_RESOLUTION.
        /// </summary>
        internal static string UI_SETTINGS_RESOLUTION {
            get {
                return ResourceManager.GetString("UI_SETTINGS_RESOLUTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_RESTART.
        /// </summary>
        internal static string UI_SETTINGS_RESTART {
            get {
                return ResourceManager.GetString("UI_SETTINGS_RESTART", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_SOUNDFX_VOL.
        /// </summary>
        internal static string UI_SETTINGS_SOUNDFX_VOL {
            get {
                return ResourceManager.GetString("UI_SETTINGS_SOUNDFX_VOL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_VIBRATION.
        /// </summary>
        internal static string UI_SETTINGS_VIBRATION {
            get {
                return ResourceManager.GetString("UI_SETTINGS_VIBRATION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_VIBRATION_OFF.
        /// </summary>
        internal static string UI_SETTINGS_VIBRATION_OFF {
            get {
                return ResourceManager.GetString("UI_SETTINGS_VIBRATION_OFF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SETTINGS_VIBRATION_ON.
        /// </summary>
        internal static string UI_SETTINGS_VIBRATION_ON {
            get {
                return ResourceManager.GetString("UI_SETTINGS_VIBRATION_ON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_SIGNIN_FOR_ACHIEVEMENT.
        /// </summary>
        internal static string UI_SIGNIN_FOR_ACHIEVEMENT {
            get {
                return ResourceManager.GetString("UI_SIGNIN_FOR_ACHIEVEMENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_TERMSOFUSE.
        /// </summary>
        internal static string UI_TERMSOFUSE {
            get {
                return ResourceManager.GetString("UI_TERMSOFUSE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_UNITS.
        /// </summary>
        internal static string UI_UNITS {
            get {
                return ResourceManager.GetString("UI_UNITS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_UNLOCK_FULL_GAME.
        /// </summary>
        internal static string UI_UNLOCK_FULL_GAME {
            get {
                return ResourceManager.GetString("UI_UNLOCK_FULL_GAME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_UNLOCK_FULL_GAME_PHONE.
        /// </summary>
        internal static string UI_UNLOCK_FULL_GAME_PHONE {
            get {
                return ResourceManager.GetString("UI_UNLOCK_FULL_GAME_PHONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UI_XBL.
        /// </summary>
        internal static string UI_XBL {
            get {
                return ResourceManager.GetString("UI_XBL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UNIT_ARCHER.
        /// </summary>
        internal static string UNIT_ARCHER {
            get {
                return ResourceManager.GetString("UNIT_ARCHER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UNIT_CAVALRY.
        /// </summary>
        internal static string UNIT_CAVALRY {
            get {
                return ResourceManager.GetString("UNIT_CAVALRY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UNIT_CROWMONK.
        /// </summary>
        internal static string UNIT_CROWMONK {
            get {
                return ResourceManager.GetString("UNIT_CROWMONK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UNIT_FOXMONK.
        /// </summary>
        internal static string UNIT_FOXMONK {
            get {
                return ResourceManager.GetString("UNIT_FOXMONK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UNIT_GENERAL.
        /// </summary>
        internal static string UNIT_GENERAL {
            get {
                return ResourceManager.GetString("UNIT_GENERAL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UNIT_INFANTRY.
        /// </summary>
        internal static string UNIT_INFANTRY {
            get {
                return ResourceManager.GetString("UNIT_INFANTRY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UNIT_ONI.
        /// </summary>
        internal static string UNIT_ONI {
            get {
                return ResourceManager.GetString("UNIT_ONI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UNIT_SALMONK.
        /// </summary>
        internal static string UNIT_SALMONK {
            get {
                return ResourceManager.GetString("UNIT_SALMONK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UNIT_SKULL.
        /// </summary>
        internal static string UNIT_SKULL {
            get {
                return ResourceManager.GetString("UNIT_SKULL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UNIT_TANUKI.
        /// </summary>
        internal static string UNIT_TANUKI {
            get {
                return ResourceManager.GetString("UNIT_TANUKI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for UNIT_WINTERGODDESS.
        /// </summary>
        internal static string UNIT_WINTERGODDESS {
            get {
                return ResourceManager.GetString("UNIT_WINTERGODDESS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_AICAV_SLAUGHTER.
        /// </summary>
        internal static string WINTER_1_1_AICAV_SLAUGHTER {
            get {
                return ResourceManager.GetString("WINTER_1_1_AICAV_SLAUGHTER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_ALLY_BONES.
        /// </summary>
        internal static string WINTER_1_1_ALLY_BONES {
            get {
                return ResourceManager.GetString("WINTER_1_1_ALLY_BONES", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_ARCH_ANYMONK.
        /// </summary>
        internal static string WINTER_1_1_ARCH_ANYMONK {
            get {
                return ResourceManager.GetString("WINTER_1_1_ARCH_ANYMONK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_ARCH_CHICKEN.
        /// </summary>
        internal static string WINTER_1_1_ARCH_CHICKEN {
            get {
                return ResourceManager.GetString("WINTER_1_1_ARCH_CHICKEN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_CAV1_SHRINE.
        /// </summary>
        internal static string WINTER_1_1_CAV1_SHRINE {
            get {
                return ResourceManager.GetString("WINTER_1_1_CAV1_SHRINE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_FUJIN_CROW.
        /// </summary>
        internal static string WINTER_1_1_FUJIN_CROW {
            get {
                return ResourceManager.GetString("WINTER_1_1_FUJIN_CROW", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_HERO_ENDS.
        /// </summary>
        internal static string WINTER_1_1_HERO_ENDS {
            get {
                return ResourceManager.GetString("WINTER_1_1_HERO_ENDS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_HERO_REVENGE.
        /// </summary>
        internal static string WINTER_1_1_HERO_REVENGE {
            get {
                return ResourceManager.GetString("WINTER_1_1_HERO_REVENGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_HERO_WHATGOOD.
        /// </summary>
        internal static string WINTER_1_1_HERO_WHATGOOD {
            get {
                return ResourceManager.GetString("WINTER_1_1_HERO_WHATGOOD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_HERO_WHYLIE.
        /// </summary>
        internal static string WINTER_1_1_HERO_WHYLIE {
            get {
                return ResourceManager.GetString("WINTER_1_1_HERO_WHYLIE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_INF_COLD.
        /// </summary>
        internal static string WINTER_1_1_INF_COLD {
            get {
                return ResourceManager.GetString("WINTER_1_1_INF_COLD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_KUROKAWA_CHARISMA.
        /// </summary>
        internal static string WINTER_1_1_KUROKAWA_CHARISMA {
            get {
                return ResourceManager.GetString("WINTER_1_1_KUROKAWA_CHARISMA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_KUROKAWA_FLEE.
        /// </summary>
        internal static string WINTER_1_1_KUROKAWA_FLEE {
            get {
                return ResourceManager.GetString("WINTER_1_1_KUROKAWA_FLEE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_KUROKAWA_REPRIMAND.
        /// </summary>
        internal static string WINTER_1_1_KUROKAWA_REPRIMAND {
            get {
                return ResourceManager.GetString("WINTER_1_1_KUROKAWA_REPRIMAND", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_KUROKAWA_STAYAWAY.
        /// </summary>
        internal static string WINTER_1_1_KUROKAWA_STAYAWAY {
            get {
                return ResourceManager.GetString("WINTER_1_1_KUROKAWA_STAYAWAY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_RAIDEN_SALLY.
        /// </summary>
        internal static string WINTER_1_1_RAIDEN_SALLY {
            get {
                return ResourceManager.GetString("WINTER_1_1_RAIDEN_SALLY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_SPRINGGODDESS_ANYMONK.
        /// </summary>
        internal static string WINTER_1_1_SPRINGGODDESS_ANYMONK {
            get {
                return ResourceManager.GetString("WINTER_1_1_SPRINGGODDESS_ANYMONK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_SPRINGGODDESS_HISTORY.
        /// </summary>
        internal static string WINTER_1_1_SPRINGGODDESS_HISTORY {
            get {
                return ResourceManager.GetString("WINTER_1_1_SPRINGGODDESS_HISTORY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_SPRINGGODDESS_MONKSHRINE.
        /// </summary>
        internal static string WINTER_1_1_SPRINGGODDESS_MONKSHRINE {
            get {
                return ResourceManager.GetString("WINTER_1_1_SPRINGGODDESS_MONKSHRINE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_SPRINGGODDESS_OFFER.
        /// </summary>
        internal static string WINTER_1_1_SPRINGGODDESS_OFFER {
            get {
                return ResourceManager.GetString("WINTER_1_1_SPRINGGODDESS_OFFER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_SPRINGGODDESS_SUPPORT.
        /// </summary>
        internal static string WINTER_1_1_SPRINGGODDESS_SUPPORT {
            get {
                return ResourceManager.GetString("WINTER_1_1_SPRINGGODDESS_SUPPORT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_WINTERGODDESS_DEFEAT.
        /// </summary>
        internal static string WINTER_1_1_WINTERGODDESS_DEFEAT {
            get {
                return ResourceManager.GetString("WINTER_1_1_WINTERGODDESS_DEFEAT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns a localized string for WINTER_1_1_WINTERGODDESS_MADEIT.
        /// </summary>
        internal static string WINTER_1_1_WINTERGODDESS_MADEIT {
            get {
                return ResourceManager.GetString("WINTER_1_1_WINTERGODDESS_MADEIT", resourceCulture);
            }
        }
    }
}
