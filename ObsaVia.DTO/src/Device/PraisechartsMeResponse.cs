/*
 * Reply to the Me request, carrying only a credits value as a double.
 */
namespace ObsaVia.DTO.Device
{
    public class PraisechartsMeResponse : Message, Offlineable
    {
        public double credits { get; set; }
    }
}
