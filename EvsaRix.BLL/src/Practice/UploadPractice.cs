/*
 * Uploads a practice recording for the signed-in user, taking the email from the session, and
 * returns the backend's error list as an UploadPracticeViewModel.
 */
using System;
using System.Collections.Generic;
using ObsaVia.DTO.Device;
using ObsaVia.DTO.Enum;
using EvsaRix.App.Enigne.Helpers;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.Models.Practice;
using EvsaRix.Models.Session;
using Microsoft.AppCenter.Crashes;


namespace EvsaRix.BLL.Practice
{
    public class UploadPractice
    {
        /// <summary>
        /// Sends the whole recording as a byte array in one request. A failure gives an error
        /// list holding the exception message.
        /// </summary>
        public UploadPracticeViewModel UploadRecording(byte[] FileBytes, string SongName)
        {
            try
            {
                // Reading the session email happens inside the try, so any exception it raises
                // also ends up in the returned error list.
                var request = new UploadRecordingRequest()
                {
                    FileBytes = FileBytes,
                    SongName = SongName,
                    Email = SessionHandler.Use<SessionUser>().Email,
                };
                var response = CommsManager.SendAndReceive<UploadRecordingResponse, UploadRecordingRequest >(request, 240);
                // Only ErrorMessage is set, so callers judge the outcome from this list, which is
                // the backend's Errors on a reply.
                return new UploadPracticeViewModel { ErrorMessage = response.Errors };
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return new UploadPracticeViewModel { ErrorMessage = new List<string> { e.Message } };
            }
        }
    }
}
