/*
 * Starts a password reset for an email by first asking the backend whether the address belongs to
 * a minor, then sending the reset to one of two services. GetIsMinor catches its own failures and
 * returns Success false, so an unknown status does not block the reset and falls back to the
 * backend request. Both backend branches build the same request and map Errors and
 * Password_Success the same way.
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
    public class ForgotPassword
    {
        public ForgotPasswordViewModel ResetPassword(string Email)
        {
            try
            {
                // Minors reset their password through KwsApiManager; everyone else goes through
                // the backend.
                var isMinorModel = new Account().GetIsMinor(Email);
                if (isMinorModel.Success)
                {
                    if (!isMinorModel.IsMinor)
                    {
                        var request = new ForgotPasswordRequest()
                        {
                            Email = Email
                        };

                        // A null reply makes the next line throw, which lands in the catch below
                        // and shows the connectivity message.
                        var response = CommsManager.SendAndReceive<ForgotPasswordResponse, ForgotPasswordRequest>(request, 240);
                        return new ForgotPasswordViewModel { ErrorMessage = response.Errors, Success = response.Password_Success };
                    }
                    else {
                        // Recover from KWS
                        var model = new KwsApiManager().ForgotPassword(Email);
                        // On success no error list is set; on failure only the KWS manager's error
                        // list is passed on.
                        if (model.Success)
                            return new ForgotPasswordViewModel { Success = true };
                        else
                            return new ForgotPasswordViewModel { ErrorMessage = model.ErrorMessage, Success = false };
                    }
                }
                else
                {
                    // The minor lookup failed, so this repeats the request sent for non-minors.
                    var request = new ForgotPasswordRequest()
                    {
                        Email = Email
                    };

                    var response = CommsManager.SendAndReceive<ForgotPasswordResponse, ForgotPasswordRequest>(request, 240);
                    return new ForgotPasswordViewModel { ErrorMessage = response.Errors, Success = response.Password_Success };
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                // Every exception is reported to the user as a connectivity problem.
                return new ForgotPasswordViewModel { ErrorMessage = new List<string> { "Could not connect, please check internet connection and try again." }, Success = false };
            }
        }
    }
}
