/*
 * Client-side operations for a user's song library. They cover the personal and default song
 * lists, song media and XML downloads, the auto-map question/answer exchange, tempo changes,
 * part-name overrides, deletion, genres and recently played songs. Most methods build a request
 * DTO, send it with CommsManager.SendAndReceive, and map the reply into a view model, using the
 * SessionUser email where a user is needed. Failures are mostly reported to App Center and
 * returned as a view model with an empty error list or a generic "try again later" message. The
 * URL and owner-email methods and the recently played pair have no catch, so their exceptions
 * reach the caller.
 */
using EvsaRix.App.Enigne.Helpers;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.Models.Session;
using EvsaRix.Models.SongLibrary;
using ObsaVia.DTO.AutoMap;
using ObsaVia.DTO.Device;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvsaRix.BLL.SongLibrary
{
    public class SongList
    {
        public SongLibraryViewModel GetSongList()
        {
            try
            {
                var errorMessages = new List<string>();
                var request = new SongListRequest
                {
                    Email = SessionHandler.Use<SessionUser>().Email
                };

                var response = CommsManager.SendAndReceive<SongListResponse, SongListRequest>(request);

                // Server errors and songs are passed through unchanged. A null response throws on
                // response.Errors and ends in the catch with an empty error list and no songs.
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
        /// When email is null, the request goes out with Email left at its default; only a non-null
        /// argument sets it.
        /// </summary>
        public SongLibraryViewModel GetDefaultSongList(string email =null)
        {
            try
            {
                var errorMessages = new List<string>();
                var request = new StandardListRequest();
                if (email != null)
                {
                    request.Email = email;
                }
                var response = CommsManager.SendAndReceive<StandardListResponse, StandardListRequest>(request);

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
        /// PartIndex is optional and passed through as given. The returned error list is always
        /// empty: server errors are not copied, and a null response gives a null FileString rather
        /// than an exception.
        /// </summary>
        public SongLibraryMediaViewModel GetSongDownloadInfo(string LibraryId, string FileName, string PartIndex = null)
        {
            var errorMessages = new List<string>();
            try
            {
                
                var request = new SongInfoRequest
                {
                    SongLibraryId = LibraryId,
                    FileName = FileName,
                    PartIndex = PartIndex
                };

                var response = CommsManager.SendAndReceive<SongInfoResponse, SongInfoRequest>(request);

                return new SongLibraryMediaViewModel
                {
                    ErrorMessage = errorMessages,
                    FileString = response?.FileString
                };

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new SongLibraryMediaViewModel
                {
                    ErrorMessage = new List<string>()
                };
            }
        }
        /// <summary>
        /// Reads the reply as SongInfoResponse, the same type GetSongDownloadInfo uses. A null
        /// response yields an empty error list and an empty FileString. There is no try/catch, so a
        /// transport exception propagates.
        /// </summary>
        public SongLibraryMediaViewModel GetPraisechartsMidi(string DownloadUrl)
        {
            var request = new PraisechartsDownloadRequest { downloadUrl = DownloadUrl };
            var response = CommsManager.SendAndReceive<SongInfoResponse, PraisechartsDownloadRequest>(request);
            return new SongLibraryMediaViewModel
            {
                ErrorMessage = response?.Errors ?? new List<string>(),
                FileString = response?.FileString ?? ""
            };
        }

        /// <summary>
        /// A null response gives IsConnected false and null item lists, while ErrorMessage is still
        /// a non-null empty list.
        /// </summary>
        public PraisechartsSongsViewModel GetPraisechartsSongs(string OwnerEmail)
        {
            var request = new PraisechartsSongsRequest { OwnerEmail = OwnerEmail };
            var response = CommsManager.SendAndReceive<PraisechartsSongsResponse, PraisechartsSongsRequest>(request);
            return new PraisechartsSongsViewModel
            {
                ErrorMessage = response?.Errors ?? new List<string>(),
                IsConnected = response?.IsConnected ?? false,
                PraisechartsOwnedItems = response?.PraisechartsOwnedItems,
                PraisechartsPublicItems = response?.PraisechartsPublicItems
            };
        }

        /// <summary>
        /// Server errors are not forwarded. On success ErrorMessage is empty, and XMLString is null
        /// when the response is, while any exception becomes the single generic message.
        /// </summary>
        public XMLDownloadViewModel GetXMLFile(string LibraryId)
        {
            var errorMessages = new List<string>();
            try
            {

                var request = new XMLInfoRequest
                {
                    LibraryId = LibraryId,
                    Email = SessionHandler.Use<SessionUser>().Email
                };


                var response = CommsManager.SendAndReceive<XMLInfoResponse, XMLInfoRequest>(request);

                return new XMLDownloadViewModel
                {
                    ErrorMessage = errorMessages,
                    XMLString = response?.FileString
                };

            }
            catch (Exception ex)
            {
                List<string> errorstest = new List<string>();
                errorstest.Add("An error occured. Please try again later");
                Crashes.TrackError(ex);
                return new XMLDownloadViewModel
                {
                    ErrorMessage = errorstest
                };
            }
        }
        /// <summary>
        /// Maps each server question set into the app's QuestionSet, copying only each staff's
        /// Harmonies into the app-side Staff type.
        /// </summary>
        public AutoMapQuestionsViewModel GetAutoMapQuestions(string LibraryId)
        {
            var errorMessages = new List<string>();
            try
            {
                
                var request = new AutoMapQuestionRequest
                {
                    LibraryId = LibraryId,
                    Email = SessionHandler.Use<SessionUser>().Email
                };

                var response = CommsManager.SendAndReceive<AutoMapQuestionResponse,AutoMapQuestionRequest>(request);

                // A null response or null Questions makes Select throw. That lands in the catch,
                // which returns the generic message and an empty question list.
                return new AutoMapQuestionsViewModel
                {
                    ErrorMessage = errorMessages,
                    Questions = response.Questions.Select(f => new QuestionSet { Staves = f.Staves.Select(e => new EvsaRix.Models.SongLibrary.Staff { Harmonies = e.Harmonies }).ToList() }).ToList() ?? new List<QuestionSet>()
                };

            }
            catch (Exception ex)
            {
                List<string> errorstest = new List<string>();
                errorstest.Add("An error occured. Please try again later");
                Crashes.TrackError(ex);
                return new AutoMapQuestionsViewModel
                {
                    ErrorMessage = errorstest,
                    Questions = new List<QuestionSet>()
                };
            }
        }
        /// <summary>
        /// Converts the app's AutoMapAnswersDTO into the wire DTO of the same name. For each answer
        /// it copies StaffChoice, StaffCount, and Choice and Part for every harmony, and this
        /// conversion is redone on each attempt.
        /// </summary>
        public AutoMapAnswersViewModel SendAutoMapAnswers(string LibraryId, EvsaRix.Models.SongLibrary.AutoMapAnswersDTO answersDTO, int retries = 0)
        {
            var errorMessages = new List<string>();
            try
            {

                var request = new AutoMapAnswersRequest
                {
                    LibraryId = LibraryId,
                    Email = SessionHandler.Use<SessionUser>().Email,
                    Answers = new ObsaVia.DTO.AutoMap.AutoMapAnswersDTO { Answers = answersDTO.Answers.Select(f => new ObsaVia.DTO.AutoMap.AutoMapAnswer { Harmonies = f.Harmonies.Select(c => new ObsaVia.DTO.AutoMap.HarmonyChoice { Choice = c.Choice, Part = c.Part }).ToList(),StaffChoice = f.StaffChoice, StaffCount = f.StaffCount }).ToList() }
                };

                var response = CommsManager.SendAndReceive<AutoMapAnswersResponse, AutoMapAnswersRequest>(request);

                // A null response is retried by calling this method again with retries raised by
                // one, for up to 11 sends in all. Example: starting at 0, after the eleventh null
                // reply retries is 10 and the test fails. response.XmlSuccess then throws, and the
                // catch returns the generic error with XmlSuccess false.
                if(response == null && retries < 10)
                {
                    retries++;
                    return SendAutoMapAnswers(LibraryId, answersDTO, retries);
                }
                return new AutoMapAnswersViewModel
                {
                    ErrorMessage = errorMessages,
                    XmlSuccess = response.XmlSuccess
                };

            }
            catch (Exception ex)
            {
                List<string> errorstest = new List<string>();
                errorstest.Add("An error occured. Please try again later");
                Crashes.TrackError(ex);
                return new AutoMapAnswersViewModel
                {
                    ErrorMessage = errorstest,
                    XmlSuccess = false
                };
            }
        }
        /// <summary>
        /// BeatUnit defaults to "quarter". The result reuses AutoMapAnswersViewModel, and on
        /// success it carries only XmlSuccess and an empty error list.
        /// </summary>
        public AutoMapAnswersViewModel UpdateTempo(string LibraryId, int NewTempo, string BeatUnit = "quarter")
        {
            var errorMessages = new List<string>();
            try
            {

                var request = new TempoUpdateRequest
                {
                    LibraryId = LibraryId,
                    Email = SessionHandler.Use<SessionUser>().Email,
                    NewTempo = NewTempo,
                    BeatUnit = BeatUnit
                };

                var response = CommsManager.SendAndReceive<TempoUpdateResponse, TempoUpdateRequest>(request);

                return new AutoMapAnswersViewModel
                {
                    ErrorMessage = errorMessages,
                    XmlSuccess = response.XmlSuccess
                };

            }
            catch (Exception ex)
            {
                List<string> errorstest = new List<string>();
                errorstest.Add("An error occured. Please try again later");
                Crashes.TrackError(ex);
                return new AutoMapAnswersViewModel
                {
                    ErrorMessage = errorstest,
                    XmlSuccess = false
                };
            }
        }
			/// <summary>
			/// Hands the song straight to a dedicated CommsManager method, with no request DTO and
			/// no exception handling.
			/// </summary>
			public void AddRecentlyPracticed(SongViewModel song)
			{
				CommsManager.AddRecentlyPlayed(song);
			}

			/// <summary>
			/// Same direct pass-through as AddRecentlyPracticed, keyed by the given UserId rather
			/// than the session.
			/// </summary>
			public List<SongViewModel> GetRecentlyPlayed(string UserId)
			{
				return CommsManager.GetRecentlyPlayed(UserId);
			}

         /// <summary>
         /// Returns the server's response object itself, not a view model, so a null reply is
         /// returned as null. On exception a new default OverridePartNamesReponse is returned
         /// instead.
         /// </summary>
         public OverridePartNamesReponse GetPartNameOverrides(string SongId)
         {
				try
				{
					var errorMessages = new List<string>();
					var request = new GetOverridePartNamesRequest
					{
					   SongId = SongId,
                  Email = SessionHandler.Use<SessionUser>().Email,
					};

					var response = CommsManager.SendAndReceive<OverridePartNamesReponse, GetOverridePartNamesRequest>(request);

               return response;

				}
				catch (Exception ex)
				{
					Crashes.TrackError(ex);
					return new OverridePartNamesReponse();
				}
			}

         /// <summary>
         /// Sends the whole overrides dictionary as JsonOverrides. Return and failure behaviour
         /// match GetPartNameOverrides.
         /// </summary>
         public OverridePartNamesReponse SetPartNameOverrides(string SongId, Dictionary<string, string> overrides)
         {
            try
            {
               var errorMessages = new List<string>();
               var request = new SetOverridePartNamesRequest
               {
                  SongId = SongId,
                  Email = SessionHandler.Use<SessionUser>().Email,
                  JsonOverrides = overrides
               };

               var response = CommsManager.SendAndReceive<OverridePartNamesReponse, SetOverridePartNamesRequest>(request);

               return response;

            }
            catch (Exception ex)
            {
               Crashes.TrackError(ex);
               return new OverridePartNamesReponse();
            }
         }

     		public SongLibraryMediaViewModel DeleteSongFromMySongbook(string songLibraryId)
		{
			var errorMessages = new List<string>();
			try
			{
				// Convert.ToInt32 throws on non-numeric text, which the catch turns into "Unable
				// to delete song". A null string converts to 0, and the request is still sent.
				var Id = Convert.ToInt32(songLibraryId);
				var request = new DeleteSongRequest
				{
					SongLibraryId = Id,
					Email = SessionHandler.Use<SessionUser>().Email
				};
				var response = CommsManager.SendAndReceive<DeleteSongReponse, DeleteSongRequest>(request);

				if (response == null || (response.Errors != null && response.Errors.Any()))
				{
					errorMessages.Add("Unable to delete song");
					return new SongLibraryMediaViewModel
					{
						ErrorMessage = errorMessages
					};
				}

				// Success returns a model with no error list set. A null response or server
				// errors are reported as "Unable to delete song".
				return  new SongLibraryMediaViewModel
				{
				};

			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
				errorMessages.Add("Unable to delete song");
            return new SongLibraryMediaViewModel
				{
					ErrorMessage = errorMessages
				};
			}
		}
      

      public GenreViewModel GetGenres()
      {
         try
         {
            var request = new GenreRequest();

            var response = CommsManager.SendAndReceive<GenreResponse, GenreRequest>(request);

            // Genres is copied from response.GenreDTOs. A null response throws into the catch,
            // which returns a GenreViewModel with nothing set.
            return new GenreViewModel
            {
               Genres = response.GenreDTOs
               
            };

         }
         catch (Exception ex)
         {
            Crashes.TrackError(ex);
            return new GenreViewModel();
         }
      }

   }
}
