namespace SolneLia.Models
{
    public class PatientCategoryLinkModel
    {
        /// <summary>The key of the PatientCategoryLink entity set; the record's key comes from the URL.</summary>
        public long ID { get; set; }
        public long PATIENT_ID { get; set; }
        public long PATIENT_CATEGORY_ID { get; set; }
    }
}
