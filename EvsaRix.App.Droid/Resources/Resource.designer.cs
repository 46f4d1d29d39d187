// The resource ids of Resources/, as the Android build generates them for this project.
namespace EvsaRix.App.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int progressBarStyle = 0x7f020000;
        }
    }
}
