/*
 * Defines the gesture contract: an implementer raises OnGesture with a GesturePayload, and
 * EventType lists five gesture kinds numbered from zero.
 */
using CocosSharp;
using Xamarin.Forms;

namespace EvsaRix.App.CustomControls.Interfaces
{
    public delegate void GestureEvent(GesturePayload payload);

    public enum EventType
    {
        SwipeLeft = 0,
        SwipeRight,
        SwipeUp,
        SwipeDown,
        DoubleTap
    }

    public interface IGestureHandler
    {
        event GestureEvent OnGesture;
    }
}
