/*
 * Sends registration and genre choices to the app server through CommsManager. RegisterNewUser
 * checks the fields locally, takes the device's Firebase token when none is passed, sends a
 * RegisterRequest and reports success only when the server returns no errors. AddUserSelectedGenre
 * posts a user's genre ids and returns the list the server sends back. Exceptions are sent to
 * AppCenter Crashes and become results without data.
 */
using System;
using System.Collections.Generic;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.Models.Account;
using EvsaRix.App.Enigne.Helpers;
using EvsaRix.Models.Session;
using EvsaRix.Models.SongLibrary;
using Microsoft.AppCenter.Crashes;
using Plugin.FirebasePushNotification;

namespace EvsaRix.BLL.Account
{
    public class Register
    {
        public RegisterViewModel RegisterNewUser(string Email, string Password, string fcm_token, string Firstname, string Lastname, string DateOfBirth, int KWSUserId, bool isMinor, bool PushNotificatoinsEnabled)
        {
            var errorMessage = new List<string>();


            

            if (string.IsNullOrEmpty(Email))
            {
                // Missing fields are reported with keys such as "EmailRequired", while the
                // bad-format case uses a readable sentence.
                errorMessage.Add("EmailRequired");
            }
            else if (!isMinor && !ValidationHelper.IsValidEmail(Email))
            {
                errorMessage.Add("Email is not a valid address.");
            }




            if (string.IsNullOrEmpty(DateOfBirth))
            {
                errorMessage.Add("DOBRequired");
            }
            if (string.IsNullOrEmpty(Password))
            {
                errorMessage.Add("PasswordRequired");
            }

            //This is pass in from Login Viewmodel
            if (string.IsNullOrEmpty(fcm_token))
            {
                // A caller can pass an empty token; the current Firebase token is sent in its
                // place.
                fcm_token = CrossFirebasePushNotification.Current.Token;
            }
            // The subscription flag is cleared before validation, so it is reset even when
            // registration is rejected.
            SessionHandler.Use<SessionUser>().IsSubscribed = false;

            if (errorMessage.Count == 0)
            {
                try
                {
                    //send to server
                    var hhEmail = new ObsaVia.DTO.Device.RegisterRequest
                    {
                        Email = Email,
                        Password = Password,
                        ConfirmPassword = Password,
                        FirstName = Firstname,
                        FCMToken = fcm_token,
                        LastName = Lastname,
                        DateOfBirth = DateOfBirth,
                        Auth_Username = Email,
                        Auth_Password = Password,
                        KWSUserId = KWSUserId,
                        PushNotificatoinsEnabled = PushNotificatoinsEnabled,
                        TermsAgreed = SessionHandler.Use<SessionUser>().TermsAccepted
                    };
                    var response = CommsManager.SendAndReceive<ObsaVia.DTO.Device.RegisterResponse, ObsaVia.DTO.Device.RegisterRequest>(hhEmail);
                    var registerSucccess = true;
                    // Success is derived from the server's error list: null or empty means
                    // success, so a list with one entry makes Success false.
                    if (response.Errors != null && response.Errors.Count > 0)
                    {
                        registerSucccess = false;
                    }

                    return new RegisterViewModel
                    {
                        ErrorMessage = response.Errors,
                        Success = registerSucccess
                    };
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    // The local list is empty at this point, because the request is sent only when
                    // validation passed, so the page gets no message for the failure.
                    return new RegisterViewModel
                    {
                        Success = false,
                        ErrorMessage = errorMessage
                    };
                }
            }

            return new RegisterViewModel()
            {
                ErrorMessage = errorMessage,
                Success = false
            };
        }

        public UserGenreViewModel AddUserSelectedGenre(List<int> userSelectedGenres, string currentUserId)
        {
            try
            {
                var request = new ObsaVia.DTO.Device.UserGenreRequest
                {
                    GenreIds = userSelectedGenres,
                    UserId = currentUserId
                };

                // The returned view model holds what the server sends back in UserGenreDTOs, not
                // the ids that were sent.
                var response = CommsManager.SendAndReceive<ObsaVia.DTO.Device.UserGenreResponse, ObsaVia.DTO.Device.UserGenreRequest>(request);
                return new UserGenreViewModel
                {
                    UserGenres = response.UserGenreDTOs
                };
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                // On failure UserGenres is left unset, so callers should not expect a list.
                return new UserGenreViewModel();
            }
        }
    }
}
