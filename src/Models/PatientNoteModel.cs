namespace SolneLia.Models
{
    public class PatientNoteModel
    {
        /// <summary>The key of the PatientNote entity set; the record's key comes from the URL.</summary>
        public long ID { get; set; }
        public long PATIENT_ID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public Microsoft.OData.Edm.Date? NOTE_DATE { get; set; }
        public string DESCRIPTION { get; set; }
        public string NOTE { get; set; }
    }
}
