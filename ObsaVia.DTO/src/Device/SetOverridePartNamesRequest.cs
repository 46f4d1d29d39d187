/*
 * Authenticated request that stores part name overrides for song SongId; it shares
 * OverridePartNamesReponse with GetOverridePartNamesRequest.
 */
using System.Collections.Generic;

namespace ObsaVia.DTO.Device
{
    [ApiCall(true, "/api/SongLibrary/SetOverridePartNames", typeof(OverridePartNamesReponse))]
    public class SetOverridePartNamesRequest : Message
    {
        public string SongId { get; set; }
        public string Email { get; set; }
        public Dictionary<string, string> JsonOverrides { get; set; }
    }
}
