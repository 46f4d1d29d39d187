/*
 * Deletes a user account by email with one backend request, checking locally only that an email is
 * given. It turns the backend's errors and success flag into a DeleteViewModel. Exceptions from
 * the request go to the crash service and do not reach the caller.
 */
using System;
using System.Collections.Generic;

using Microsoft.AppCenter.Crashes;

using ObsaVia.DTO.Enum;
using ObsaVia.DTO.Device;

using EvsaRix.Models.Account;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.App.Enigne.Helpers;

namespace EvsaRix.BLL.Account
{
    public class Delete
    {
        /// <summary>
        /// Rejects a null or empty email before any backend call. The error list is null when an
        /// exception occurs.
        /// </summary>
        public DeleteViewModel DeleteUserAccount(string Email)
        {
            var errors = new List<string>();
            if (string.IsNullOrEmpty(Email))
            {
                errors.Add("Email Field can not be empty");
            }
            // The list holds at most one entry at this point, so this is true exactly when an
            // email was given.
            if (errors.Count == 0)
            {
                try
                {
                    var request = new DeleteUserAccountRequest()
                    {
                        Email = Email
                    };

                    var response = CommsManager.SendAndReceive<DeleteUserAccountResponse, DeleteUserAccountRequest>(request, 240);
                    // Both the error list and the success flag come straight from the backend's
                    // reply.
                    return new DeleteViewModel { ErrorMessage = response.Errors, Success = response.DeleteSuccess };
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    return new DeleteViewModel { Success = false };
                }
            }
            return new DeleteViewModel { ErrorMessage = errors, Success = false };
        }
    }
}
