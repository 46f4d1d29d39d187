/*
 * Fetches the terms text and records a user's acceptance through two independent server calls,
 * each sent with CommsManager.SendAndReceive and mapped into a TermsViewModel. Neither method
 * shares state with the other or needs to be called first. Both catch every exception, report it
 * to App Center and return Success false with no error messages.
 */
using System;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.Models.Account;
using Microsoft.AppCenter.Crashes;

namespace EvsaRix.BLL.Account
{
    public class TermsAndConditions
    {
        /// <summary>
        /// Fetches the terms text. A null response yields null text and errors rather than an
        /// exception.
        /// </summary>
        public TermsViewModel GetTermsAndConditions()
        {
            try
            {
                var request = new ObsaVia.DTO.Device.TermsRequest { };

                var response = CommsManager.SendAndReceive<ObsaVia.DTO.Device.TermsResponse, ObsaVia.DTO.Device.TermsRequest>(request);
                // Success is not assigned on this path, so it keeps the view model's default even
                // when the text arrives.
                return new TermsViewModel
                {
                    TermsAndConditionText = response?.TermsAndConditions,
                    ErrorMessage = response?.Errors?? null
                };
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return new TermsViewModel
                {
                    Success = false
                };
            }
        }
        /// <summary>
        /// Always records acceptance as true; this call cannot withdraw acceptance.
        /// </summary>
        public TermsViewModel AcceptTerms(string Email)
        {
            try
            {
                var request = new ObsaVia.DTO.Device.TermsAcceptedRequest
                {
                    Email = Email,
                    TermsAccepted = true

                };

                var response = CommsManager.SendAndReceive<ObsaVia.DTO.Device.TermsAcceptedResponse, ObsaVia.DTO.Device.TermsAcceptedRequest>(request);
                // TermsAccepted_Success is read without a null check, so a null response throws
                // here and ends in the catch below.
                return new TermsViewModel
                {
                    Success = response.TermsAccepted_Success,
                    ErrorMessage = response?.Errors ?? null
                };
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return new TermsViewModel
                {
                    Success = false
                };
            }
        }
    }
}
