/*
 * Declares a value type for one styled block (its width and height as percentages, fill colour,
 * text, text colour, size and alignment) and the alignment enum that it uses.
 */
using CocosSharp;
using EvsaRix.App.CocosSharp_Elements;
using ObsaVia.DTO.Device;
using Rg.Plugins.Popup.Services;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Ioc;
using static EvsaRix.App.CocosSharp_Elements.GameScene;

namespace EvsaRix.App.CustomControls
{
    public struct Pattern
    {
        public float WidthPercent;
        public float HightPercent;
        public Color Color;
        public string Text;
        public Color TextColor;
        public float TextSize;
        public TextAlign TextAlign;
    }

    /// <summary>
    /// Each value combines a horizontal bit (1 left, 2 centre, 4 right) with a vertical bit (8 top,
    /// 16 centre, 32 bottom); for example, Middle is 16 | 2 = 18.
    /// </summary>
    public enum TextAlign
    {
        LeftTop = 9,
        LeftCenter = 17,
        LeftBottom = 33,
        CenterTop = 10,
        Middle = 18,
        CenterBottom = 34,
        RightTop = 12,
        RightCenter = 20,
        RightBottom = 36,
    }
}
