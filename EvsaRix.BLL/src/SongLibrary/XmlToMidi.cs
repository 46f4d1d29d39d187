/*
 * Sends an XML string with song, library and songbook identifiers, plus the session user's email,
 * in one request. The response is discarded and failures are only reported through
 * Crashes.TrackError, so the caller cannot learn the outcome.
 */
using System;

using ObsaVia.DTO.Device;
using ObsaVia.DTO.Enum;

using EvsaRix.App.Enigne.Helpers;
using static EvsaRix.App.Enigne.Manager;

using EvsaRix.Models.Session;
using Microsoft.AppCenter.Crashes;
namespace EvsaRix.BLL.SongLibrary
{
    public class XmlToMidi
    {
        public void SendXML(string xml, string SongName, string LibraryId, string SongbookID)
        {
            try
            {
                // The session email is read inside the try, so a session lookup failure is also
                // only reported, not thrown.
                var request = new XMLtoMidiRequest()
                {
                    XmlString = xml,
                    Email = SessionHandler.Use<SessionUser>().Email,
                    SongName = SongName,
                    SongLibraryId = LibraryId,
                    SongbookID = SongbookID
                };
                CommsManager.SendAndReceive<XMLtoMidiResponse, XMLtoMidiRequest>(request, 240);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
    }
}
