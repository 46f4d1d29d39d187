/*
 * Maps each download state, plain or pressed, to an icon file name held in its Description
 * attribute and read by the DescriptionAttribute extension.
 */
using System.ComponentModel;

namespace EvsaRix.Models.Enums

{
    public enum DownloadIcons
    {
        [Description("hh_song_downloaded_hollow.png")]
        Downloaded,
        [Description("hh_song_download_hollow.png")]
        NotDownloaded,
        [Description("hh_song_downloaded_hollow_Pressed.png")]
        DownloadedPressed,
        [Description("hh_song_download_hollow_Pressed.png")]
        NotDownloadedPressed,

    }
}
