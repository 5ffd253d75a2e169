// Stands in for the Android members of MonoGame's Android build that the game calls: Game.Activity
// (the activity that hosts the game) and TitleContainer.InitActivity (sets up asset access from the
// activity). On the desktop the content folder is read directly, so InitActivity has nothing to do.
namespace Microsoft.Xna.Framework
{
    public static class AndroidGameMembers
    {
        private static Android.App.Activity s_activity;

        extension(Game)
        {
            public static Android.App.Activity Activity
            {
                get { return s_activity; }
                set { s_activity = value; }
            }
        }

        extension(TitleContainer)
        {
            public static void InitActivity()
            {
            }
        }
    }
}
