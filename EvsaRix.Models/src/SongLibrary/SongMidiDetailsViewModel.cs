/*
 * Declares a class with no members, so its instances carry no data.
 */
using ObsaVia.DTO.SongLibrary;

namespace EvsaRix.Models.SongLibrary
{
  public  class SongMidiDetailsViewModel
    {
    }
}
