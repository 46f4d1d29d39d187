/*
 * Wraps a list of user genre DTOs.
 */
using System.Collections.Generic;
using ObsaVia.DTO.SongLibrary;

namespace EvsaRix.Models.SongLibrary
{
    public class UserGenreViewModel
    {
        public List<UserGenreDTO> UserGenres { get; set; }
    }
}
