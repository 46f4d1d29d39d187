/*
 * Describes the content and behaviour of a general-purpose popup. Several properties are backed by
 * private fields and fall back to defaults when left unset, so a caller fills in only what
 * differs: the image, the first button's text, both button colours, dismissability, the bullet
 * image and the bullet size.
 */
using System;
using System.Collections.Generic;
using EvsaRix.Models.Enums;
using Xamarin.Forms;

namespace EvsaRix.App.ViewModels
{
    public class UniversalPopUpConstructor
    {
        string ImageName, ListImageName, ButtonOne, ButtonOneColor, ButtonTwoColor;
        int ListImageSizing;
        bool? CanDissmis;
        public string Heading { get; set; }
        public string Body { get; set; }
        public string SubtextCheckBox { get; set; }
        public StackLayout PrimaryLink { get; set; }
        public StackLayout SecondaryLink { get; set; }
        public List<string> BodyGridStrings { get; set; }
        public string Image
        {
            get => ImageName ?? UserAccountImages.HarmonyDefaultUserImage.DescriptionAttribute();
            set => ImageName = value;
        }
        public string ButtonOneText
        {
            get => ButtonOne ?? "Ok"; 
            set => ButtonOne = value;
        }
        /// <summary>
        /// Unlike the first button's text, this has no default and stays null unless it is set.
        /// </summary>
        public string ButtonTwoText { get; set; }
        public string CustomColorButtonOne
        {
            get => ButtonOneColor ?? HarmonyStandards.Background.DescriptionAttribute();
            set => ButtonOneColor = value;
        }
        public string CustomColorButtonTwo
        {
            get => ButtonTwoColor ?? HarmonyStandards.Cancel.DescriptionAttribute();
            set => ButtonTwoColor = value;
        }
        public bool Dismissable
        {
            // The nullable backing field lets "never set" mean true while an explicit false is
            // still kept.
            get => CanDissmis == null ? true : CanDissmis.GetValueOrDefault() ;
            set => CanDissmis = value;
        }
        public string ListBulletImage
        {
            get => ListImageName ?? string.Empty;
            set => ListImageName = value;
        }
        public int ListImageSize
        {
            // Zero counts as unset, so setting 0 still gives 50. Any other value, negatives
            // included, is returned unchanged.
            get => ListImageSizing != 0 ? ListImageSizing : 50;
            set => ListImageSizing = value;
        }
        public Page Page { get; set; }
        public object Object { get; set; }
        public string MessagingCenterMethod { get; set; }
    }
}
