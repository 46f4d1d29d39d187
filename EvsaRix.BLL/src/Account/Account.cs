/*
 * Wraps account-related server calls: each method builds a request object, sends it through
 * CommsManager.SendAndReceive and maps the response into a view model or a bool. The session user
 * from SessionHandler.Use<SessionUser>() is shared state: GetAccountInfo reads its email and
 * writes the server's email back, and UpdateInfo reads it. Most methods catch exceptions and
 * return a failed result, usually after reporting them with Crashes.TrackError. UpdateFCM and
 * ConnectPraisecharts have no handler, so their exceptions reach the caller. UpdateInfo validates
 * its input locally before anything is sent.
 */
using System;
using System.Collections.Generic;

using EvsaRix.App.Enigne.Helpers;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.Models.Account;
using EvsaRix.Models.Session;

using ObsaVia.DTO.Device;
using ObsaVia.DTO.Enum;

using Microsoft.AppCenter.Crashes;

namespace EvsaRix.BLL.Account
{
    public class Account
    {
        /// <summary>
        /// Reads the signed-in email from the session, asks the server for that account, and copies
        /// the profile fields into the view model with Success true.
        /// </summary>
        public AccountViewModel GetAccountInfo()
        {
            try
            {
                var request = new AccountRequest() { Email = SessionHandler.Use<SessionUser>().Email };
                var response = CommsManager.SendAndReceive<AccountResponse, AccountRequest>(request, 240);

                // Overwrites the session email with the server's value when a response is received.
                if (response != null)
                    SessionHandler.Use<SessionUser>().Email = response.Email;

                // If the response is null, .Value on the null-propagated IsSubscribed throws
                // InvalidOperationException. A missing response therefore ends in the catch below
                // and yields Success false, not an empty profile.
                return new AccountViewModel
                {
                    IsSubscribed = (response?.IsSubscribed).Value,
                    Email = response?.Email,
                    FirstName = response?.FirstName,
                    LastName = response?.LastName,
                    DateOfBirth = response?.DateOfBirth,
                    Success = true
                };
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            // Reached only when the lookup failed.
            return new AccountViewModel { Success = false };
        }

        /// <summary>
        /// A null response makes response.IsMinor throw inside the try. It then yields Success
        /// false with IsMinor left at its default, the same as a failed call.
        /// </summary>
        public IsMinorViewModel GetIsMinor(string email)
        {
            try
            {
                var request = new IsMinorRequest() { Email = email };
                var response = CommsManager.SendAndReceive<IsMinorResponse, IsMinorRequest>(request, 240);
                return new IsMinorViewModel { Success = true, IsMinor = response.IsMinor };
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return new IsMinorViewModel { Success = false };
            }
        }

        /// <summary>
        /// Calls the server only when local validation finds no error. ErrorMessage lists the
        /// failed field names in check order: for example, a non-minor with an empty first name and
        /// a password failing ValidatePasswordIntegrity gets FirstName, then Password.
        /// </summary>
        public AccountViewModel UpdateInfo(string edtFirstName, string edtLastName, string edtDateOfBirth, string edtEmail, string edtPassword, bool IsMinor)
        {
            var errors = new List<string>();

            // Minors skip the name and email checks entirely, so empty names or an invalid email
            // can still be sent for them.
            if (!IsMinor) {
                //Check return errors
                if (string.IsNullOrEmpty(edtFirstName))
                {
                    errors.Add("FirstName");
                }
                if (string.IsNullOrEmpty(edtLastName))
                {
                    errors.Add("LastName");
                }
                if (!ValidationHelper.IsValidEmail(edtEmail) || string.IsNullOrEmpty(edtEmail))
                {
                    errors.Add("Email");
                }
            }
            // The password check runs for everyone unless the value equals the ten-asterisk
            // string. That value skips validation and is still placed in the request unchanged.
            if (edtPassword != "**********" && !ValidationHelper.ValidatePasswordIntegrity(edtPassword))
            {
                errors.Add("Password");
            }

            if (errors.Count == 0)
            {
                try
                {
                    //Processing
                    var request = new UpdateRequest()
                    {
                        FirstName = edtFirstName,
                        LastName = edtLastName,
                        DateOfBirth = edtDateOfBirth,
                        Email = edtEmail,
                        Password = edtPassword,
                        CurrentEmail = SessionHandler.Use<SessionUser>().Email
                    };
                    // Only the names are copied back and Success mirrors Update_Success. The
                    // session email is not changed here, even when Email differs from the
                    // CurrentEmail that was sent.
                    var response = CommsManager.SendAndReceive<UpdateResponse, UpdateRequest>(request, 240);

                    return new AccountViewModel { FirstName = response.FirstName, LastName = response.LastName, Success = response.Update_Success };
                }
                catch(Exception)
                {
                    // errors is always empty on this path, so a send failure shows as Success
                    // false with an empty ErrorMessage list, which sets it apart from a validation
                    // failure. The exception is not reported to Crashes.
                    return new AccountViewModel { ErrorMessage = errors, Success = false};
                }
            
            }

            //Return errors messages (error validation)
            return new AccountViewModel { ErrorMessage = errors, Success = false };
        }

        /// <summary>
        /// Sends the new token with the supplied email and password as the Auth_ fields. With no
        /// try block, send errors and a null response (through response.Update_Success) surface as
        /// exceptions to the caller.
        /// </summary>
        public AccountViewModel UpdateFCM(string userId, int KWSUserId, string NewFCMToken, bool isMinor, string email, string password)
        {
            //Processing
            var request = new UpdateFCMRequest()
            {
                KWSUserId = KWSUserId,
                UserId = userId,
                FCMToken = NewFCMToken,
                IsMinor = isMinor,
                Auth_Username = email,
                Auth_Password = password
            };

            var response = CommsManager.SendAndReceive<UpdateFCMResponse, UpdateFCMRequest>(request, 240);
            return new AccountViewModel { Success = response.Update_Success };
        }

        /// <summary>
        /// Asks for the address where the user signs in to PraiseCharts to connect the account.
        /// </summary>
        public AccountModel ConnectPraisecharts()
        {
            // Uses the SendAndReceive overload without the 240 argument and has no try block. A
            // null response still yields a model whose Oauth_Url is null.
            var response = CommsManager.SendAndReceive<ConnectPraisechartsResponse, ConnectPraisechartsRequest>(new ConnectPraisechartsRequest());
            return new AccountModel { Oauth_Url = response?.Oauth_Url };
        }

        /// <summary>
        /// A null response throws on response.Resend_Success inside the try, so it returns Success
        /// false just like a failed send.
        /// </summary>
        public AccountViewModel ResendEmail(string Email)
        {
            try
            {
                //Processing
                var request = new ResendRequest()
                {
                    Email = Email
                };


                var response = CommsManager.SendAndReceive<ResendResponse, ResendRequest>(request, 240);
                return new AccountViewModel { Success = response.Resend_Success };
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return new AccountViewModel { Success = false };
            }
   
        }

        /// <summary>
        /// Any exception, including one from a null response, is reported and turned into Success
        /// false.
        /// </summary>
        public AccountViewModel SendParentEmail(string userId)
        {
            try
            {
                //Processing
                var request = new SendParentEmailRequest()
                {
                    UserId = userId
                };


                var response = CommsManager.SendAndReceive<SendParentEmailResponse, SendParentEmailRequest>(request, 240);
                return new AccountViewModel { Success = response.Success };
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return new AccountViewModel { Success = false };
            }

        }

        /// <summary>
        /// Returns false both when the server reports no email sent and when the call fails, so
        /// callers cannot tell the two apart.
        /// </summary>
        public bool ParentEmailSent(string userId)
        {
            try
            {
                //Processing
                var request = new ParentEmailSentRequest()
                {
                    UserId = userId
                };


                var response = CommsManager.SendAndReceive<ParentEmailSentResponse, ParentEmailSentRequest>(request, 240);
                return response.EmailSent;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return false;
            }

        }
    }
}
