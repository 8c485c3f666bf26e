/*
 * Groups an examination's clinical notes and completed flag. ExaminationModel carries it as
 * DETAILS instead of flat note fields.
 */
namespace SolneLia.Models
{
    public class ExaminationDetails
    {
        public string ADVICE_MANAGEMENT_NOTE { get; set; }
        public string COMPLAINT_NOTE { get; set; }
        public bool? COMPLETED { get; set; }
        public string FAMILY_OCULAR_HISTORY_NOTE { get; set; }
        public string GENERAL_HEALTH_NOTE { get; set; }
        public string PAST_OCULAR_HISTORY_NOTE { get; set; }
    }
}
