/*
 * Carries part-name overrides in a single string property.
 */
namespace EvsaRix.Models.SongLibrary
{
    public class PartNameOverriedViewModel
    {
        public string JsonOverides { get; set; }
    }
}
