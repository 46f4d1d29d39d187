/*
 * Carries one gesture: its EventType and the x and y position as floats.
 */
namespace EvsaRix.App.CustomControls.Interfaces
{
    public class GesturePayload
    {
        public EventType GestureType{ get; set; }
        public float x { get; set; }
        public float y { get; set; }
    }
}
