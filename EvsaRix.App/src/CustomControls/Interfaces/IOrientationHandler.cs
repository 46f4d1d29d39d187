/*
 * Declares a contract with two calls that force landscape or portrait orientation.
 */
namespace EvsaRix.App.CustomControls.Interfaces
{
    public interface IOrientationHandler
    {
        void ForceLandscape();
        void ForcePortrait();
    }
}
