namespace SolneLia.Models
{
    /// <summary>An other stock item with its branch values.</summary>
    public class OtherItemModel
    {
        /// <summary>The key of the entity set; the record's key comes from the URL.</summary>
        public long ID { get; set; }
        public string BARCODE { get; set; }
        public BRANCH_INFO BRANCH_INFO { get; set; }
        public string CATEGORY_IDENTIFIER { get; set; }
        public string DESCRIPTION { get; set; }
        public string EYETALK_BOOKCODE { get; set; }
        public string EYETALK_PERMID { get; set; }
        public bool? HEALTH_FUND { get; set; }
        public string INSTITUTION_IDENTIFIER { get; set; }
        public bool? IS_GIFT_VOUCHER { get; set; }
        public bool? IS_GST { get; set; }
        public bool? IS_VTE { get; set; }
        public string NOTES { get; set; }
        public bool? NPO_MEMBER_DISCOUNT { get; set; }
        public string SUPPLIER_IDENTIFIER { get; set; }
        public string SUPPLIER_STOCK_CODE { get; set; }
        public string WEB_ADDRESS { get; set; }
    }
}
