using Microsoft.OData.Edm;

namespace SolneLia.Models
{
    public class ExaminationModel
    {
        /// <summary>The key of the Examination entity set; the record's key comes from the URL.</summary>
        public long ID { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public ExaminationDetails DETAILS { get; set; }
        public Date? EXAM_DATE { get; set; }
        public string EXAM_TIME { get; set; }
        public long OPTOMETRIST_ID { get; set; }
        public long PATIENT_ID { get; set; }
    }
}
