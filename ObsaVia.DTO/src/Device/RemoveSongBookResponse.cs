/*
 * Reply to RemoveSongBookRequest; only the base Message fields report the outcome.
 */
namespace ObsaVia.DTO.Device
{
    public class RemoveSongBookResponse : Message
    {
    }
}
