/*
 * Sends a caller-built support ticket request to the server as it stands and wraps the outcome in
 * a ZendeskViewModel, reporting any exception to App Center.
 */
using System;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.Models.Account;
using Microsoft.AppCenter.Crashes;

namespace EvsaRix.BLL.Account
{
    public class Zendesk
    {
        /// <summary>
        /// The server response is discarded. Only an exception sets Success false explicitly.
        /// </summary>
        public ZendeskViewModel CreateZendeskTicket(ObsaVia.DTO.Device.ZendeskRequest newTicket)
        {
            try
            {
                var request = newTicket;

                CommsManager.SendAndReceive<ObsaVia.DTO.Device.ZendeskResponse, ObsaVia.DTO.Device.ZendeskRequest>(request);
                // Nothing is set here, so Success keeps the view model's default and the caller
                // learns nothing from the server.
                return new ZendeskViewModel
                {
                };
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return new ZendeskViewModel
                {
                    Success = false
                };
            }
        }
    }
}
