// Stand-in for Xamarin.Essentials' Launcher and Browser (the phone opening a web address): the address
// is printed on standard output as "open <url>".
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine($"open {uri}");
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchOptions options)
        {
            Console.WriteLine($"open {uri}");
            return Task.CompletedTask;
        }
    }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
        public BrowserTitleMode TitleMode { get; set; }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
    }

    public enum BrowserTitleMode
    {
        Show,
    }
}
