/*
 * Builds a button-like Xamarin.Forms element: a rounded, shadowed, colored Frame wrapping a
 * centered white label.
 */
using EvsaRix.App.CustomControls.UIHelper;
using Xamarin.Forms;
using EvsaRix.App.CustomControls;
using EvsaRix.Models.Enums;

namespace EvsaRix.App
{
    public static class Widgets
    {
        /// <summary>
        /// When HexColor is null, the background uses the hex string from DescriptionAttribute() on
        /// HarmonyStandards.HarmonyGreen; FontSize and the corner radius pass through UIHelper
        /// scaling.
        /// </summary>
        public static Frame HHButton(string Text, string HexColor = null,int FontSize = 16)
        {
            // Padding is zero, so the label's 10-unit horizontal and vertical margin alone sets
            // the inner spacing.
            return new Frame
            {
               
                Padding = new Thickness(0),
                BackgroundColor = Color.FromHex(HexColor ?? HarmonyStandards.HarmonyGreen.DescriptionAttribute()),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = (float) UIHelper.ConvertPxToDip(10),
                HasShadow = true,
                Content = new CustomLabelMedium
                {
                    Text = Text,
                    TextColor = Color.White,
                    FontSize = UIHelper.FontSizeScaleConverter(FontSize),
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10,10)
                    
                }
            };
        }
    }
}
