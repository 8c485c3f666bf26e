/*
 * Serves an OData endpoint that creates spectacle lens orders and changes a few fields of existing
 * ones. For a POST, ModelIsValidAsync checks the request against patients, branches, suppliers,
 * stock tables and reference codes. It also stores the matching lenses, frame or sunglass,
 * dispenser and add-on rows in private properties, which Transfer then reads to fill the new
 * SPECTACLE_ORDERS entity, so validation has to run before Transfer. After the order is saved,
 * Post adds one SPECTACLE_ORDERS_ADD_ONS row per add-on. For a PATCH, the stored order is copied
 * into a model, the delta is applied, cancellation rules are checked, and Transfer updates only
 * the shared and edit fields.
 */
using Microsoft.AspNet.OData;
using SolneLia.Models;
using SolneLia.Utils;
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Common.ReferenceData;
using Common.Utils;
using Common.Utils.Http;
using Common.Enums;

namespace SolneLia.Controllers
{
    /// <summary>
    /// Handles POST and PATCH for spectacle orders. It relies on the base controller for db, error,
    /// Username, authentication, record locking and saving, and overrides the two hooks at the end
    /// so the base can find and identify records.
    /// </summary>
    public class SpectacleLensOrderController : BaseODataController
    {
        /// <summary>
        /// The lookup results below are set only by ModelIsValidAsync. They stay null when the
        /// request leaves the matching barcode or identifier empty, and Transfer's POST branch
        /// reads them to copy stock details onto the order.
        /// </summary>
        private SPECLENS LeftLens { get; set; }
        private SPECLENS RightLens { get; set; }
        private SPECFRAME SpecFrame { get; set; }
        private SUNGLASS Sunglass { get; set; }
        private USER Dispenser { get; set; }
        /// <summary>
        /// Stays null unless the request carries an ADDONS list, and Post writes add-on rows only
        /// when it is non-null. An empty ADDONS list gives an empty list here, so no rows are
        /// written.
        /// </summary>
        private List<SPECTACLELENS_ADDON> Addons { get; set; }

        /// <summary>
        /// Creates an order in four steps: full validation, which also loads the lookup properties;
        /// Transfer in POST mode; the order save; then a second save for the add-on rows, which
        /// needs the new order ID.
        /// </summary>
        public async Task<IHttpActionResult> Post(SpectacleLensOrderModel model)
        {
            // Authentication comes first, so an unauthorised caller never reaches validation or
            // the database.
            AuthenticateUser(ApiResource.SpectacleLensOrders, HttpMethodType.POST);
            // A failed check leaves its code and message in error, and they are returned as a 400
            // OData error.
            if (!await ModelIsValidAsync(model).ConfigureAwait(false))
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            // The entity is new, so Transfer's POST branch fills every column, including defaults
            // and creation stamps.
            var spectacleOrder = new SPECTACLE_ORDERS();
            Transfer(model, spectacleOrder, HttpMethodType.POST);
            db.SPECTACLE_ORDERS.Add(spectacleOrder);

            // Key 0 is passed because the record has no ID yet. The result is kept and returned as
            // is when the add-on step records no error.
            var saveResult = await SaveChangesAsync(0, spectacleOrder, HttpMethodType.POST).ConfigureAwait(false);

            // An ID still at 0 means the order got no key, so no add-on rows are written against
            // it.
            if (!spectacleOrder.ID.Equals(0) && Addons != null)
            {
                SPECTACLE_ORDERS_ADD_ONS soao = null;
                foreach (var sla in Addons)
                {
                    // Skips an add-on whose barcode already has a stored row for this order. A
                    // null SPECTACLE_ORDER_ID is treated as 0 here, which never matches a saved
                    // order ID.
                    if (!db.SPECTACLE_ORDERS_ADD_ONS.Any(s => s.BARCODE.Equals(sla.BARCODE) && (s.SPECTACLE_ORDER_ID ?? 0).Equals(spectacleOrder.ID)))
                    {
                        // Each row copies the barcode and description from the SPECTACLELENS_ADDON
                        // found during validation. The added date is stored as a string formatted
                        // down to milliseconds.
                        soao = new SPECTACLE_ORDERS_ADD_ONS()
                        {
                            DATE_ADDED = Formats.FormatDate(DateTime.Now, Formats.DateWithMilliseconds),
                            USER_ADDED = Username,
                            SPECTACLE_ORDER_ID = spectacleOrder.ID,
                            BARCODE = sla.BARCODE,
                            DESCRIPTION = sla.DESCRIPTION
                        };
                        db.SPECTACLE_ORDERS_ADD_ONS.Add(soao);
                    }
                }

                // A failure here is answered with its error, though the order stays saved.
                try
                {
                    // All pending add-on rows are written in one save after the loop, so a failure
                    // affects the whole batch of add-ons but not the order saved earlier.
                    await db.SaveChangesAsync().ConfigureAwait(false);
                }
                catch (DbEntityValidationException dbvex)
                {
                    error = ErrorGeneratorLocal.AppendDbValidationException(dbvex);
                }
                catch (Exception ex)
                {
                    error = ErrorGeneratorLocal.AppendDbSaveException(ex);
                }
            }

            // With no add-on error, the order save's own result is returned; otherwise the
            // response is built by GetActionResult from the order ID.
            return error == null ? saveResult : GetActionResult(spectacleOrder.ID, HttpMethodType.POST);
        }

        /// <summary>
        /// Lets a caller change only the fields copied into the model below. Any other property in
        /// the delta has no effect, because Transfer's PATCH branch writes only the shared fields
        /// plus cancellation and received date.
        /// </summary>
        public async Task<IHttpActionResult> Patch([FromODataUri] long key, Delta<SpectacleLensOrderModel> delta)
        {
            AuthenticateUser(ApiResource.SpectacleLensOrders, HttpMethodType.PATCH);
            // The delta is checked for a malformed request before the record is even looked up.
            if (RequestIsInvalid(delta))
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            // Looks the order up by primary key; an unknown key gives 404 before the lock check.
            var spectacleOrder = await db.SPECTACLE_ORDERS.FindAsync(key).ConfigureAwait(false);
            if (spectacleOrder == null)
                return NotFound();

            // Runs before any change, so a locked record is refused before the entity is modified.
            await CheckRecordIsLockedAsync("SPECTACLE_ORDERS", key).ConfigureAwait(false);

            // Seeding the model with the stored values means properties absent from the delta keep
            // their current values when Transfer writes the model back. For example, a delta
            // carrying only RECEIVED_DATE leaves ETA_DATE and every height unchanged.
            var model = new SpectacleLensOrderModel
            {
                ETA_DATE = spectacleOrder.ETA_DATE,
                ORDERED_DATE = spectacleOrder.ORDERED_DATE,
                RECEIVED_DATE = spectacleOrder.RECEIVED_DATE,
                INVOICE_NUMBER = spectacleOrder.INVOICE_NUMBER,
                API_STATUS = spectacleOrder.API_STATUS,
                CANCELLED = spectacleOrder.CANCELLED,
                CANCELLED_REASON_ID = spectacleOrder.CANCELLED_REASON,
                PRACTICE_COMMENTS = spectacleOrder.PRACTICE_COMMENTS,
                WHEN_READY_TEXT = spectacleOrder.WHEN_READY_TEXT,
                RIGHT_FITTING_HEIGHT = spectacleOrder.RIGHT_FITTING_HEIGHT,
                LEFT_FITTING_HEIGHT = spectacleOrder.LEFT_FITTING_HEIGHT,
                RIGHT_SEGHEIGHT = spectacleOrder.RIGHT_SEGHEIGHT,
                LEFT_SEGHEIGHT = spectacleOrder.LEFT_SEGHEIGHT,
                RIGHT_PANTO = spectacleOrder.RIGHT_PANTO,
                LEFT_PANTO = spectacleOrder.LEFT_PANTO,
                RIGHT_BVD = spectacleOrder.RIGHT_BVD,
                LEFT_BVD = spectacleOrder.LEFT_BVD,
                RIGHT_PD = spectacleOrder.RIGHT_PD,
                LEFT_PD = spectacleOrder.LEFT_PD,
                RIGHT_NEARPD = spectacleOrder.RIGHT_NEARPD,
                LEFT_NEARPD = spectacleOrder.LEFT_NEARPD,
                WRAP = spectacleOrder.WRAP
            };

            // Overwrites only the properties the caller sent, on top of the stored values.
            delta.Patch(model);
            // Only the light patch rules run here, not the full POST validation, so patient,
            // branch and barcode fields are neither needed nor checked.
            if (!ModelPatchIsValid(model))
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            // In PATCH mode, Transfer also writes the shared measurement fields. Any of them the
            // delta set to null is stored as 0, except the PD and near-PD values, which are copied
            // as they are.
            Transfer(model, spectacleOrder, HttpMethodType.PATCH);
            return await SaveChangesAsync(key, spectacleOrder, HttpMethodType.PATCH).ConfigureAwait(false);
        }

        /// <summary>
        /// Checks a new order field by field and stops at the first failure, returning false with
        /// that failure left in error. Along the way it loads the lens, frame or sunglass,
        /// dispenser and add-on rows into the controller's properties for Transfer and Post. Fields
        /// left null or empty are mostly optional. The exceptions are PATIENT_ID, BRANCH_IDENTIFIER
        /// and DELIVERY_BRANCH, at least one of the three barcodes, and SUPPLIER_IDENTIFIER when
        /// any lens barcode is given.
        /// </summary>
        private async Task<bool> ModelIsValidAsync(SpectacleLensOrderModel model, IEnumerable<string> changedPropertyNames = null)
        {
            if (RequestIsInvalid(model))
                return false;

            if (ValueIsMissing("PATIENT_ID", model.PATIENT_ID, changedPropertyNames))
                return false;

            // The patient check queries the PATIENTs set directly instead of loading all IDs into
            // memory.
            if (ValueIsNotFound("PATIENT_ID", db.PATIENTs.Select(p => p.ID).Contains(model.PATIENT_ID), changedPropertyNames))
                return false;

            // Branch identifiers are loaded once and reused for both BRANCH_IDENTIFIER and
            // DELIVERY_BRANCH, so both must name an existing branch. The variable is later reused
            // for supplier identifiers.
            var identifiers = db.BRANCHes.Select(s => s.IDENTIFIER).ToList();

            if (ValueIsMissing("BRANCH_IDENTIFIER", model.BRANCH_IDENTIFIER, changedPropertyNames))
                return false;

            if (ValueIsNotFound("BRANCH_IDENTIFIER", identifiers.Contains(model.BRANCH_IDENTIFIER), changedPropertyNames))
                return false;

            if (ValueIsMissing("DELIVERY_BRANCH", model.DELIVERY_BRANCH, changedPropertyNames))
                return false;

            if (ValueIsNotFound("DELIVERY_BRANCH", identifiers.Contains(model.DELIVERY_BRANCH), changedPropertyNames))
                return false;

            // Accepts a prescription date from two years ago up to now. For example, an RXDATE of
            // 18 months ago passes, while one 30 months ago or one a day ahead fails with code
            // 826. A missing RXDATE skips the check.
            if (model.RXDATE.HasValue && (model.RXDATE.Value > DateTime.Now || model.RXDATE.Value < DateTime.Now.AddYears(-2)))
            {
                error = new ErrorMessageLocal
                {
                    Code = "826",
                    Message = "RXDATE must be a past date no older than 2 years."
                };
                return false;
            }

            // An order must carry at least one stock item: a left lens, a right lens or a frame.
            // Any single one of the three is enough.
            if (string.IsNullOrEmpty(model.LEFT_LENS_BARCODE) && string.IsNullOrEmpty(model.RIGHT_LENS_BARCODE) && string.IsNullOrEmpty(model.SPECFRAME_BARCODE))
            {
                error = new ErrorMessageLocal
                {
                    Code = "825",
                    Message = "At least one of LEFT_LENS_BARCODE, RIGHT_LENS_BARCODE and SPECFRAME_BARCODE needs to be supplied!"
                };
                return false;
            }

            // The reference-code controller is used only for lookups and is disposed at the end of
            // this block. Each lookup returns the matching codes, so Any() being false means the
            // value is not an allowed code.
            using (var src = new StaticReferenceCodeController())
            {
                if (!string.IsNullOrEmpty(model.WHEN_READY) && ValueIsNotAllowed("WHEN_READY", src.GetWhenReadyNotificationTypes(model.WHEN_READY).Any(), changedPropertyNames))
                    return false;

                if (!string.IsNullOrEmpty(model.WARRANTY) && ValueIsNotAllowed("WARRANTY", src.GetWarrantyTypes(model.WARRANTY).Any(), changedPropertyNames))
                    return false;

                // Supplier identifiers are loaded once and checked for both the lens supplier and
                // the frame supplier.
                identifiers = db.SUPPLIERs.Select(s => s.IDENTIFIER).ToList();
                if (!string.IsNullOrEmpty(model.SUPPLIER_IDENTIFIER) && ValueIsNotFound("SUPPLIER_IDENTIFIER", identifiers.Contains(model.SUPPLIER_IDENTIFIER), changedPropertyNames))
                    return false;

                if (!string.IsNullOrEmpty(model.FRAME_SUPPLIER_IDENTIFIER) && ValueIsNotFound("FRAME_SUPPLIER_IDENTIFIER", identifiers.Contains(model.FRAME_SUPPLIER_IDENTIFIER), changedPropertyNames))
                    return false;

                // Lenses need a supplier: a lens barcode with an empty SUPPLIER_IDENTIFIER fails
                // here. A non-empty identifier has already been checked for existence above.
                if (!string.IsNullOrEmpty(model.LEFT_LENS_BARCODE) || !string.IsNullOrEmpty(model.RIGHT_LENS_BARCODE))
                {
                    if (ValueIsMissing("SUPPLIER_IDENTIFIER", model.SUPPLIER_IDENTIFIER))
                        return false;
                }

                if (!string.IsNullOrEmpty(model.LEFT_LENS_BARCODE))
                {
                    // Takes the first lens with this barcode and keeps it in LeftLens, which
                    // Transfer reads for description, diameter, segment size and default lens type
                    // and stock grind.
                    LeftLens = db.SPECLENSES.Where(b => b.BARCODE.Equals(model.LEFT_LENS_BARCODE)).FirstOrDefault();
                    if (ValueIsNotFound("LEFT_LENS_BARCODE", LeftLens != null, changedPropertyNames))
                        return false;
                }

                if (!string.IsNullOrEmpty(model.RIGHT_LENS_BARCODE))
                {
                    RightLens = db.SPECLENSES.Where(b => b.BARCODE.Equals(model.RIGHT_LENS_BARCODE)).FirstOrDefault();
                    if (ValueIsNotFound("RIGHT_LENS_BARCODE", RightLens != null, changedPropertyNames))
                        return false;
                }

                if (!string.IsNullOrEmpty(model.SPECFRAME_BARCODE))
                {
                    // IS_SUNGLASS_FRAME decides which table is searched. Only one of Sunglass and
                    // SpecFrame is looked up, and the not-found message names that table.
                    if (model.IS_SUNGLASS_FRAME)
                        Sunglass = db.SUNGLASSes.Where(b => b.BARCODE.Equals(model.SPECFRAME_BARCODE)).FirstOrDefault();
                    else
                        SpecFrame = db.SPECFRAMEs.Where(b => b.BARCODE.Equals(model.SPECFRAME_BARCODE)).FirstOrDefault();

                    if (ValueIsNotFound("SPECFRAME_BARCODE", null, SpecFrame != null || Sunglass != null, $"in {(model.IS_SUNGLASS_FRAME ? "Sunglasses" : "Spectacle Frames")}", changedPropertyNames))
                        return false;
                }

                if (!string.IsNullOrEmpty(model.DISPENSER_IDENTIFIER))
                {
                    // The dispenser must match the identifier, be of type Dispenser or
                    // Optometrist, and not be inactive. A null INACTIVE counts as active, and an
                    // empty identifier skips the check entirely.
                    Dispenser = db.USERS.Where(u => u.IDENTIFIER.Equals(model.DISPENSER_IDENTIFIER) && (u.USER_TYPE == (int)UserType.Dispenser || u.USER_TYPE == (int)UserType.Optometrist) && !(u.INACTIVE ?? false)).FirstOrDefault();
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

                if (!string.IsNullOrEmpty(model.SPECLENS_TINT_BARCODE) && ValueIsNotFound("SPECLENS_TINT_BARCODE", db.SPECTACLELENS_TINT.Any(b => b.BARCODE.Equals(model.SPECLENS_TINT_BARCODE)), changedPropertyNames))
                    return false;

                // The remaining checks each validate an optional code against its reference list;
                // an empty value is not checked and is later defaulted or stored as given by
                // Transfer.
                if (!string.IsNullOrEmpty(model.LEFT_DAB) && ValueIsNotAllowed("LEFT_DAB", src.GetSpectacleLensDab(model.LEFT_DAB).Any()))
                    return false;

                if (!string.IsNullOrEmpty(model.RIGHT_DAB) && ValueIsNotAllowed("RIGHT_DAB", src.GetSpectacleLensDab(model.RIGHT_DAB).Any()))
                    return false;

                if (!string.IsNullOrEmpty(model.LITERALITY) && ValueIsNotAllowed("LITERALITY", src.GetEyeSelections(model.LITERALITY).Any()))
                    return false;

                if (!string.IsNullOrEmpty(model.TINT_LAB_INHOUSE) && ValueIsNotAllowed("TINT_LAB_INHOUSE", src.GetSpectacleLensLabInhouse(model.TINT_LAB_INHOUSE).Any()))
                    return false;

                if (!string.IsNullOrEmpty(model.TINT_GRAD_UNIFORM) && ValueIsNotAllowed("TINT_GRAD_UNIFORM", src.GetSpectacleLensTintTypes(model.TINT_GRAD_UNIFORM).Any()))
                    return false;

                if (!string.IsNullOrEmpty(model.DOMINANT_EYE) && ValueIsNotAllowed("DOMINANT_EYE", src.GetEyeSelections(model.DOMINANT_EYE).Any()))
                    return false;

                if (!string.IsNullOrEmpty(model.LEFT_LENSTYPE) && ValueIsNotAllowed("LEFT_LENSTYPE", src.GetSpectacleLensOrderTypes(model.LEFT_LENSTYPE).Any()))
                    return false;

                if (!string.IsNullOrEmpty(model.RIGHT_LENSTYPE) && ValueIsNotAllowed("RIGHT_LENSTYPE", src.GetSpectacleLensOrderTypes(model.RIGHT_LENSTYPE).Any()))
                    return false;

                if (!string.IsNullOrEmpty(model.LEFT_STOCKGRIND) && ValueIsNotAllowed("LEFT_STOCKGRIND", src.GetSpectacleLensStockGrind(model.LEFT_STOCKGRIND).Any()))
                    return false;

                if (!string.IsNullOrEmpty(model.RIGHT_STOCKGRIND) && ValueIsNotAllowed("RIGHT_STOCKGRIND", src.GetSpectacleLensStockGrind(model.RIGHT_STOCKGRIND).Any()))
                    return false;

                if (!string.IsNullOrEmpty(model.LEFT_FITORUNCUT) && ValueIsNotAllowed("LEFT_FITORUNCUT", src.GetSpectacleLensFitUncut(model.LEFT_FITORUNCUT).Any()))
                    return false;

                if (!string.IsNullOrEmpty(model.RIGHT_FITORUNCUT) && ValueIsNotAllowed("RIGHT_FITORUNCUT", src.GetSpectacleLensFitUncut(model.RIGHT_FITORUNCUT).Any()))
                    return false;

                if (!string.IsNullOrEmpty(model.LEFT_HPRISM_TYPE) && ValueIsNotAllowed("LEFT_HPRISM_TYPE", src.GetHPrismTypes(model.LEFT_HPRISM_TYPE).Any()))
                    return false;

                if (!string.IsNullOrEmpty(model.LEFT_VPRISM_TYPE) && ValueIsNotAllowed("LEFT_VPRISM_TYPE", src.GetVPrismTypes(model.LEFT_VPRISM_TYPE).Any()))
                    return false;

                if (!string.IsNullOrEmpty(model.RIGHT_HPRISM_TYPE) && ValueIsNotAllowed("RIGHT_HPRISM_TYPE", src.GetHPrismTypes(model.RIGHT_HPRISM_TYPE).Any()))
                    return false;

                if (!string.IsNullOrEmpty(model.RIGHT_VPRISM_TYPE) && ValueIsNotAllowed("RIGHT_VPRISM_TYPE", src.GetVPrismTypes(model.RIGHT_VPRISM_TYPE).Any()))
                    return false;
            }

            // Each add-on ID is resolved by primary key and added in request order. A missing or
            // unknown ID stops validation, leaving the add-ons found so far in Addons.
            if (model.ADDONS != null)
            {
                Addons = new List<SPECTACLELENS_ADDON>();
                SPECTACLELENS_ADDON sla = null;
                foreach (var addOn in model.ADDONS)
                {
                    sla = await db.SPECTACLELENS_ADDON.FindAsync(addOn.SPECLENS_ADDON_ID).ConfigureAwait(false);
                    if (ValueIsMissing("ADDONS_INPUT.SPECTACLELENS_ADDON_ID", addOn.SPECLENS_ADDON_ID))
                        return false;

                    if (ValueIsNotFound("ADDONS_INPUT.SPECTACLELENS_ADDON_ID", addOn.SPECLENS_ADDON_ID, sla != null))
                        return false;

                    Addons.Add(sla);
                }
            }

            // Reaching here means every check passed and all lookup properties Transfer needs have
            // been set.
            return true;
        }

        /// <summary>
        /// Patch rules: cancelling requires a reason, and any reason given must exist in
        /// CANCELLED_REASONS. For example, CANCELLED true with no reason fails, while CANCELLED
        /// false with an existing reason passes, although Transfer then stores no reason.
        /// </summary>
        private bool ModelPatchIsValid(SpectacleLensOrderModel model)
        {
            if (RequestIsInvalid(model))
                return false;

            if ((model.CANCELLED ?? false) && ValueIsMissing("CANCELLED_REASON_ID", model.CANCELLED_REASON_ID))
                return false;

            if (model.CANCELLED_REASON_ID != null &&
                ValueIsNotFound("CANCELLED_REASON_ID", db.CANCELLED_REASONS.Any(p => p.ID.Equals(model.CANCELLED_REASON_ID.Value))))
                return false;

            return true;
        }

        /// <summary>
        /// Copies a validated model onto the entity. The lines before the branch run for both
        /// methods; POST then fills all remaining columns from the model and the lookup properties,
        /// while PATCH only stamps the edit and sets cancellation and received date. For POST,
        /// ModelIsValidAsync must already have run so the lens and frame properties are set.
        /// </summary>
        private void Transfer(SpectacleLensOrderModel spectacleOrderModel, SPECTACLE_ORDERS spectacleOrder, HttpMethodType method)
        {
            spectacleOrder.API_STATUS = spectacleOrderModel.API_STATUS;
            spectacleOrder.ETA_DATE = spectacleOrderModel.ETA_DATE;
            spectacleOrder.ORDERED_DATE = spectacleOrderModel.ORDERED_DATE;
            spectacleOrder.INVOICE_NUMBER = spectacleOrderModel.INVOICE_NUMBER;
            spectacleOrder.PRACTICE_COMMENTS = spectacleOrderModel.PRACTICE_COMMENTS;
            spectacleOrder.WHEN_READY_TEXT = spectacleOrderModel.WHEN_READY_TEXT;
            // Nullable heights, BVD, pantoscopic angle and wrap are stored as 0 when absent, while
            // PD and near PD are copied unchanged.
            spectacleOrder.LEFT_FITTING_HEIGHT = spectacleOrderModel.LEFT_FITTING_HEIGHT ?? 0;
            spectacleOrder.RIGHT_FITTING_HEIGHT = spectacleOrderModel.RIGHT_FITTING_HEIGHT ?? 0;
            spectacleOrder.LEFT_SEGHEIGHT = spectacleOrderModel.LEFT_SEGHEIGHT ?? 0;
            spectacleOrder.RIGHT_SEGHEIGHT = spectacleOrderModel.RIGHT_SEGHEIGHT ?? 0;
            spectacleOrder.LEFT_BVD = spectacleOrderModel.LEFT_BVD ?? 0;
            spectacleOrder.RIGHT_BVD = spectacleOrderModel.RIGHT_BVD ?? 0;
            spectacleOrder.LEFT_PANTO = spectacleOrderModel.LEFT_PANTO ?? 0;
            spectacleOrder.RIGHT_PANTO = spectacleOrderModel.RIGHT_PANTO ?? 0;
            spectacleOrder.LEFT_PD = spectacleOrderModel.LEFT_PD;
            spectacleOrder.RIGHT_PD = spectacleOrderModel.RIGHT_PD;
            spectacleOrder.LEFT_NEARPD = spectacleOrderModel.LEFT_NEARPD;
            spectacleOrder.RIGHT_NEARPD = spectacleOrderModel.RIGHT_NEARPD;
            spectacleOrder.WRAP = spectacleOrderModel.WRAP ?? 0;

            // POST branch: creation stamp, cleared edit stamp, fixed starting flags and defaults,
            // then stock details from the validated lookups.
            if (method.Equals(HttpMethodType.POST))
            {
                spectacleOrder.DATE_ADDED = GetLanlazoAddEditDate();
                spectacleOrder.USER_ADDED = Username;
                spectacleOrder.USER_EDITED = null;
                spectacleOrder.DATE_EDITED = null;
                // The add-on cost starts at zero; writing add-on rows in Post does not change it.
                spectacleOrder.ADDON_COST = 0m;
                spectacleOrder.BASE_CURVE = spectacleOrderModel.BASE_CURVE;
                spectacleOrder.BOTTOM_PERCENT = spectacleOrderModel.BOTTOM_PERCENT ?? 0;
                spectacleOrder.BRANCH_IDENTIFIER = spectacleOrderModel.BRANCH_IDENTIFIER;
                spectacleOrder.CANCELLED = false;                
                spectacleOrder.COMMENT = spectacleOrderModel.COMMENT;
                spectacleOrder.CORRIDOR_LENGTH = spectacleOrderModel.CORRIDOR_LENGTH;
                spectacleOrder.DBL = spectacleOrderModel.DBL ?? 0;                
                spectacleOrder.DELIVERY_BRANCH = spectacleOrderModel.DELIVERY_BRANCH;
                spectacleOrder.DISPENSER_IDENTIFIER = spectacleOrderModel.DISPENSER_IDENTIFIER;
                // An empty dominant eye, DAB or lab choice is stored as "Q", as are unmatched
                // LITERALITY values below.
                spectacleOrder.DOMINANT_EYE = string.IsNullOrEmpty(spectacleOrderModel.DOMINANT_EYE) ? "Q" : spectacleOrderModel.DOMINANT_EYE;
                spectacleOrder.EMAIL_SENT_COLLECTION = false;
                spectacleOrder.EMAIL_SENT_FOLLOWUP = false;
                spectacleOrder.FOCAL_RANGE = spectacleOrderModel.FOCAL_RANGE;                
                spectacleOrder.FRAME_SUPPLIER_IDENTIFIER = spectacleOrderModel.FRAME_SUPPLIER_IDENTIFIER;
                // Here only a null falls back to "Q"; an empty string is stored as given.
                spectacleOrder.GRAD_UNIFORM = spectacleOrderModel.TINT_GRAD_UNIFORM ?? "Q";
                spectacleOrder.HEADEYE_COEFFCICIENT = spectacleOrderModel.HEADEYE_COEFFICIENT ?? 0;
                spectacleOrder.LAB_INHOUSE = string.IsNullOrEmpty(spectacleOrderModel.TINT_LAB_INHOUSE) ? "Q" : spectacleOrderModel.TINT_LAB_INHOUSE;
                spectacleOrder.LEFT_ADD = spectacleOrderModel.LEFT_ADD;
                spectacleOrder.LEFT_AXIS = spectacleOrderModel.LEFT_AXIS;
                spectacleOrder.LEFT_CYLINDER = spectacleOrderModel.LEFT_CYLINDER;
                spectacleOrder.LEFT_DAB = string.IsNullOrEmpty(spectacleOrderModel.LEFT_DAB) ? "Q" : spectacleOrderModel.LEFT_DAB;
                spectacleOrder.LEFT_EYE_ROTATION_CEN_DIS = 0;
                spectacleOrder.LEFT_FITORUNCUT = spectacleOrderModel.LEFT_FITORUNCUT;
                spectacleOrder.LEFT_HPRISM = spectacleOrderModel.LEFT_HPRISM;
                spectacleOrder.LEFT_HPRISM_TYPE = spectacleOrderModel.LEFT_HPRISM_TYPE;
                spectacleOrder.LEFT_INTADD = spectacleOrderModel.LEFT_INTADD;
                spectacleOrder.LEFT_INSET = 0;
                spectacleOrder.LEFT_LENS_BARCODE = spectacleOrderModel.LEFT_LENS_BARCODE;
                spectacleOrder.LEFT_LENSTYPE = spectacleOrderModel.LEFT_LENSTYPE;
                spectacleOrder.LEFT_NVA = spectacleOrderModel.LEFT_NVA;
                spectacleOrder.LEFT_NV_INSET = 0;
                spectacleOrder.LEFT_OPTCENTRE = spectacleOrderModel.LEFT_OPTCENTRE ?? 0;
                spectacleOrder.LEFT_SPHERE = spectacleOrderModel.LEFT_SPHERE;
                spectacleOrder.LEFT_STOCKGRIND = spectacleOrderModel.LEFT_STOCKGRIND;
                spectacleOrder.LEFT_VA = spectacleOrderModel.LEFT_VA;
                spectacleOrder.LEFT_VPRISM = spectacleOrderModel.LEFT_VPRISM;
                spectacleOrder.LEFT_VPRISM_TYPE = spectacleOrderModel.LEFT_VPRISM_TYPE;
                spectacleOrder.LENSCOMMENT = spectacleOrderModel.LENSCOMMENT;

                // Maps single-letter eye codes to words; for example "L" becomes "left", while
                // null, empty or any other code becomes "Q".
                switch (spectacleOrderModel.LITERALITY)
                {
                    case "N":
                        spectacleOrder.LITERALITY = "none";
                        break;

                    case "L":
                        spectacleOrder.LITERALITY = "left";
                        break;

                    case "R":
                        spectacleOrder.LITERALITY = "right";
                        break;

                    default:
                        spectacleOrder.LITERALITY = "Q";
                        break;
                }

                spectacleOrder.NVB = spectacleOrderModel.NVB;
                spectacleOrder.ORDER_COMMENTS = spectacleOrderModel.ORDER_COMMENTS;
                // A missing order date falls back to today's date with no time part.
                spectacleOrder.ORDER_DATE = spectacleOrderModel.ORDER_DATE ?? DateTime.Today;
                spectacleOrder.ORDER_TYPE = 1;
                spectacleOrder.OWN_FRAME = false;
                spectacleOrder.PATIENTID = spectacleOrderModel.PATIENT_ID;
                spectacleOrder.PRINT_ON_CARD = spectacleOrderModel.PRINT_ON_CARD ?? false;
                spectacleOrder.PRINT_ON_ORDER = spectacleOrderModel.PRINT_ON_ORDER ?? false;
                spectacleOrder.READING_DISTANCE = spectacleOrderModel.READING_DISTANCE ?? 0;
                spectacleOrder.REFERENCE = spectacleOrderModel.REFERENCE;
                spectacleOrder.REQUIRED_DATE = spectacleOrderModel.REQUIRED_DATE;
                spectacleOrder.RIGHT_ADD = spectacleOrderModel.RIGHT_ADD;
                spectacleOrder.RIGHT_AXIS = spectacleOrderModel.RIGHT_AXIS;
                spectacleOrder.RIGHT_CYLINDER = spectacleOrderModel.RIGHT_CYLINDER;
                spectacleOrder.RIGHT_DAB = string.IsNullOrEmpty(spectacleOrderModel.RIGHT_DAB) ? "Q" : spectacleOrderModel.RIGHT_DAB;
                spectacleOrder.RIGHT_EYE_ROTATION_CEN_DIS = 0;
                spectacleOrder.RIGHT_FITORUNCUT = spectacleOrderModel.RIGHT_FITORUNCUT;
                spectacleOrder.RIGHT_HPRISM = spectacleOrderModel.RIGHT_HPRISM;
                spectacleOrder.RIGHT_HPRISM_TYPE = spectacleOrderModel.RIGHT_HPRISM_TYPE;
                spectacleOrder.RIGHT_INTADD = spectacleOrderModel.RIGHT_INTADD;
                spectacleOrder.RIGHT_INSET = 0;
                spectacleOrder.RIGHT_LENS_BARCODE = spectacleOrderModel.RIGHT_LENS_BARCODE;
                spectacleOrder.RIGHT_LENSTYPE = spectacleOrderModel.RIGHT_LENSTYPE;
                spectacleOrder.RIGHT_NVA = spectacleOrderModel.RIGHT_NVA;
                spectacleOrder.RIGHT_NV_INSET = 0;
                spectacleOrder.RIGHT_OPTCENTRE = spectacleOrderModel.RIGHT_OPTCENTRE ?? 0;
                spectacleOrder.RIGHT_SPHERE = spectacleOrderModel.RIGHT_SPHERE;
                spectacleOrder.RIGHT_STOCKGRIND = spectacleOrderModel.RIGHT_STOCKGRIND;
                spectacleOrder.RIGHT_VA = spectacleOrderModel.RIGHT_VA;
                spectacleOrder.RIGHT_VPRISM = spectacleOrderModel.RIGHT_VPRISM;
                spectacleOrder.RIGHT_VPRISM_TYPE = spectacleOrderModel.RIGHT_VPRISM_TYPE;
                spectacleOrder.FRAME_BARCODE = spectacleOrderModel.SPECFRAME_BARCODE;
                spectacleOrder.SMS_SENT_COLLECTION = false;
                spectacleOrder.SMS_SENT_FOLLOWUP = false;
                spectacleOrder.STABILITY_COEFFCICIENT = spectacleOrderModel.STABILITY_COEFFICIENT ?? 0;
                spectacleOrder.SUPPLIER_IDENTIFIER = spectacleOrderModel.SUPPLIER_IDENTIFIER;
                spectacleOrder.TINT = spectacleOrderModel.SPECLENS_TINT_BARCODE;
                spectacleOrder.TOP_PERCENT = spectacleOrderModel.TOP_PERCENT ?? 0;                
                spectacleOrder.WARRANTY = spectacleOrderModel.WARRANTY;
                spectacleOrder.WHEN_READY = spectacleOrderModel.WHEN_READY;
                spectacleOrder.RX_REFERENCE = 0;
                spectacleOrder.RXDATE = spectacleOrderModel.RXDATE;
                // Expiry is two years after the prescription date. Given the RXDATE check, a new
                // order's expiry lies between now and two years ahead; a null RXDATE gives a null
                // expiry.
                spectacleOrder.EXPIRY_DATE = spectacleOrder.RXDATE?.AddYears(2);

                // Lens details come from the row found during validation. Lens type and stock
                // grind are taken from the lens only when the request left them blank or
                // whitespace, so a value the request supplies wins.
                if (LeftLens != null)
                {
                    spectacleOrder.LEFT_LENS_DESCRIPTION = LeftLens.DESCRIPTION;
                    spectacleOrder.LEFT_DIAMETER = LeftLens.DIAMETER ?? 0;
                    if (string.IsNullOrWhiteSpace(spectacleOrder.LEFT_LENSTYPE))
                        spectacleOrder.LEFT_LENSTYPE = LeftLens.LENSTYPE;
                    spectacleOrder.LEFT_SEGSIZE = LeftLens.SEG_SIZE ?? 0;
                    if (string.IsNullOrWhiteSpace(spectacleOrder.LEFT_STOCKGRIND))
                        spectacleOrder.LEFT_STOCKGRIND = LeftLens.STOCKGRIND;
                }

                if (RightLens != null)
                {
                    spectacleOrder.RIGHT_LENS_DESCRIPTION = RightLens.DESCRIPTION;
                    spectacleOrder.RIGHT_DIAMETER = RightLens.DIAMETER ?? 0;
                    if (string.IsNullOrWhiteSpace(spectacleOrder.RIGHT_LENSTYPE))
                        spectacleOrder.RIGHT_LENSTYPE = RightLens.LENSTYPE;
                    spectacleOrder.RIGHT_SEGSIZE = RightLens.SEG_SIZE ?? 0;
                    if (string.IsNullOrWhiteSpace(spectacleOrder.RIGHT_STOCKGRIND))
                        spectacleOrder.RIGHT_STOCKGRIND = RightLens.STOCKGRIND;
                }

                // A found spectacle frame is checked first, then a sunglass. Either one overwrites
                // FRAME_SUPPLIER_IDENTIFIER from the model with the frame's own supplier, and a
                // missing SIZE becomes "0".
                if (SpecFrame != null)
                {
                    spectacleOrder.FRAME_STOCK_TYPE = (int)StockType.SpectacleFrame;
                    spectacleOrder.BRAND_IDENTIFIER = SpecFrame.BRAND_IDENTIFIER;
                    spectacleOrder.MODEL = SpecFrame.MODEL;
                    spectacleOrder.COLOUR_CODE = SpecFrame.COLOUR_CODE;
                    spectacleOrder.MATERIAL_IDENTIFIER = SpecFrame.MATERIAL_IDENTIFIER;
                    spectacleOrder.CONSTRUCTION_IDENTIFIER = SpecFrame.CONSTRUCTION_IDENTIFIER;
                    spectacleOrder.SIZE = SpecFrame.SIZE.GetValueOrDefault().ToString();
                    spectacleOrder.DEPTH = SpecFrame.DEPTH ?? 0;
                    spectacleOrder.DIAG = SpecFrame.DIAG ?? 0;
                    spectacleOrder.FRAME_SUPPLIER_IDENTIFIER = SpecFrame.SUPPLIER_IDENTIFIER;
                }
                else if (Sunglass != null)
                {
                    spectacleOrder.FRAME_STOCK_TYPE = (int)StockType.Sunglass;
                    spectacleOrder.BRAND_IDENTIFIER = Sunglass.BRAND_IDENTIFIER;
                    spectacleOrder.MODEL = Sunglass.MODEL;
                    spectacleOrder.COLOUR_CODE = Sunglass.COLOUR_CODE;
                    spectacleOrder.MATERIAL_IDENTIFIER = Sunglass.MATERIAL_IDENTIFIER;
                    spectacleOrder.CONSTRUCTION_IDENTIFIER = Sunglass.CONSTRUCTION_IDENTIFIER;
                    spectacleOrder.SIZE = Sunglass.SIZE.GetValueOrDefault().ToString();
                    spectacleOrder.DEPTH = Sunglass.DEPTH ?? 0;
                    spectacleOrder.DIAG = Sunglass.DIAG ?? 0;
                    spectacleOrder.FRAME_SUPPLIER_IDENTIFIER = Sunglass.SUPPLIER_IDENTIFIER;
                }
                else
                {
                    // With no frame or sunglass, the frame columns get empty strings and zeros,
                    // and the supplier given in the request is replaced by an empty string.
                    spectacleOrder.FRAME_STOCK_TYPE = 0;
                    spectacleOrder.BRAND_IDENTIFIER = "";
                    spectacleOrder.MODEL = "";
                    spectacleOrder.COLOUR_CODE = "";
                    spectacleOrder.MATERIAL_IDENTIFIER = "";
                    spectacleOrder.CONSTRUCTION_IDENTIFIER = "";
                    spectacleOrder.SIZE = "0";
                    spectacleOrder.DEPTH = 0;
                    spectacleOrder.DIAG = 0;
                    spectacleOrder.FRAME_SUPPLIER_IDENTIFIER = "";
                }
            }
            else
            {
                // PATCH branch: only the edit stamp, cancellation and received date change here;
                // creation fields stay as stored.
                spectacleOrder.DATE_EDITED = GetLanlazoAddEditDate();
                spectacleOrder.USER_EDITED = Username;
                spectacleOrder.CANCELLED = spectacleOrderModel.CANCELLED ?? false;
                // The reason is kept only while the order is cancelled, so un-cancelling clears
                // it.
                spectacleOrder.CANCELLED_REASON = (spectacleOrder.CANCELLED ?? false) ? spectacleOrderModel.CANCELLED_REASON_ID : null;
                spectacleOrder.RECEIVED_DATE = spectacleOrderModel.RECEIVED_DATE;
            }
        }

        /// <summary>
        /// Lets the base controller check that a key matches a stored order.
        /// </summary>
        internal override bool ResourceExists(long key)
        {
            return db.SPECTACLE_ORDERS.Any(e => e.ID.Equals(key));
        }

        /// <summary>
        /// Gives the base controller the ID of a saved record, which is expected to be a
        /// SPECTACLE_ORDERS entity.
        /// </summary>
        internal override long GetRecordId(object record)
        {
            return (record as SPECTACLE_ORDERS).ID;
        }
    }
}
