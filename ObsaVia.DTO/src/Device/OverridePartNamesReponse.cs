/*
 * Response carrying a string-to-string override map and a list of error strings.
 */
using ObsaVia.DTO.SongLibrary;
using System.Collections.Generic;

namespace ObsaVia.DTO.Device
{
    public class OverridePartNamesReponse : Message, Offlineable
    {
        public Dictionary<string, string> JsonOverrides { get; set; }
        public List<string> ErrorList { get; set; }
    }
}
