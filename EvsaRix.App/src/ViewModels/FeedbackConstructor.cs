/*
 * Plain data holder for a feedback exchange. It carries context such as the game scene and song,
 * three free-form strings and an optional PostBack callback, and has no logic of its own.
 */
using System;
using EvsaRix.App.CocosSharp_Elements;
using Xamarin.Forms;

namespace EvsaRix.App.ViewModels
{
    public class FeedbackConstructor
    {
        public string type { get; set; }
        public string email { get; set; }
        public bool response { get; set; } = false;
        public GameScene gameScene { get; set; }
        public Song Song { get; set; }
        public System.Action PostBack { get; set; }
        public string StringValueOne { get; set; }
        public string StringValueTwo { get; set; }
        public string StringValueThree { get; set; }
    }
}
