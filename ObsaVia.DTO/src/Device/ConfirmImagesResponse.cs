/*
 * Reply to ConfirmImagesBlobRequest; it adds no fields, so Message's Success and Errors carry the
 * result.
 */
namespace ObsaVia.DTO.Device
{
    public class ConfirmImagesResponse : Message
    {
    }
}
