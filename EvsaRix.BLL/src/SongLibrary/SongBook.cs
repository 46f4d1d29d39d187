/*
 * Wraps the songbook endpoints: list a user's songbooks, fetch one songbook or its songs, remove
 * one, and accept or decline one. Each method builds a request DTO and sends it through
 * CommsManager.SendAndReceive. It then copies the server's error list and payload into a view
 * model for the caller. Most requests identify the user by the session email. Accept/decline sends
 * the session UserId instead, and GetSongBooks takes the email as a parameter and never reads the
 * session.
 */
using EvsaRix.App.Enigne.Helpers;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.Models.Session;
using EvsaRix.Models.SongLibrary;
using ObsaVia.DTO.Device;
using ObsaVia.DTO.Enum;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;

namespace EvsaRix.BLL.SongLibrary
{
    /// <summary>
    /// Songbook queries for the signed-in user. Every failure returns a view model with no data; the
    /// error list is empty, except for removal and accept/decline, which carry the exception message.
    /// </summary>
    public class SongBook
    {
        /// <summary>
        /// Uses the caller-supplied email rather than SessionUser, so the list fetched depends
        /// entirely on the argument.
        /// </summary>
        public SongBookViewModel GetSongBooks(string email)
        {
            try
            {
                var request = new SongBookRequest
                {
                    Email = email
                };

                var response = CommsManager.SendAndReceive<SongBookResponse, SongBookRequest>(request);

                // If SendAndReceive returns null, reading response.Errors throws, and the catch
                // below returns a model with no songbooks.
                return new SongBookViewModel
                {
                    ErrorMessage = response.Errors,
                    SongBooks = response.SongBooks
                };
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new SongBookViewModel
                {
                    ErrorMessage = new List<string>()
                };
            }
        }
        /// <summary>
        /// Reuses SongLibraryViewModel, the same type SongList.GetSongList returns, with SongList
        /// filled from the songbook's songs instead of the user's library.
        /// </summary>
        public SongLibraryViewModel GetSongBookSongs(string SongBookId)
        {
            try
            {
                var request = new SongBookSongsRequest
                {
                    Email = SessionHandler.Use<SessionUser>().Email,
                    SongBookId = SongBookId,

                };

                var response = CommsManager.SendAndReceive<SongBookSongsResponse, SongBookSongsRequest>(request);

                return new SongLibraryViewModel
                {
                    ErrorMessage = response.Errors,
                    SongList = response.SongList
                };
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new SongLibraryViewModel
                {
                    ErrorMessage = new List<string>()
                };
            }
        }
        /// <summary>
        /// Only the server's error list comes back and SongList stays unset, so an empty or null
        /// ErrorMessage is the only sign the removal went through.
        /// </summary>
        public SongLibraryViewModel RemoveSongBook(string SongBookId)
        {
            try
            {
                var request = new RemoveSongBookRequest
                {
                    Email = SessionHandler.Use<SessionUser>().Email,
                    SongBookId = SongBookId
                };

                var response = CommsManager.SendAndReceive<RemoveSongBookResponse, RemoveSongBookRequest>(request);

                return new SongLibraryViewModel
                {
                    ErrorMessage = response.Errors
                };
            }
            catch (Exception ex)
            {
                // Unlike the read methods, the exception text is put into ErrorMessage, so the
                // caller gets a non-empty error list on failure.
                Crashes.TrackError(ex);
                return new SongLibraryViewModel
                {
                    ErrorMessage = new List<string> { ex.Message }
                };
            }
        }
        /// <summary>
        /// Fetches one songbook by its string id, scoped to the session email. The reply property
        /// Songbook is copied into the view model's SongBook.
        /// </summary>
        public SelectedSongBookViewModel GetSongBookBySongBookID(string SongBookId)
        {
            try
            {
                var request = new SongBookByIDRequest
                {
                    Email = SessionHandler.Use<SessionUser>().Email,
                    SongBookId = SongBookId
                };

                var response = CommsManager.SendAndReceive<SongBookByIDResponse, SongBookByIDRequest>(request);

                return new SelectedSongBookViewModel
                {
                    ErrorMessage = response.Errors,
                    SongBook = response.Songbook
                };
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new SelectedSongBookViewModel
                {
                    ErrorMessage = new List<string>()
                };
            }
        }

        /// <summary>
        /// Takes the id as an int where the other methods take a string, and identifies the user by
        /// session UserId rather than email. The reply carries a SongBooks list, returned in the
        /// same view model GetSongBooks uses.
        /// </summary>
        public SongBookViewModel AcceptDeclineSongbook(int songBookId, bool accepted)
        {
            try
            {
                var request = new AcceptDeclineSongBookRequest
                {
                    SongBookId = songBookId,
                    IsAccepted = accepted,
                    UserId = SessionHandler.Use<SessionUser>().UserId
                };

                var response = CommsManager.SendAndReceive<AcceptDeclineSongBookResponse, AcceptDeclineSongBookRequest>(request);

                return new SongBookViewModel
                {
                    ErrorMessage = response.Errors,
                    SongBooks = response.SongBooks
                };
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // The exception message becomes the single error entry, matching RemoveSongBook's
                // failure shape.
                return new SongBookViewModel
                {
                    ErrorMessage = new List<string> { ex.Message }
                };
            }
        }

    }
}
