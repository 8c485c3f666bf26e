namespace SolneLia.Models
{
    public class PatientInvoiceModel
    {
        /// <summary>The key of the PatientInvoice entity set; the record's key comes from the URL.</summary>
        public long ID { get; set; }
        public bool? EXPORTED { get; set; }
    }
}
