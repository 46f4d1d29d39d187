/*
 * Downloads a MIDI file as a base64 string from the song library service, decodes it and writes it
 * under the current user's "Midis" app-data folder, returning the local path. DownloadMidi builds
 * that path, checks that the server is reachable, then either hands off to DownloadPraisecharts
 * when a Praisecharts URL is given or fetches by song id and part. When the server is unreachable
 * or the id-based download fails, an existing local file is returned unless disableOfflineMode is
 * set.
 */
using System;
using System.IO;
using EvsaRix.Platform.Interfaces.FileHandler;
using EvsaRix.Models.Session;
using EvsaRix.Models.SongLibrary;
using EvsaRix.BLL.SongLibrary;
using Xamarin.Forms;
using EvsaRix.App.Enigne.Helpers;
using static EvsaRix.App.Enigne.Manager;
using Microsoft.AppCenter.Crashes;

namespace EvsaRix.App
{
    class MidiHelper
    {
        public static void DownloadPraisecharts(string DownloadUrl, string Filename)
        {
            SongList sl = new SongList();
            SongLibraryMediaViewModel sm = sl.GetPraisechartsMidi(DownloadUrl);
            // An empty payload counts as a failed download and is thrown to the caller.
            if (sm.FileString.Length == 0)
            {
                throw (new Exception("Could not download Midi"));
            }
            byte[] content = Convert.FromBase64String(sm.FileString);
            File.WriteAllBytes(Filename, content);
        }

        public static string DownloadMidi(string SongId, string SongTitle, string SelectedPartIdx, bool disableOfflineMode = false, string PraisechartsDownloadUrl=null)
        {
            SongList sl = new SongList();
            string filename = ValidationHelper.RemoveSpecialCharacters(SongTitle);
            // A part of "2" adds "_2" to the name and a null part adds nothing, so each part gets
            // its own local file.
            string SongPartExtension = SelectedPartIdx == null ? "" : "_" + SelectedPartIdx;
            string midiFilename = Path.Combine(DependencyService.Get<IFileHandler>().GetAppDataPath(SessionHandler.Use<SessionUser>().UserId + "/Midis"), filename + SongPartExtension);

            if (!CommsManager.PingServer())
            {
                if (!disableOfflineMode && File.Exists(midiFilename))
                {
                    return (midiFilename);
                }
                else
                {
                    return (null);
                }
            }

            // This call sits outside the try block, so its failures reach the caller instead of
            // falling back to a cached file or null.
            if (PraisechartsDownloadUrl != null)
            {
                DownloadPraisecharts(PraisechartsDownloadUrl, midiFilename);
                return (midiFilename);
            }

            try
            {
                SongLibraryMediaViewModel sm = sl.GetSongDownloadInfo(SongId, filename, SelectedPartIdx);
                if (sm.FileString.Length == 0)
                {
                    throw (new Exception("Could not download Midi"));
                }
                byte[] content = Convert.FromBase64String(sm.FileString);
                File.WriteAllBytes(midiFilename, content);
            }
            catch (Exception downloadEx)
            {

                // The error is reported first, then any file from an earlier download is reused.
                Crashes.TrackError(downloadEx, null, new Microsoft.AppCenter.Crashes.ErrorAttachmentLog[] { });
                if (!disableOfflineMode && File.Exists(midiFilename))
                {
                    return (midiFilename);
                }
                else
                {
                    return (null);
                }
            }
            return (midiFilename);
        }

    }
}
