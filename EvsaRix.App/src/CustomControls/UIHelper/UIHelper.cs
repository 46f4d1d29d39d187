/*
 * Caches display size, density and horizontal dpi so font sizes can be scaled to the screen; call
 * SetScreenSizes once first, since until then every cached value is zero.
 */
using System;
using XLabs.Ioc;
using XLabs.Platform.Device;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace EvsaRix.App.CustomControls.UIHelper
{
	public static class UIHelper
	{
        static double screenWidthDpi { get; set; }

        static double mainDisplayWidth;
        static double mainDisplayHeight;
        static double mainDisplayDensity;

		public static void SetScreenSizes()
		{
			screenWidthDpi = Resolver.Resolve<IDevice>().Display.Xdpi;

			DeviceDisplay.MainDisplayInfoChanged += UpdateScreenSizesEnsureMainThread;
			UpdateScreenSizes();
		}


		public static void UpdateScreenSizesEnsureMainThread(object sender, DisplayInfoChangedEventArgs e)
		{
			Device.BeginInvokeOnMainThread(UpdateScreenSizes);
		}

		public static void UpdateScreenSizes()
		{
			var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
			mainDisplayWidth = mainDisplayInfo.Width;
			mainDisplayHeight = mainDisplayInfo.Height;
			mainDisplayDensity = mainDisplayInfo.Density;
		}


        static public double ConvertPxToDip(double pixels)
        {
             // Uses a fixed 326 dpi, not the device's: 326 px gives 326 / 2.0375 = 160 dip.
             double screen_size_dp = 326f;
             return pixels / (screen_size_dp / 160f);
        }

        public static double FontSizeScaleConverter(int fontSize)
        {
            //Device Width
            double width = Application.Current.MainPage == null || Application.Current.MainPage.Width <= 0 ? Math.Min(mainDisplayWidth, mainDisplayHeight) : Application.Current.MainPage.Width * mainDisplayDensity;

            // MainPage?.Width <= 0 is false when MainPage is null, so 412 replaces width only for
            // a page not yet laid out, in landscape, with a height under 800.
            if (Application.Current.MainPage?.Width <= 0 && mainDisplayWidth > mainDisplayHeight && mainDisplayHeight < 800)
            {
                width = 412;
            }
            // Example: font 10, width 1080, dpi 270 gives 10 * sqrt(4) - 6 = 14.
            return (fontSize * Math.Sqrt(width / screenWidthDpi) - 6);
        }
	}
}
