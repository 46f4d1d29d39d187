/*
 * Song state codes; no member uses 0 or 6, so default(SongState) is unnamed.
 */
namespace ObsaVia.DTO.SongLibrary
{
  public enum SongState
  {
    DefaultOrCompleted = 1,
    Failed = 2,
    QuestionsPending = 3,
    Proccessing = 4,
    Warning = 5,
    WizardUploaded = 7
  }
}
