/*
 * Creates and partially updates contact lens order records through OData POST and PATCH actions.
 * Both actions authenticate the caller and validate input against reference tables. They then copy
 * model values onto the entity with Transfer and persist it through the base SaveChangesAsync.
 * Validation and Transfer share state: ModelIsValid stores the lenses it finds in instance
 * properties, and Transfer reads them afterwards, so validation must run first on the same
 * controller instance. Failures are reported by throwing a 400 carrying the code and message held
 * in the error value.
 */
using Common.Utils.Http;
using Microsoft.AspNet.OData;
using SolneLia.Models;
using SolneLia.Utils;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Common.Enums;

namespace SolneLia.Controllers
{
    public class ContactLensOrderController : BaseODataController
    {
        /// <summary>
        /// Creates an order. If validation fails it throws 400 with the current error; otherwise it
        /// adds the new entity and saves it, passing 0 as the key.
        /// </summary>
        public async Task<IHttpActionResult> Post(ContactLensOrderModel model)
        {
            AuthenticateUser(ApiResource.ContactLensOrders, HttpMethodType.POST);

            if (!ModelIsValid(model))
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            var contactOrder = new CONTACT_LENS_ORDERS();
            // Transfer must follow ModelIsValid, because it reads LeftLens and RightLens, which
            // only validation fills, to replace the client's lens descriptions with catalogue
            // ones.
            Transfer(model, contactOrder, HttpMethodType.POST);

            db.CONTACT_LENS_ORDERS.Add(contactOrder);
            return await SaveChangesAsync(0, contactOrder, HttpMethodType.POST).ConfigureAwait(false);
        }

        /// <summary>
        /// Applies a partial update to the order with this key. It returns 404 when the row is
        /// missing and checks the record lock before changing anything. It then rebuilds a model
        /// from the stored values, overlays the delta and validates only the cancellation fields.
        /// </summary>
        public async Task<IHttpActionResult> Patch([FromODataUri] long key, Delta<ContactLensOrderModel> delta)
        {
            AuthenticateUser(ApiResource.ContactLensOrders, HttpMethodType.PATCH);

            if (RequestIsInvalid(delta))
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            // FindAsync returns an entity tracked by the context, so the changes Transfer makes
            // later are saved without attaching it again.
            var contactOrder = await db.CONTACT_LENS_ORDERS.FindAsync(key).ConfigureAwait(false);
            if (contactOrder == null)
                return NotFound();

            // Placed after the null check, so a missing key gives 404 before any lock check runs.
            await CheckRecordIsLockedAsync(recordType: "CONTACT_LENS_ORDERS", recordIdentifier: key).ConfigureAwait(false);

            // PATCH may only change these six fields, so only they are copied back from the
            // entity; every other model field stays at its default and Transfer ignores it for
            // PATCH.
            ContactLensOrderModel model = new ContactLensOrderModel
            {
                ORDERED_DATE = contactOrder.ORDERED_DATE,
                API_STATUS = contactOrder.API_STATUS,
                CANCELLED = contactOrder.CANCELLED,
                CANCELLED_REASON_ID = db.CANCELLED_REASONS.FirstOrDefault(cr => cr.REASON == contactOrder.CANCELLED_REASON)?.ID,
                PRACTICE_COMMENTS = contactOrder.PRACTICE_COMMENTS,
                RECEIVED_DATE = contactOrder.RECEIVED_DATE,
            };

            // delta.Patch overwrites only the properties the client sent, and the stored values
            // above remain for the rest. A request that omits CANCELLED therefore keeps the
            // current cancellation state.
            delta.Patch(model);

            // The full ModelIsValid would reject this model, since neither barcode is copied back
            // and its at-least-one-barcode check would fail.
            if (!ModelPatchIsValid(model))
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            // The PATCH branch of Transfer writes API_STATUS, ORDERED_DATE and PRACTICE_COMMENTS,
            // which POST writes too, plus the edit stamp, the cancellation fields and the received
            // date.
            Transfer(model, contactOrder, HttpMethodType.PATCH);
            return await SaveChangesAsync(key, contactOrder, HttpMethodType.PATCH).ConfigureAwait(false);
        }

        /// <summary>
        /// Lens rows found by barcode during ModelIsValid, which Transfer uses for lens
        /// descriptions. Each stays null when its barcode is empty.
        /// </summary>
        private CONTACTLENS LeftLens { get; set; }
        private CONTACTLENS RightLens { get; set; }
        /// <summary>
        /// Active dispenser or optometrist matched during validation; it stays null when no
        /// DISPENSER_IDENTIFIER is given.
        /// </summary>
        private USER Dispenser { get; set; }

        /// <summary>
        /// Checks run in order and stop at the first failure, returning false. changedPropertyNames
        /// is forwarded to most checks, but not to the supplier-missing, DNHML or MONO checks. Each
        /// lookup against PATIENTs, BRANCHes, SUPPLIERs, CONTACTLENSES, USERS or CONTACTLENS_TINT
        /// is a separate database query.
        /// </summary>
        private bool ModelIsValid(ContactLensOrderModel model, IEnumerable<string> changedPropertyNames = null)
        {
            if (RequestIsInvalid(model))
                return false;

            if (ValueIsMissing(nameof(model.PATIENT_ID), model.PATIENT_ID, changedPropertyNames) ||
                ValueIsNotFound(nameof(model.PATIENT_ID), db.PATIENTs.Any(p => p.ID.Equals(model.PATIENT_ID)), changedPropertyNames))
                return false;

            // Both branch fields must name an existing BRANCHes IDENTIFIER, checked independently,
            // so the delivery branch may be the ordering branch.
            if (ValueIsMissing(nameof(model.BRANCH_IDENTIFIER), model.BRANCH_IDENTIFIER, changedPropertyNames) ||
                ValueIsNotFound(nameof(model.BRANCH_IDENTIFIER), db.BRANCHes.Any(b => b.IDENTIFIER.Equals(model.BRANCH_IDENTIFIER)), changedPropertyNames))
                return false;

            if (ValueIsMissing(nameof(model.DELIVERY_BRANCH), model.DELIVERY_BRANCH, changedPropertyNames) ||
                ValueIsNotFound(nameof(model.DELIVERY_BRANCH), db.BRANCHes.Any(b => b.IDENTIFIER.Equals(model.DELIVERY_BRANCH)), changedPropertyNames))
                return false;

            // RXDATE is optional, but when present it must lie between two years ago and now. A
            // date tomorrow fails, and so does one three years back.
            if (model.RXDATE.HasValue)
                if (model.RXDATE.Value > DateTime.Now || model.RXDATE.Value < DateTime.Now.AddYears(-2))
                {
                    error = new ErrorMessageLocal
                    {
                        Code = "826",
                        Message = "RXDATE must be a past date no older than 2 years."
                    };
                    return false;
                }

            // An order needs at least one eye: it fails with 828 only when both barcodes are null
            // or empty.
            if (string.IsNullOrEmpty(model.LEFT_LENS_BARCODE) && string.IsNullOrEmpty(model.RIGHT_LENS_BARCODE))
            {
                error = new ErrorMessageLocal
                {
                    Code = "828",
                    Message = "At least one of LEFT_LENS_BARCODE or RIGHT_LENS_BARCODE needs to be supplied!"
                };
                return false;
            }

            // scrcc supplies the allowed reference codes, and a non-empty value counts as allowed
            // when its lookup returns any rows. scrcc is disposed when the block exits, including
            // on the early returns inside it.
            using (var scrcc = new StaticReferenceCodeController())
            {
                if (!string.IsNullOrEmpty(model.WHEN_READY) && ValueIsNotAllowed(nameof(model.WHEN_READY), scrcc.GetWhenReadyNotificationTypes(model.WHEN_READY).Any(), changedPropertyNames))
                    return false;

                if (!string.IsNullOrEmpty(model.WARRANTY) && ValueIsNotAllowed(nameof(model.WARRANTY), scrcc.GetWarrantyTypes(model.WARRANTY).Any(), changedPropertyNames))
                    return false;

                // After the barcode check above, at least one barcode is always present here, so
                // SUPPLIER_IDENTIFIER is required on every request that reaches this line.
                if (!string.IsNullOrEmpty(model.LEFT_LENS_BARCODE) || !string.IsNullOrEmpty(model.RIGHT_LENS_BARCODE))
                    if (ValueIsMissing(nameof(model.SUPPLIER_IDENTIFIER), model.SUPPLIER_IDENTIFIER))
                        return false;

                if (!string.IsNullOrEmpty(model.SUPPLIER_IDENTIFIER) && ValueIsNotFound(nameof(model.SUPPLIER_IDENTIFIER), db.SUPPLIERs.Any(b => b.IDENTIFIER.Equals(model.SUPPLIER_IDENTIFIER)), changedPropertyNames))
                    return false;

                if (!string.IsNullOrEmpty(model.LEFT_LENS_BARCODE))
                {
                    // FirstOrDefault takes the first lens when a barcode repeats in CONTACTLENSES,
                    // and the row is kept for Transfer.
                    LeftLens = db.CONTACTLENSES.FirstOrDefault(b => b.BARCODE.Equals(model.LEFT_LENS_BARCODE));
                    if (ValueIsNotFound(nameof(model.LEFT_LENS_BARCODE), LeftLens != null, changedPropertyNames))
                        return false;
                }

                if (!string.IsNullOrEmpty(model.RIGHT_LENS_BARCODE))
                {
                    RightLens = db.CONTACTLENSES.FirstOrDefault(b => b.BARCODE.Equals(model.RIGHT_LENS_BARCODE));
                    if (ValueIsNotFound(nameof(model.RIGHT_LENS_BARCODE), RightLens != null, changedPropertyNames))
                        return false;
                }

                if (!string.IsNullOrEmpty(model.DISPENSER_IDENTIFIER))
                {
                    // Only Dispenser or Optometrist users count as dispensers, and a null INACTIVE is
                    // treated as active.
                    Dispenser = db.USERS.FirstOrDefault(u => u.IDENTIFIER.Equals(model.DISPENSER_IDENTIFIER) && (u.USER_TYPE == (int)UserType.Dispenser || u.USER_TYPE == (int)UserType.Optometrist)
                            && (u.INACTIVE == null || u.INACTIVE == false));
                    if (Dispenser == null)
                    {
                        error = new ErrorMessageLocal
                        {
                            Code = "827",
                            Message = "DISPENSER_IDENTIFIER is not an active Dispenser or Optometrist!"
                        };
                        return false;
                    }
                }

                // Tint identifiers are matched against the BARCODE column of CONTACTLENS_TINT.
                if (!string.IsNullOrEmpty(model.LEFT_TINT_IDENTIFIER) && ValueIsNotFound(nameof(model.LEFT_TINT_IDENTIFIER), db.CONTACTLENS_TINT.Any(b => b.BARCODE.Equals(model.LEFT_TINT_IDENTIFIER)), changedPropertyNames))
                    return false;

                if (!string.IsNullOrEmpty(model.RIGHT_TINT_IDENTIFIER) && ValueIsNotFound(nameof(model.RIGHT_TINT_IDENTIFIER), db.CONTACTLENS_TINT.Any(b => b.BARCODE.Equals(model.RIGHT_TINT_IDENTIFIER)), changedPropertyNames))
                    return false;

                // The DNHML and MONO_DN values for each eye are checked against two separate
                // reference lists.
                if (!string.IsNullOrEmpty(model.LEFT_DNHML) && ValueIsNotAllowed(nameof(model.LEFT_DNHML), scrcc.GetContactLensOrderTypes(model.LEFT_DNHML).Any()))
                    return false;

                if (!string.IsNullOrEmpty(model.RIGHT_DNHML) && ValueIsNotAllowed(nameof(model.RIGHT_DNHML), scrcc.GetContactLensOrderTypes(model.RIGHT_DNHML).Any()))
                    return false;

                if (!string.IsNullOrEmpty(model.LEFT_MONO_DN) && ValueIsNotAllowed(nameof(model.LEFT_MONO_DN), scrcc.GetContactLensMono(model.LEFT_MONO_DN).Any()))
                    return false;

                if (!string.IsNullOrEmpty(model.RIGHT_MONO_DN) && ValueIsNotAllowed(nameof(model.RIGHT_MONO_DN), scrcc.GetContactLensMono(model.RIGHT_MONO_DN).Any()))
                    return false;

            }

            return true;
        }

        /// <summary>
        /// Validates only the cancellation pair: a cancelled order needs a reason ID, and any
        /// reason ID given must exist. Example: CANCELLED true with no ID fails. CANCELLED false
        /// with ID 5 still requires row 5 to exist, though Transfer then stores no reason.
        /// </summary>
        private bool ModelPatchIsValid(ContactLensOrderModel model)
        {
            if (RequestIsInvalid(model))
                return false;

            if (model.CANCELLED.GetValueOrDefault() && ValueIsMissing(nameof(model.CANCELLED_REASON_ID), model.CANCELLED_REASON_ID))
                return false;

            if (model.CANCELLED_REASON_ID.HasValue && ValueIsNotFound(nameof(model.CANCELLED_REASON_ID), db.CANCELLED_REASONS.Any(p => p.ID.Equals(model.CANCELLED_REASON_ID.Value))))
                return false;

            return true;
        }

        /// <summary>
        /// Copies model values onto the entity. API_STATUS, ORDERED_DATE and PRACTICE_COMMENTS are
        /// written for every method, and the rest depends on the method. Any method other than POST
        /// takes the edit branch.
        /// </summary>
        private void Transfer(ContactLensOrderModel contactOrderModel, CONTACT_LENS_ORDERS contactOrder, HttpMethodType method)
        {
            contactOrder.API_STATUS = contactOrderModel.API_STATUS;
            contactOrder.ORDERED_DATE = contactOrderModel.ORDERED_DATE;
            contactOrder.PRACTICE_COMMENTS = contactOrderModel.PRACTICE_COMMENTS;
            // On create, the model is ignored for several fields: the add stamp is set and the
            // edit stamps cleared, the notification, cancellation and trial flags are set false,
            // and the costs and RX_REFERENCE are set to zero.
            if (method.Equals(HttpMethodType.POST))
            {
                contactOrder.DATE_ADDED = GetLanlazoAddEditDate();
                contactOrder.USER_ADDED = Username;
                contactOrder.USER_EDITED = null;
                contactOrder.DATE_EDITED = null;

                contactOrder.BRANCH_IDENTIFIER = contactOrderModel.BRANCH_IDENTIFIER;
                contactOrder.CANCELLED = false;
                contactOrder.COMMENT = contactOrderModel.COMMENT;
                contactOrder.DELIVERY_BRANCH = contactOrderModel.DELIVERY_BRANCH;
                contactOrder.DISPENSER_IDENTIFIER = contactOrderModel.DISPENSER_IDENTIFIER;
                contactOrder.EMAIL_SENT_COLLECTION = false;
                contactOrder.EMAIL_SENT_FOLLOWUP = false;
                contactOrder.EMAIL_SENT_RESUPPLY = false;
                contactOrder.EQ_STAFF_JOB = false;
                contactOrder.JOB_COST = 0.0M;
                contactOrder.LEFT_ADD = contactOrderModel.LEFT_ADD;
                contactOrder.LEFT_AXIS = contactOrderModel.LEFT_AXIS;
                contactOrder.LEFT_BASE_CURVE_1 = contactOrderModel.LEFT_BASE_CURVE_1;
                contactOrder.LEFT_BASE_CURVE_2 = contactOrderModel.LEFT_BASE_CURVE_2;
                contactOrder.LEFT_BASE_CURVE_3 = contactOrderModel.LEFT_BASE_CURVE_3;
                contactOrder.LEFT_BOTTOM = contactOrderModel.LEFT_BOTTOM;
                contactOrder.LEFT_CYL = contactOrderModel.LEFT_CYL;
                contactOrder.LEFT_DIAMETER_1 = contactOrderModel.LEFT_DIAMETER_1;
                contactOrder.LEFT_DIAMETER_2 = contactOrderModel.LEFT_DIAMETER_2;
                contactOrder.LEFT_DIAMETER_3 = contactOrderModel.LEFT_DIAMETER_3;
                contactOrder.LEFT_DNHML = contactOrderModel.LEFT_DNHML;
                contactOrder.LEFT_LENS_BARCODE = contactOrderModel.LEFT_LENS_BARCODE;
                contactOrder.LEFT_LENS_DESCRIPTION = contactOrderModel.LEFT_LENS_DESCRIPTION;
                contactOrder.LEFT_MONO_DN = contactOrderModel.LEFT_MONO_DN;
                contactOrder.LEFT_OPTIC_SIZE = contactOrderModel.LEFT_OPTIC_SIZE;
                contactOrder.LEFT_QTY = contactOrderModel.LEFT_QTY;
                contactOrder.LEFT_SPHERE = contactOrderModel.LEFT_SPHERE;
                contactOrder.LEFT_SPHERE2 = contactOrderModel.LEFT_SPHERE2;
                contactOrder.LEFT_TINT_IDENTIFIER = contactOrderModel.LEFT_TINT_IDENTIFIER;
                contactOrder.LEFT_TOP = contactOrderModel.LEFT_TOP;
                contactOrder.LEFT_QTY = contactOrderModel.LEFT_QTY;
                contactOrder.LENSCOMMENT = contactOrderModel.LENSCOMMENT;
                contactOrder.LLEN_COST = 0.0M;
                contactOrder.ORDER_COMMENTS = contactOrderModel.ORDER_COMMENTS;
                // ORDER_DATE falls back to today's date when omitted, and the optional booleans
                // below fall back to false.
                contactOrder.ORDER_DATE = contactOrderModel.ORDER_DATE ?? DateTime.Today;
                contactOrder.PATIENTID = contactOrderModel.PATIENT_ID;
                contactOrder.PRINT_ON_CARD = contactOrderModel.PRINT_ON_CARD.GetValueOrDefault();
                contactOrder.PRINT_ON_ORDER = contactOrderModel.PRINT_ON_ORDER.GetValueOrDefault();
                contactOrder.REFERENCE = contactOrderModel.REFERENCE;
                contactOrder.REQUIRED_DATE = contactOrderModel.REQUIRED_DATE;
                contactOrder.RIGHT_ADD = contactOrderModel.RIGHT_ADD;
                contactOrder.RIGHT_AXIS = contactOrderModel.RIGHT_AXIS;
                contactOrder.RIGHT_BASE_CURVE_1 = contactOrderModel.RIGHT_BASE_CURVE_1;
                contactOrder.RIGHT_BASE_CURVE_2 = contactOrderModel.RIGHT_BASE_CURVE_2;
                contactOrder.RIGHT_BASE_CURVE_3 = contactOrderModel.RIGHT_BASE_CURVE_3;
                contactOrder.RIGHT_BOTTOM = contactOrderModel.RIGHT_BOTTOM;
                contactOrder.RIGHT_CYL = contactOrderModel.RIGHT_CYL;
                contactOrder.RIGHT_DIAMETER_1 = contactOrderModel.RIGHT_DIAMETER_1;
                contactOrder.RIGHT_DIAMETER_2 = contactOrderModel.RIGHT_DIAMETER_2;
                contactOrder.RIGHT_DIAMETER_3 = contactOrderModel.RIGHT_DIAMETER_3;
                contactOrder.RIGHT_DNHML = contactOrderModel.RIGHT_DNHML;
                contactOrder.RIGHT_LENS_BARCODE = contactOrderModel.RIGHT_LENS_BARCODE;
                contactOrder.RIGHT_LENS_DESCRIPTION = contactOrderModel.RIGHT_LENS_DESCRIPTION;
                contactOrder.RIGHT_MONO_DN = contactOrderModel.RIGHT_MONO_DN;
                contactOrder.RIGHT_OPTIC_SIZE = contactOrderModel.RIGHT_OPTIC_SIZE;
                contactOrder.RIGHT_QTY = contactOrderModel.RIGHT_QTY;
                contactOrder.RIGHT_SPHERE = contactOrderModel.RIGHT_SPHERE;
                contactOrder.RIGHT_SPHERE2 = contactOrderModel.RIGHT_SPHERE2;
                contactOrder.RIGHT_TINT_IDENTIFIER = contactOrderModel.RIGHT_TINT_IDENTIFIER;
                contactOrder.RIGHT_TOP = contactOrderModel.RIGHT_TOP;
                contactOrder.RIGHT_QTY = contactOrderModel.RIGHT_QTY;
                contactOrder.RLEN_COST = 0.0M;
                contactOrder.SMS_SENT_COLLECTION = false;
                contactOrder.SMS_SENT_FOLLOWUP = false;
                contactOrder.SMS_SENT_RESUPPLY = false;
                contactOrder.SUPPLIER_IDENTIFIER = contactOrderModel.SUPPLIER_IDENTIFIER;
                contactOrder.TINT_COST = 0.0M;
                contactOrder.TRIAL = false;
                contactOrder.TRIAL_ONLY = contactOrderModel.TRIAL_ONLY.GetValueOrDefault();
                contactOrder.WARRANTY = contactOrderModel.WARRANTY;
                contactOrder.WARRANTY_EXPIRY = contactOrderModel.WARRANTY_EXPIRY;
                contactOrder.WHEN_READY = contactOrderModel.WHEN_READY;
                contactOrder.WHEN_READY_TEXT = contactOrderModel.WHEN_READY_TEXT;
                contactOrder.RX_REFERENCE = 0;
                contactOrder.RXDATE = contactOrderModel.RXDATE;
                // Expiry is two years after the prescription date, so an RXDATE of six months ago
                // gives an expiry eighteen months ahead. With no RXDATE, expiry stays null.
                contactOrder.EXPIRY_DATE = contactOrder.RXDATE?.AddYears(2);

                // When a barcode matched a lens, its catalogue description replaces the
                // description the client sent.
                if (LeftLens != null)
                    contactOrder.LEFT_LENS_DESCRIPTION = LeftLens.DESCRIPTION;
                if (RightLens != null)
                    contactOrder.RIGHT_LENS_DESCRIPTION = RightLens.DESCRIPTION;

            }
            else
            {
                // The edit branch stamps the editor. It stores the cancellation reason as text
                // looked up by ID, but only while the order is cancelled, so un-cancelling clears
                // it. Example: CANCELLED true with reason ID 3 stores row 3's REASON.
                contactOrder.DATE_EDITED = GetLanlazoAddEditDate();
                contactOrder.USER_EDITED = Username;
                contactOrder.CANCELLED = contactOrderModel.CANCELLED.GetValueOrDefault();
                contactOrder.CANCELLED_REASON = contactOrder.CANCELLED.GetValueOrDefault() == true ? db.CANCELLED_REASONS.FirstOrDefault(cr => cr.ID == contactOrderModel.CANCELLED_REASON_ID)?.REASON : null;
                contactOrder.RECEIVED_DATE = contactOrderModel.RECEIVED_DATE;
            }
        }

        /// <summary>
        /// Base-class hook reporting whether an order with this ID exists.
        /// </summary>
        internal override bool ResourceExists(long key)
        {
            return db.CONTACT_LENS_ORDERS.Any(e => e.ID.Equals(key));
        }

        /// <summary>
        /// Base-class hook returning the record's ID. Any object that is not CONTACT_LENS_ORDERS
        /// throws InvalidCastException at the cast.
        /// </summary>
        internal override long GetRecordId(object @record)
        {
            return ((CONTACT_LENS_ORDERS)@record).ID;
        }
    }
}
