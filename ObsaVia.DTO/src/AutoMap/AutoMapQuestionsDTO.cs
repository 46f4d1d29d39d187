/*
 * Lists staves, each carrying a list of integer harmony values.
 */
using System.Collections.Generic;


namespace ObsaVia.DTO.AutoMap
{
  public class AutoMapQuestionsDTO
  {
    public List<Staff> Staves { get; set; }
  }

  public class Staff
  {
    public List<int> Harmonies { get; set; }
  }
}
