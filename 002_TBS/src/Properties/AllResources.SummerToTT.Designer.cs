namespace TBS.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class AllResources {
        
        internal static string SUMMER_2_3_KUROKAWA_EXCLAMATIONS {
            get {
                return ResourceManager.GetString("SUMMER_2_3_KUROKAWA_EXCLAMATIONS", resourceCulture);
            }
        }
        
        internal static string SUMMER_2_3_KUROKAWA_FIGHT {
            get {
                return ResourceManager.GetString("SUMMER_2_3_KUROKAWA_FIGHT", resourceCulture);
            }
        }
        
        internal static string SUMMER_2_3_KUROKAWA_GIVEUP {
            get {
                return ResourceManager.GetString("SUMMER_2_3_KUROKAWA_GIVEUP", resourceCulture);
            }
        }
        
        internal static string SUMMER_2_3_KUROKAWA_LADIES {
            get {
                return ResourceManager.GetString("SUMMER_2_3_KUROKAWA_LADIES", resourceCulture);
            }
        }
        
        internal static string SUMMER_2_3_KUROKAWA_LEAVES {
            get {
                return ResourceManager.GetString("SUMMER_2_3_KUROKAWA_LEAVES", resourceCulture);
            }
        }
        
        internal static string SUMMER_2_3_KUROKAWA_LOSE {
            get {
                return ResourceManager.GetString("SUMMER_2_3_KUROKAWA_LOSE", resourceCulture);
            }
        }
        
        internal static string SUMMER_2_3_KUROKAWA_MAYBE {
            get {
                return ResourceManager.GetString("SUMMER_2_3_KUROKAWA_MAYBE", resourceCulture);
            }
        }
        
        internal static string SUMMER_2_3_KUROKAWA_NOFAZE {
            get {
                return ResourceManager.GetString("SUMMER_2_3_KUROKAWA_NOFAZE", resourceCulture);
            }
        }
        
        internal static string SUMMER_2_3_KUROKAWA_PLANS {
            get {
                return ResourceManager.GetString("SUMMER_2_3_KUROKAWA_PLANS", resourceCulture);
            }
        }
        
        internal static string SUMMER_2_3_KUROKAWA_POORBABY {
            get {
                return ResourceManager.GetString("SUMMER_2_3_KUROKAWA_POORBABY", resourceCulture);
            }
        }
        
        internal static string SUMMER_2_3_KUROKAWA_ROGUES {
            get {
                return ResourceManager.GetString("SUMMER_2_3_KUROKAWA_ROGUES", resourceCulture);
            }
        }
        
        internal static string SUMMER_2_3_KUROKAWA_SHUTUP {
            get {
                return ResourceManager.GetString("SUMMER_2_3_KUROKAWA_SHUTUP", resourceCulture);
            }
        }
        
        internal static string SUMMER_2_3_RAIDEN_FUN {
            get {
                return ResourceManager.GetString("SUMMER_2_3_RAIDEN_FUN", resourceCulture);
            }
        }
        
        internal static string SUMMER_2_3_RAIDEN_MOREFUN {
            get {
                return ResourceManager.GetString("SUMMER_2_3_RAIDEN_MOREFUN", resourceCulture);
            }
        }
        
        internal static string SUMMER_2_3_RAIDEN_TIP {
            get {
                return ResourceManager.GetString("SUMMER_2_3_RAIDEN_TIP", resourceCulture);
            }
        }
        
        internal static string SUMMER_2_3_SAL_GETHIM {
            get {
                return ResourceManager.GetString("SUMMER_2_3_SAL_GETHIM", resourceCulture);
            }
        }
        
        internal static string SUMMER_2_3_SUMMERGENERAL_NO {
            get {
                return ResourceManager.GetString("SUMMER_2_3_SUMMERGENERAL_NO", resourceCulture);
            }
        }
        
        internal static string SUMMER_2_3_SUMMERGENERAL_PROMOTED {
            get {
                return ResourceManager.GetString("SUMMER_2_3_SUMMERGENERAL_PROMOTED", resourceCulture);
            }
        }
        
        internal static string SUMMER_2_3_SUMMERGENERAL_WONDER {
            get {
                return ResourceManager.GetString("SUMMER_2_3_SUMMERGENERAL_WONDER", resourceCulture);
            }
        }
        
        internal static string SUMMER_2_3_SUMMERGENERAL_YIKES {
            get {
                return ResourceManager.GetString("SUMMER_2_3_SUMMERGENERAL_YIKES", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_1SCNA_ENEMYCAVALRY1_3 {
            get {
                return ResourceManager.GetString("SUMMER_3_1SCNA_ENEMYCAVALRY1_3", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_1SCNA_HERO_5 {
            get {
                return ResourceManager.GetString("SUMMER_3_1SCNA_HERO_5", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_1SCNA_HEROARCHER1_2 {
            get {
                return ResourceManager.GetString("SUMMER_3_1SCNA_HEROARCHER1_2", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_1SCNA_HEROINFANTRY1_1 {
            get {
                return ResourceManager.GetString("SUMMER_3_1SCNA_HEROINFANTRY1_1", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_1SCNA_SUMMERGENERAL_4 {
            get {
                return ResourceManager.GetString("SUMMER_3_1SCNA_SUMMERGENERAL_4", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_2SCNA_HEROCAVALRY1_2 {
            get {
                return ResourceManager.GetString("SUMMER_3_2SCNA_HEROCAVALRY1_2", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_2SCNA_HEROINFANTRY1_1 {
            get {
                return ResourceManager.GetString("SUMMER_3_2SCNA_HEROINFANTRY1_1", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_2SCNB_SUMMERGENERAL_2 {
            get {
                return ResourceManager.GetString("SUMMER_3_2SCNB_SUMMERGENERAL_2", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_2SCNB_SUMMERGOD_1 {
            get {
                return ResourceManager.GetString("SUMMER_3_2SCNB_SUMMERGOD_1", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_2SCNB_SUMMERGOD_3 {
            get {
                return ResourceManager.GetString("SUMMER_3_2SCNB_SUMMERGOD_3", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_2SCNC_SUMMERGENERAL_1 {
            get {
                return ResourceManager.GetString("SUMMER_3_2SCNC_SUMMERGENERAL_1", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_3_HERO_OW3 {
            get {
                return ResourceManager.GetString("SUMMER_3_3_HERO_OW3", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_3_LIGHTNINGHITUNIT_OW1 {
            get {
                return ResourceManager.GetString("SUMMER_3_3_LIGHTNINGHITUNIT_OW1", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_3_LIGHTNINGHITUNIT_OW2 {
            get {
                return ResourceManager.GetString("SUMMER_3_3_LIGHTNINGHITUNIT_OW2", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_4_SALAMANDER_MONKSPELL {
            get {
                return ResourceManager.GetString("SUMMER_3_4_SALAMANDER_MONKSPELL", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_5SCNA_SUMMERGOD_1 {
            get {
                return ResourceManager.GetString("SUMMER_3_5SCNA_SUMMERGOD_1", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_5SCNB_HERO_1 {
            get {
                return ResourceManager.GetString("SUMMER_3_5SCNB_HERO_1", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_6_ALLY_2 {
            get {
                return ResourceManager.GetString("SUMMER_3_6_ALLY_2", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_6_HERO_1 {
            get {
                return ResourceManager.GetString("SUMMER_3_6_HERO_1", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_6_HERO_3 {
            get {
                return ResourceManager.GetString("SUMMER_3_6_HERO_3", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_6_HERO_4 {
            get {
                return ResourceManager.GetString("SUMMER_3_6_HERO_4", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_6_HERO_7 {
            get {
                return ResourceManager.GetString("SUMMER_3_6_HERO_7", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_6_SUMMERGENERAL_5 {
            get {
                return ResourceManager.GetString("SUMMER_3_6_SUMMERGENERAL_5", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_6_SUMMERGENERAL_6 {
            get {
                return ResourceManager.GetString("SUMMER_3_6_SUMMERGENERAL_6", resourceCulture);
            }
        }
        
        internal static string SUMMER_3_6_SUMMERGENERAL_8 {
            get {
                return ResourceManager.GetString("SUMMER_3_6_SUMMERGENERAL_8", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_1_ENEMYGENERAL_EATSKULLS {
            get {
                return ResourceManager.GetString("SUMMER_4_1_ENEMYGENERAL_EATSKULLS", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_1_ENEMYGENERAL_MUGGY {
            get {
                return ResourceManager.GetString("SUMMER_4_1_ENEMYGENERAL_MUGGY", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_1_ENEMYGENERAL_NERVE {
            get {
                return ResourceManager.GetString("SUMMER_4_1_ENEMYGENERAL_NERVE", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_1_ENEMYGENERAL_SURPRISE {
            get {
                return ResourceManager.GetString("SUMMER_4_1_ENEMYGENERAL_SURPRISE", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_1_HERO_KURO {
            get {
                return ResourceManager.GetString("SUMMER_4_1_HERO_KURO", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_2_ENEMYGENERAL_LETWIN {
            get {
                return ResourceManager.GetString("SUMMER_4_2_ENEMYGENERAL_LETWIN", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_2_ENEMYGENERAL_SICKOFIT {
            get {
                return ResourceManager.GetString("SUMMER_4_2_ENEMYGENERAL_SICKOFIT", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_2_HERO_NOPROMOTE {
            get {
                return ResourceManager.GetString("SUMMER_4_2_HERO_NOPROMOTE", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_2_HERO_WAR {
            get {
                return ResourceManager.GetString("SUMMER_4_2_HERO_WAR", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_3_ALLY_FEELGLAD {
            get {
                return ResourceManager.GetString("SUMMER_4_3_ALLY_FEELGLAD", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_3_ALLY_SANDWICH {
            get {
                return ResourceManager.GetString("SUMMER_4_3_ALLY_SANDWICH", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_3_ARCH2_HARVEST {
            get {
                return ResourceManager.GetString("SUMMER_4_3_ARCH2_HARVEST", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_3_ENEMY_EATCLUB {
            get {
                return ResourceManager.GetString("SUMMER_4_3_ENEMY_EATCLUB", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_3_ENEMY_ONICLUB {
            get {
                return ResourceManager.GetString("SUMMER_4_3_ENEMY_ONICLUB", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_3_ENEMY_PLANWORK {
            get {
                return ResourceManager.GetString("SUMMER_4_3_ENEMY_PLANWORK", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_3_ENEMY_YOUKNOW {
            get {
                return ResourceManager.GetString("SUMMER_4_3_ENEMY_YOUKNOW", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_3_ENEMYGENERAL_ORDERONI {
            get {
                return ResourceManager.GetString("SUMMER_4_3_ENEMYGENERAL_ORDERONI", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_3_ENEMYGENERAL_SHUTUP {
            get {
                return ResourceManager.GetString("SUMMER_4_3_ENEMYGENERAL_SHUTUP", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_3_ENEMYGENERAL_VICTORY {
            get {
                return ResourceManager.GetString("SUMMER_4_3_ENEMYGENERAL_VICTORY", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_3_HERO_FEELBAD {
            get {
                return ResourceManager.GetString("SUMMER_4_3_HERO_FEELBAD", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_3_HERO_ONI {
            get {
                return ResourceManager.GetString("SUMMER_4_3_HERO_ONI", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_X_ATTACKED_BRUTAL {
            get {
                return ResourceManager.GetString("SUMMER_4_X_ATTACKED_BRUTAL", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_X_ATTACKED_GRUMBLE {
            get {
                return ResourceManager.GetString("SUMMER_4_X_ATTACKED_GRUMBLE", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_X_ATTACKED_HELP {
            get {
                return ResourceManager.GetString("SUMMER_4_X_ATTACKED_HELP", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_X_ATTACKED_MERCY {
            get {
                return ResourceManager.GetString("SUMMER_4_X_ATTACKED_MERCY", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_X_ATTACKED_OFFME {
            get {
                return ResourceManager.GetString("SUMMER_4_X_ATTACKED_OFFME", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_X_ATTACKED_OW {
            get {
                return ResourceManager.GetString("SUMMER_4_X_ATTACKED_OW", resourceCulture);
            }
        }
        
        internal static string SUMMER_4_X_ATTACKED_PLAN {
            get {
                return ResourceManager.GetString("SUMMER_4_X_ATTACKED_PLAN", resourceCulture);
            }
        }
        
        internal static string TRN_BAMBOO {
            get {
                return ResourceManager.GetString("TRN_BAMBOO", resourceCulture);
            }
        }
        
        internal static string TRN_CLEANSINGSHRINE {
            get {
                return ResourceManager.GetString("TRN_CLEANSINGSHRINE", resourceCulture);
            }
        }
        
        internal static string TRN_CROWSHRINE {
            get {
                return ResourceManager.GetString("TRN_CROWSHRINE", resourceCulture);
            }
        }
        
        internal static string TRN_FOXSHRINE {
            get {
                return ResourceManager.GetString("TRN_FOXSHRINE", resourceCulture);
            }
        }
        
        internal static string TRN_GRASS {
            get {
                return ResourceManager.GetString("TRN_GRASS", resourceCulture);
            }
        }
        
        internal static string TRN_ICE {
            get {
                return ResourceManager.GetString("TRN_ICE", resourceCulture);
            }
        }
        
        internal static string TRN_MONKSHRINE {
            get {
                return ResourceManager.GetString("TRN_MONKSHRINE", resourceCulture);
            }
        }
        
        internal static string TRN_RICEPADDY {
            get {
                return ResourceManager.GetString("TRN_RICEPADDY", resourceCulture);
            }
        }
        
        internal static string TRN_SALAMANDERSHRINE {
            get {
                return ResourceManager.GetString("TRN_SALAMANDERSHRINE", resourceCulture);
            }
        }
        
        internal static string TRN_SNOW {
            get {
                return ResourceManager.GetString("TRN_SNOW", resourceCulture);
            }
        }
        
        internal static string TRN_SUMMONSHRINE {
            get {
                return ResourceManager.GetString("TRN_SUMMONSHRINE", resourceCulture);
            }
        }
        
        internal static string TRN_TANUKISHRINE {
            get {
                return ResourceManager.GetString("TRN_TANUKISHRINE", resourceCulture);
            }
        }
        
        internal static string TRN_THORNS {
            get {
                return ResourceManager.GetString("TRN_THORNS", resourceCulture);
            }
        }
        
        internal static string TT_ACTIONLEFT {
            get {
                return ResourceManager.GetString("TT_ACTIONLEFT", resourceCulture);
            }
        }
        
        internal static string TT_ACTIONLEFT_ACTED {
            get {
                return ResourceManager.GetString("TT_ACTIONLEFT_ACTED", resourceCulture);
            }
        }
        
        internal static string TT_ACTIONLEFT_NOTACTED {
            get {
                return ResourceManager.GetString("TT_ACTIONLEFT_NOTACTED", resourceCulture);
            }
        }
        
        internal static string TT_ACTIONLEFT_NOTACTIVATED {
            get {
                return ResourceManager.GetString("TT_ACTIONLEFT_NOTACTIVATED", resourceCulture);
            }
        }
        
        internal static string TT_ACTIVATEARCHER {
            get {
                return ResourceManager.GetString("TT_ACTIVATEARCHER", resourceCulture);
            }
        }
        
        internal static string TT_ACTIVATEINFANTRY {
            get {
                return ResourceManager.GetString("TT_ACTIVATEINFANTRY", resourceCulture);
            }
        }
        
        internal static string TT_AKAMOTODEATH {
            get {
                return ResourceManager.GetString("TT_AKAMOTODEATH", resourceCulture);
            }
        }
        
        internal static string TT_ARCHERATTACK {
            get {
                return ResourceManager.GetString("TT_ARCHERATTACK", resourceCulture);
            }
        }
        
        internal static string TT_ARCHERATTACKFIRST {
            get {
                return ResourceManager.GetString("TT_ARCHERATTACKFIRST", resourceCulture);
            }
        }
        
        internal static string TT_ARCHERNOMELEECOUNTER {
            get {
                return ResourceManager.GetString("TT_ARCHERNOMELEECOUNTER", resourceCulture);
            }
        }
        
        internal static string TT_ARROWTARGETENEMIES {
            get {
                return ResourceManager.GetString("TT_ARROWTARGETENEMIES", resourceCulture);
            }
        }
        
        internal static string TT_ATTACK {
            get {
                return ResourceManager.GetString("TT_ATTACK", resourceCulture);
            }
        }
        
        internal static string TT_ATTACK_TOUCH {
            get {
                return ResourceManager.GetString("TT_ATTACK_TOUCH", resourceCulture);
            }
        }
        
        internal static string TT_ATTACK1 {
            get {
                return ResourceManager.GetString("TT_ATTACK1", resourceCulture);
            }
        }
        
        internal static string TT_ATTACK2 {
            get {
                return ResourceManager.GetString("TT_ATTACK2", resourceCulture);
            }
        }
        
        internal static string TT_ATTACKARCHER1 {
            get {
                return ResourceManager.GetString("TT_ATTACKARCHER1", resourceCulture);
            }
        }
        
        internal static string TT_ATTACKARCHER2 {
            get {
                return ResourceManager.GetString("TT_ATTACKARCHER2", resourceCulture);
            }
        }
        
        internal static string TT_ATTACKCOLLISION {
            get {
                return ResourceManager.GetString("TT_ATTACKCOLLISION", resourceCulture);
            }
        }
        
        internal static string TT_ATTACKDEATHFLAG {
            get {
                return ResourceManager.GetString("TT_ATTACKDEATHFLAG", resourceCulture);
            }
        }
        
        internal static string TT_ATTACKMISS_BUBBLE {
            get {
                return ResourceManager.GetString("TT_ATTACKMISS_BUBBLE", resourceCulture);
            }
        }
        
        internal static string TT_ATTACKMISS1 {
            get {
                return ResourceManager.GetString("TT_ATTACKMISS1", resourceCulture);
            }
        }
        
        internal static string TT_ATTACKMISS2 {
            get {
                return ResourceManager.GetString("TT_ATTACKMISS2", resourceCulture);
            }
        }
        
        internal static string TT_ATTACKMISSREMINDER {
            get {
                return ResourceManager.GetString("TT_ATTACKMISSREMINDER", resourceCulture);
            }
        }
        
        internal static string TT_ATTACKRATING {
            get {
                return ResourceManager.GetString("TT_ATTACKRATING", resourceCulture);
            }
        }
        
        internal static string TT_ATTACKTARGETHEALTH {
            get {
                return ResourceManager.GetString("TT_ATTACKTARGETHEALTH", resourceCulture);
            }
        }
        
        internal static string TT_BLACKBARDAMAGE {
            get {
                return ResourceManager.GetString("TT_BLACKBARDAMAGE", resourceCulture);
            }
        }
        
        internal static string TT_BUILDINGHEAL {
            get {
                return ResourceManager.GetString("TT_BUILDINGHEAL", resourceCulture);
            }
        }
        
        internal static string TT_BUYORDERCOST {
            get {
                return ResourceManager.GetString("TT_BUYORDERCOST", resourceCulture);
            }
        }
        
        internal static string TT_BUYUNITS_KEYBD {
            get {
                return ResourceManager.GetString("TT_BUYUNITS_KEYBD", resourceCulture);
            }
        }
        
        internal static string TT_BUYUNITS_TOUCH {
            get {
                return ResourceManager.GetString("TT_BUYUNITS_TOUCH", resourceCulture);
            }
        }
        
        internal static string TT_BUYUNITS1 {
            get {
                return ResourceManager.GetString("TT_BUYUNITS1", resourceCulture);
            }
        }
        
        internal static string TT_BUYUNITS2 {
            get {
                return ResourceManager.GetString("TT_BUYUNITS2", resourceCulture);
            }
        }
        
        internal static string TT_CAMZOOM_TOUCH {
            get {
                return ResourceManager.GetString("TT_CAMZOOM_TOUCH", resourceCulture);
            }
        }
        
        internal static string TT_CAMZOOM1_GAMEPAD {
            get {
                return ResourceManager.GetString("TT_CAMZOOM1_GAMEPAD", resourceCulture);
            }
        }
        
        internal static string TT_CAMZOOM1_KEYBD {
            get {
                return ResourceManager.GetString("TT_CAMZOOM1_KEYBD", resourceCulture);
            }
        }
        
        internal static string TT_CAMZOOM2_GAMEPAD {
            get {
                return ResourceManager.GetString("TT_CAMZOOM2_GAMEPAD", resourceCulture);
            }
        }
        
        internal static string TT_CAMZOOM2_KEYBD {
            get {
                return ResourceManager.GetString("TT_CAMZOOM2_KEYBD", resourceCulture);
            }
        }
        
        internal static string TT_CAV_MOVERANGE {
            get {
                return ResourceManager.GetString("TT_CAV_MOVERANGE", resourceCulture);
            }
        }
        
        internal static string TT_CLICKCONFIRM {
            get {
                return ResourceManager.GetString("TT_CLICKCONFIRM", resourceCulture);
            }
        }
        
        internal static string TT_COMMEND_1 {
            get {
                return ResourceManager.GetString("TT_COMMEND_1", resourceCulture);
            }
        }
        
        internal static string TT_COMMEND_2 {
            get {
                return ResourceManager.GetString("TT_COMMEND_2", resourceCulture);
            }
        }
        
        internal static string TT_COMMEND_3 {
            get {
                return ResourceManager.GetString("TT_COMMEND_3", resourceCulture);
            }
        }
        
        internal static string TT_CONTROL_WITH {
            get {
                return ResourceManager.GetString("TT_CONTROL_WITH", resourceCulture);
            }
        }
        
        internal static string TT_COUNTERATTACKDEATH {
            get {
                return ResourceManager.GetString("TT_COUNTERATTACKDEATH", resourceCulture);
            }
        }
        
        internal static string TT_CROWTIP1 {
            get {
                return ResourceManager.GetString("TT_CROWTIP1", resourceCulture);
            }
        }
        
        internal static string TT_CROWTIP2 {
            get {
                return ResourceManager.GetString("TT_CROWTIP2", resourceCulture);
            }
        }
        
        internal static string TT_DEACTIVATE_KEYBD {
            get {
                return ResourceManager.GetString("TT_DEACTIVATE_KEYBD", resourceCulture);
            }
        }
        
        internal static string TT_DEACTIVATE_NOACT1 {
            get {
                return ResourceManager.GetString("TT_DEACTIVATE_NOACT1", resourceCulture);
            }
        }
        
        internal static string TT_DEACTIVATE_NOACT2 {
            get {
                return ResourceManager.GetString("TT_DEACTIVATE_NOACT2", resourceCulture);
            }
        }
        
        internal static string TT_DEACTIVATE_TOUCH1 {
            get {
                return ResourceManager.GetString("TT_DEACTIVATE_TOUCH1", resourceCulture);
            }
        }
        
        internal static string TT_DEACTIVATE_TOUCH2 {
            get {
                return ResourceManager.GetString("TT_DEACTIVATE_TOUCH2", resourceCulture);
            }
        }
        
        internal static string TT_DEACTIVATE1 {
            get {
                return ResourceManager.GetString("TT_DEACTIVATE1", resourceCulture);
            }
        }
        
        internal static string TT_DEACTIVATE2 {
            get {
                return ResourceManager.GetString("TT_DEACTIVATE2", resourceCulture);
            }
        }
        
        internal static string TT_DEFENSERATING {
            get {
                return ResourceManager.GetString("TT_DEFENSERATING", resourceCulture);
            }
        }
        
        internal static string TT_DEMON {
            get {
                return ResourceManager.GetString("TT_DEMON", resourceCulture);
            }
        }
        
        internal static string TT_DOUBLECLICKORDER {
            get {
                return ResourceManager.GetString("TT_DOUBLECLICKORDER", resourceCulture);
            }
        }
        
        internal static string TT_DOUBLETAPCONFIRM {
            get {
                return ResourceManager.GetString("TT_DOUBLETAPCONFIRM", resourceCulture);
            }
        }
        
        internal static string TT_DOUBLETAPORDER {
            get {
                return ResourceManager.GetString("TT_DOUBLETAPORDER", resourceCulture);
            }
        }
        
        internal static string TT_EATSKULL {
            get {
                return ResourceManager.GetString("TT_EATSKULL", resourceCulture);
            }
        }
        
        internal static string TT_EATSKULL_KEYBD {
            get {
                return ResourceManager.GetString("TT_EATSKULL_KEYBD", resourceCulture);
            }
        }
        
        internal static string TT_ENDTURN {
            get {
                return ResourceManager.GetString("TT_ENDTURN", resourceCulture);
            }
        }
        
        internal static string TT_EXECORDER_KEYBD {
            get {
                return ResourceManager.GetString("TT_EXECORDER_KEYBD", resourceCulture);
            }
        }
        
        internal static string TT_EXECORDER_TOUCH {
            get {
                return ResourceManager.GetString("TT_EXECORDER_TOUCH", resourceCulture);
            }
        }
        
        internal static string TT_EXECORDER1 {
            get {
                return ResourceManager.GetString("TT_EXECORDER1", resourceCulture);
            }
        }
        
        internal static string TT_EXECORDER2 {
            get {
                return ResourceManager.GetString("TT_EXECORDER2", resourceCulture);
            }
        }
        
        internal static string TT_FLAGHEALTH {
            get {
                return ResourceManager.GetString("TT_FLAGHEALTH", resourceCulture);
            }
        }
        
        internal static string TT_FLAGMULTIPLES {
            get {
                return ResourceManager.GetString("TT_FLAGMULTIPLES", resourceCulture);
            }
        }
        
        internal static string TT_FLAMESELECTOR {
            get {
                return ResourceManager.GetString("TT_FLAMESELECTOR", resourceCulture);
            }
        }
        
        internal static string TT_FOXMONK_DEFBLESS1 {
            get {
                return ResourceManager.GetString("TT_FOXMONK_DEFBLESS1", resourceCulture);
            }
        }
        
        internal static string TT_FOXMONK_DEFBLESS2 {
            get {
                return ResourceManager.GetString("TT_FOXMONK_DEFBLESS2", resourceCulture);
            }
        }
        
        internal static string TT_FOXMONK_PURIFY {
            get {
                return ResourceManager.GetString("TT_FOXMONK_PURIFY", resourceCulture);
            }
        }
        
        internal static string TT_FOXMONK1 {
            get {
                return ResourceManager.GetString("TT_FOXMONK1", resourceCulture);
            }
        }
        
        internal static string TT_FOXMONK2 {
            get {
                return ResourceManager.GetString("TT_FOXMONK2", resourceCulture);
            }
        }
        
        internal static string TT_FOXMONKLOSESHRINE {
            get {
                return ResourceManager.GetString("TT_FOXMONKLOSESHRINE", resourceCulture);
            }
        }
        
        internal static string TT_GENERAL2AP {
            get {
                return ResourceManager.GetString("TT_GENERAL2AP", resourceCulture);
            }
        }
        
        internal static string TT_GENERALDEMON {
            get {
                return ResourceManager.GetString("TT_GENERALDEMON", resourceCulture);
            }
        }
        
        internal static string TT_GENERALHEALTH {
            get {
                return ResourceManager.GetString("TT_GENERALHEALTH", resourceCulture);
            }
        }
        
        internal static string TT_GENERALLOSE {
            get {
                return ResourceManager.GetString("TT_GENERALLOSE", resourceCulture);
            }
        }
        
        internal static string TT_GENERALNOTACTIVATABLE {
            get {
                return ResourceManager.GetString("TT_GENERALNOTACTIVATABLE", resourceCulture);
            }
        }
        
        internal static string TT_GENERALPOWERFUL1 {
            get {
                return ResourceManager.GetString("TT_GENERALPOWERFUL1", resourceCulture);
            }
        }
        
        internal static string TT_GENERALPOWERFUL1_BUBBLE {
            get {
                return ResourceManager.GetString("TT_GENERALPOWERFUL1_BUBBLE", resourceCulture);
            }
        }
        
        internal static string TT_GENERALPOWERFUL2 {
            get {
                return ResourceManager.GetString("TT_GENERALPOWERFUL2", resourceCulture);
            }
        }
        
        internal static string TT_GENERALPOWERFUL2_BUBBLE {
            get {
                return ResourceManager.GetString("TT_GENERALPOWERFUL2_BUBBLE", resourceCulture);
            }
        }
        
        internal static string TT_HAUNTCOUNTERATTACK {
            get {
                return ResourceManager.GetString("TT_HAUNTCOUNTERATTACK", resourceCulture);
            }
        }
        
        internal static string TT_HAUNTFOXSHRINE {
            get {
                return ResourceManager.GetString("TT_HAUNTFOXSHRINE", resourceCulture);
            }
        }
        
        internal static string TT_HAUNTMORERICEPADDIES {
            get {
                return ResourceManager.GetString("TT_HAUNTMORERICEPADDIES", resourceCulture);
            }
        }
        
        internal static string TT_HAUNTRICEPADDY_KEYBD {
            get {
                return ResourceManager.GetString("TT_HAUNTRICEPADDY_KEYBD", resourceCulture);
            }
        }
        
        internal static string TT_HAUNTRICEPADDY1 {
            get {
                return ResourceManager.GetString("TT_HAUNTRICEPADDY1", resourceCulture);
            }
        }
        
        internal static string TT_HAUNTRICEPADDY2 {
            get {
                return ResourceManager.GetString("TT_HAUNTRICEPADDY2", resourceCulture);
            }
        }
        
        internal static string TT_HAUNTSHRINEREMINDER {
            get {
                return ResourceManager.GetString("TT_HAUNTSHRINEREMINDER", resourceCulture);
            }
        }
    }
}
