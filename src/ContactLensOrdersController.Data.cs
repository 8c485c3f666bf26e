/*
 * Reads contact lens orders. GetContactLensOrders checks GET permission for the ContactLensOrders
 * resource and returns a deferred projection of CONTACT_LENS_ORDERS rows onto
 * ContactLensOrdersModel. OData query options compose onto that projection before it runs. Each
 * column is copied under its own name, except PATIENTID, which becomes PATIENT_ID with a null
 * replaced by 0.
 */
using System.Linq;
using Common.Utils.Http;
using SolneLia.Models;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public partial class ContactLensOrdersController
    {
        // GET /ContactLensOrders
        /// <summary>Gets the contact lens orders; OData query options apply.</summary>
        public IQueryable<ContactLensOrdersModel> GetContactLensOrders()
        {
            // Permission is looked up under the ContactLensOrders resource for the GET verb,
            // before the query is built.
            AuthenticateUser(ApiResource.ContactLensOrders, HttpMethodType.GET);
            // Left-eye and right-eye values map field for field: sphere, cylinder, axis, add, base
            // curves, diameters, tint, barcode and quantity. A new column therefore reaches the
            // API only once it is added to the model and to this projection. Because PATIENT_ID is
            // computed with ?? 0, an order with no patient reads as PATIENT_ID 0. A $filter of
            // PATIENT_ID eq 0 therefore matches those orders as well as any stored with 0.
            return db.CONTACT_LENS_ORDERS.Select(o => new ContactLensOrdersModel
            {
                ID = o.ID,
                API_STATUS = o.API_STATUS,
                BRANCH_IDENTIFIER = o.BRANCH_IDENTIFIER,
                CANCELLED = o.CANCELLED,
                CANCELLED_REASON = o.CANCELLED_REASON,
                COMMENT = o.COMMENT,
                DATE_ADDED = o.DATE_ADDED,
                DATE_EDITED = o.DATE_EDITED,
                DELIVERY_BRANCH = o.DELIVERY_BRANCH,
                DISPENSER_IDENTIFIER = o.DISPENSER_IDENTIFIER,
                EXPIRY_DATE = o.EXPIRY_DATE,
                LEFT_ADD = o.LEFT_ADD,
                LEFT_AXIS = o.LEFT_AXIS,
                LEFT_BASE_CURVE_1 = o.LEFT_BASE_CURVE_1,
                LEFT_BASE_CURVE_2 = o.LEFT_BASE_CURVE_2,
                LEFT_BASE_CURVE_3 = o.LEFT_BASE_CURVE_3,
                LEFT_BOTTOM = o.LEFT_BOTTOM,
                LEFT_CYL = o.LEFT_CYL,
                LEFT_DIAMETER_1 = o.LEFT_DIAMETER_1,
                LEFT_DIAMETER_2 = o.LEFT_DIAMETER_2,
                LEFT_DIAMETER_3 = o.LEFT_DIAMETER_3,
                LEFT_DNHML = o.LEFT_DNHML,
                LEFT_LENS_BARCODE = o.LEFT_LENS_BARCODE,
                LEFT_LENS_DESCRIPTION = o.LEFT_LENS_DESCRIPTION,
                LEFT_MONO_DN = o.LEFT_MONO_DN,
                LEFT_OPTIC_SIZE = o.LEFT_OPTIC_SIZE,
                LEFT_QTY = o.LEFT_QTY,
                LEFT_SPHERE = o.LEFT_SPHERE,
                LEFT_SPHERE2 = o.LEFT_SPHERE2,
                LEFT_TINT_IDENTIFIER = o.LEFT_TINT_IDENTIFIER,
                LEFT_TOP = o.LEFT_TOP,
                LENSCOMMENT = o.LENSCOMMENT,
                ORDERED_DATE = o.ORDERED_DATE,
                ORDER_COMMENTS = o.ORDER_COMMENTS,
                ORDER_DATE = o.ORDER_DATE,
                PATIENT_ID = o.PATIENTID ?? 0,
                PRACTICE_COMMENTS = o.PRACTICE_COMMENTS,
                PRINT_ON_CARD = o.PRINT_ON_CARD,
                PRINT_ON_ORDER = o.PRINT_ON_ORDER,
                RECEIVED_DATE = o.RECEIVED_DATE,
                REFERENCE = o.REFERENCE,
                REQUIRED_DATE = o.REQUIRED_DATE,
                RIGHT_ADD = o.RIGHT_ADD,
                RIGHT_AXIS = o.RIGHT_AXIS,
                RIGHT_BASE_CURVE_1 = o.RIGHT_BASE_CURVE_1,
                RIGHT_BASE_CURVE_2 = o.RIGHT_BASE_CURVE_2,
                RIGHT_BASE_CURVE_3 = o.RIGHT_BASE_CURVE_3,
                RIGHT_BOTTOM = o.RIGHT_BOTTOM,
                RIGHT_CYL = o.RIGHT_CYL,
                RIGHT_DIAMETER_1 = o.RIGHT_DIAMETER_1,
                RIGHT_DIAMETER_2 = o.RIGHT_DIAMETER_2,
                RIGHT_DIAMETER_3 = o.RIGHT_DIAMETER_3,
                RIGHT_DNHML = o.RIGHT_DNHML,
                RIGHT_LENS_BARCODE = o.RIGHT_LENS_BARCODE,
                RIGHT_LENS_DESCRIPTION = o.RIGHT_LENS_DESCRIPTION,
                RIGHT_MONO_DN = o.RIGHT_MONO_DN,
                RIGHT_OPTIC_SIZE = o.RIGHT_OPTIC_SIZE,
                RIGHT_QTY = o.RIGHT_QTY,
                RIGHT_SPHERE = o.RIGHT_SPHERE,
                RIGHT_SPHERE2 = o.RIGHT_SPHERE2,
                RIGHT_TINT_IDENTIFIER = o.RIGHT_TINT_IDENTIFIER,
                RIGHT_TOP = o.RIGHT_TOP,
                RXDATE = o.RXDATE,
                SUPPLIER_IDENTIFIER = o.SUPPLIER_IDENTIFIER,
                TRIAL_ONLY = o.TRIAL_ONLY,
                USER_ADDED = o.USER_ADDED,
                USER_EDITED = o.USER_EDITED,
                WARRANTY = o.WARRANTY,
                WARRANTY_EXPIRY = o.WARRANTY_EXPIRY,
                WHEN_READY = o.WHEN_READY,
                WHEN_READY_TEXT = o.WHEN_READY_TEXT
            });
        }
    }
}
