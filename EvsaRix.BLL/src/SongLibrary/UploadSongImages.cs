/*
 * Sends blob locations and song details to the server for conversion, tagging each request with
 * the session user's email. BlobScanAndPlay handles one blob and returns MIDI data.
 * ConfirmPhotosForMap_Blob sends a set of locations and returns only the server's error list. Both
 * catch exceptions and report them through Crashes.TrackError.
 */
using System;
using System.Collections.Generic;
using ObsaVia.DTO.Device;
using ObsaVia.DTO.Enum;
using EvsaRix.App.Enigne.Helpers;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.Models.SongLibrary;
using EvsaRix.Models.Session;
using Microsoft.AppCenter.Crashes;

namespace EvsaRix.BLL.SongLibrary
{
    public class UploadSongImages
    {
        public UploadImageMidiViewModel BlobScanAndPlay(string BlobLocation, string SongName, int initialTempo = 125)
        {
            try
            {
                var request = new ScanAndPlayBlobRequest()
                {
                    BlobLocation = BlobLocation,
                    SongName = SongName,
                    Email = SessionHandler.Use<SessionUser>().Email,
                    InitialTempo = initialTempo
                };

                // Passes 600 rather than the 240 used by this class's other call. A null response
                // throws on response.MidiSuccess and falls to the catch, which yields MidiSuccess
                // false.
                var response = CommsManager.SendAndReceive<UploadImageResponse, ScanAndPlayBlobRequest>(request, 600);

                return new UploadImageMidiViewModel
                {
                    MidiSuccess = response.MidiSuccess,
                    MidiData = response.MidiData,
                };
            }
            catch (Exception e) { Crashes.TrackError(e); }

            return new UploadImageMidiViewModel { MidiSuccess = false };
        }

        /// <summary>
        /// The blobLocations dictionary is forwarded unchanged, along with the songbook id. The
        /// result has no success flag, only the server's Errors list copied into ErrorMessage.
        /// </summary>
        public UploadImageViewModel ConfirmPhotosForMap_Blob(string SongName, int InitialTempo, Dictionary<int, string> blobLocations, string songbookid)
        {
            try
            {
                var request = new ConfirmImagesBlobRequest()
                {
                    SongName = SongName,
                    Email = SessionHandler.Use<SessionUser>().Email,
                    InitialTempo = InitialTempo,
                    BlobLocations = blobLocations,
                    SongBookID = songbookid
                };

                var response = CommsManager.SendAndReceive<ConfirmImagesResponse, ConfirmImagesBlobRequest>(request, 240);
                return new UploadImageViewModel { ErrorMessage = response.Errors };
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                // On failure the error list carries the exception message, so callers can tell a
                // crash from success by ErrorMessage alone.
                return new UploadImageViewModel { ErrorMessage = new List<string> { e.Message } };
            }
        }
    }
}
