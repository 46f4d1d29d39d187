// Stand-in for Plugin.CurrentActivity: the Android application context.
namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public Android.Content.Context AppContext { get; } = new Android.Content.Context();
    }
}
