/*
 * Reply to AutoMapQuestionRequest, holding the questions as a list of AutoMapQuestionsDTO.
 */
using System.Collections.Generic;
using ObsaVia.DTO.AutoMap;

namespace ObsaVia.DTO.Device
{
    public class AutoMapQuestionResponse : Message
    {
        public List<AutoMapQuestionsDTO> Questions { get; set; }
    }
}
