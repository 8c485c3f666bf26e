/*
 * A recall type: identifier, description and a non-nullable month count that reads 0 when unset.
 */
namespace SolneLia.Models
{
    public class RecallTypesModel
    {
        public long ID { get; set; }
        public string IDENTIFIER { get; set; }
        public string DESCRIPTION { get; set; }
        public int NO_MONTHS { get; set; }
    }
}
