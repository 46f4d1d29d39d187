namespace EvsaRix.Models.Enums
{
    /// <summary>
    /// Feedback kinds, sent by name (ToString()).
    /// </summary>
    public enum FeedbackType
    {
        CalibrationHeadset
    }
}
