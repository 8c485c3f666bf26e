namespace SolneLia.Models
{
    public class PatientInterestModel
    {
        /// <summary>The key of the PatientInterest entity set; the record's key comes from the URL.</summary>
        public long ID { get; set; }
        public long? PATIENT_ID { get; set; }
        public string INTEREST_NAME { get; set; }
    }
}
