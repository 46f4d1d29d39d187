/*
 * Holds one answer per staff: the chosen staff option, its staff count, and a chosen option for
 * each harmony part.
 */
using System.Collections.Generic;

namespace ObsaVia.DTO.AutoMap
{
  public class AutoMapAnswersDTO
  {
    public List<AutoMapAnswer> Answers { get; set; }
  }

  public class AutoMapAnswer
  {
    public int StaffChoice { get; set; }
    public List<HarmonyChoice> Harmonies { get; set; }
    public int StaffCount { get; set; }
  }

  public class HarmonyChoice
  {
    public int Part { get; set; }
    public int Choice { get; set; }
  }
}
