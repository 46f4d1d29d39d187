namespace EvsaRix.Models.Enums
{
    /// <summary>
    /// Compared through ToString() with the string UniversalPopup sends, so each name must stay
    /// equal to that string.
    /// </summary>
    public enum UniversalReturnValues
    {
        ButtonOne
    }
}
