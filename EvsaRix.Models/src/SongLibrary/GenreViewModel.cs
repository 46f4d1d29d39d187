/*
 * Wraps a list of genre DTOs for display.
 */
using ObsaVia.DTO.SongLibrary;
using System.Collections.Generic;

namespace EvsaRix.Models.SongLibrary
{
    public class GenreViewModel
    {
        public List<GenreDTO> Genres { get; set; }
    }
}
