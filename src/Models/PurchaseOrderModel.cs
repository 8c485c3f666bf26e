/*
 * A purchase order header for a branch and supplier, with status, dates, an optional spectacle
 * lens order link, invoice and delivery addresses, and a list of PurchaseOrderItemsModel lines.
 */
using System;
using System.Collections.Generic;

namespace SolneLia.Models
{
    public class PurchaseOrderModel
    {
        /// <summary>The key of the PurchaseOrder entity set; the record's key comes from the URL.</summary>
        public long ID { get; set; }
        public string IDENTIFIER { get; set; }
        public string BRANCH_IDENTIFIER { get; set; }
        public string SUPPLIER_IDENTIFIER { get; set; }
        /// <summary>
        /// Status is free text; the type does not restrict it to a fixed set of values.
        /// </summary>
        public string PURCHASE_ORDER_STATUS { get; set; }
        public DateTime? PURCHASE_DATE { get; set; }
        public DateTime? ORDERED_DATE { get; set; }
        /// <summary>
        /// Nullable: null means the order is not tied to a spectacle lens order.
        /// </summary>
        public long? SPECTACLE_LENS_ORDER_ID { get; set; }
        public string REFERENCE { get; set; }
        public string COMMENTS { get; set; }
        public string NAME_INVOICE { get; set; }
        public string ABN_INVOICE { get; set; }
        public string ADDRESS_INVOICE { get; set; }
        public string SUBURB_INVOICE { get; set; }
        public string STATE_INVOICE { get; set; }
        public string POSTCODE_INVOICE { get; set; }
        /// <summary>
        /// The delivery block has no ABN field, unlike the invoice block.
        /// </summary>
        public string NAME_DELIVERY { get; set; }
        public string ADDRESS_DELIVERY { get; set; }
        public string SUBURB_DELIVERY { get; set; }
        public string STATE_DELIVERY { get; set; }
        public string POSTCODE_DELIVERY { get; set; }
        public List<PurchaseOrderItemsModel> ITEMS { get; set; }
    }
}
