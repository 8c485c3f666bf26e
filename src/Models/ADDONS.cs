namespace SolneLia.Models
{
    /// <summary>An add-on operation of a spectacle lens: C (create from SPECLENS_ADDON_DESCRIPTION_ID), U or D (the add-on ID).</summary>
    public class ADDONS
    {
        public string OPERATION { get; set; }
        public long SPECLENS_ADDON_DESCRIPTION_ID { get; set; }
        public long ID { get; set; }
        public decimal? AMOUNT { get; set; }
    }
}
