/*
 * Requests the songbook index, default or not, and copies the server's errors and songbooks into a
 * view model. There is no exception handling, so send failures and a null response surface to the
 * caller.
 */
using System;
using static EvsaRix.App.Enigne.Manager;
using EvsaRix.Models.SongLibrary;
using ObsaVia.DTO.Device;
using ObsaVia.DTO.Enum;

namespace EvsaRix.BLL.Songbooks
{
    public class Songbooks
    {
        public SongbooksIndexViewModel Index(bool IsDefault)
        {
            var request = new SongbooksIndexRequest()
            {
                IsDefault = IsDefault
            };

            var response = CommsManager.SendAndReceive<SongbooksIndexResponse, SongbooksIndexRequest>(request, 240);
            return new SongbooksIndexViewModel {
                ErrorMessage = response.Errors,
                Songbooks = response.Songbooks
            };
        }
    }
}
