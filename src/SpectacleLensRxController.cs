/*
 * Exposes OData endpoints that create spectacle prescription records and change their pupillary
 * distance values. Post authenticates the caller, validates the model against patients,
 * optometrist users, branches, lens barcodes and prism type codes, then copies it into a new
 * SPECTACLE_RX entity and saves it. Patch checks the record lock, loads the stored row, seeds a
 * model with its four PD values, applies the delta and copies only those values back. ModelIsValid
 * stores the looked-up optometrist and lenses in private properties that Transfer reads
 * afterwards, so on POST validation must run before Transfer.
 */
using Common.Enums;
using Common.Utils.Http;
using Microsoft.AspNet.OData;
using SolneLia.Models;
using SolneLia.Utils;
using System;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;

namespace SolneLia.Controllers
{
    public class SpectacleLensRxController : BaseODataController
    {
        [HttpPost]
        public async Task<IHttpActionResult> Post(SpectacleLensRxModel model)
        {
            AuthenticateUser(ApiResource.SpectacleLensRxs, HttpMethodType.POST);

            if (!ModelIsValid(model))
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            // The entity is filled by Transfer and then added to the context; nothing is written
            // until SaveChangesAsync runs.
            SPECTACLE_RX spectacleRx = new SPECTACLE_RX();
            Transfer(model, spectacleRx, HttpMethodType.POST);
            db.SPECTACLE_RX.Add(spectacleRx);

            // Key 0 is passed on create, while Patch passes the route key of the existing row.
            return await SaveChangesAsync(0, spectacleRx, HttpMethodType.POST).ConfigureAwait(false);
        }

        public async Task<IHttpActionResult> Patch([FromODataUri] long key, Microsoft.AspNet.OData.Delta<SpectacleLensRxModel> delta)
        {
            AuthenticateUser(ApiResource.SpectacleLensRxs, HttpMethodType.PATCH);

            if (RequestIsInvalid(delta))
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            // The lock check comes before the row is loaded, so a locked record is refused before
            // any changes are made to it.
            await CheckRecordIsLockedAsync(nameof(SPECTACLE_RX), key).ConfigureAwait(false);

            SPECTACLE_RX spectacleRx = await db.SPECTACLE_RX.FindAsync(key).ConfigureAwait(false);
            if (spectacleRx == null)
                return NotFound();

            // Only the four PD fields are seeded, so a PD the delta leaves out keeps its stored
            // value. Any other property the delta sets is ignored, because Transfer reads only
            // these four on PATCH.
            SpectacleLensRxModel model = new SpectacleLensRxModel
            {
                RIGHT_PD = spectacleRx.RIGHT_PD,
                LEFT_PD = spectacleRx.LEFT_PD,
                RIGHT_NEARPD = spectacleRx.RIGHT_NEARPD,
                LEFT_NEARPD = spectacleRx.LEFT_NEARPD,
            };

            delta.Patch(model);

            Transfer(model, spectacleRx, HttpMethodType.PATCH);
            return await SaveChangesAsync(key, spectacleRx, HttpMethodType.PUT).ConfigureAwait(false);
        }

        /// <summary>
        /// LeftLens and RightLens are set during validation and read by Transfer on create. When a
        /// barcode is empty, the property is left as it is and the lens description written is
        /// whatever that property holds.
        /// </summary>
        private SPECLENS LeftLens { get; set; }
        private SPECLENS RightLens { get; set; }
        /// <summary>
        /// Transfer dereferences this without a null check, so it depends on ModelIsValid having
        /// found the user first.
        /// </summary>
        private USER Optometrist { get; set; }

        #region CRUD Validation

        /// <summary>
        /// Checks run in order and the method returns false at the first failure. The error field
        /// read by Post then describes that failure, and the custom checks set it directly with
        /// codes 835 and 836.
        /// </summary>
        private bool ModelIsValid(SpectacleLensRxModel model)
        {
            if (RequestIsInvalid(model))
                return false;

            if (ValueIsMissing(nameof(model.PATIENT_ID), model.PATIENT_ID))
                return false;
            if (ValueIsNotFound(nameof(model.PATIENT_ID), db.PATIENTs.Any(p => p.ID.Equals(model.PATIENT_ID))))
                return false;

            if (ValueIsMissing(nameof(model.OPTOMETRIST_ID), model.OPTOMETRIST_ID))
                return false;

            // Only a user whose USER_TYPE equals the Optometrist value qualifies. An existing ID
            // of another user type is reported as not found.
            Optometrist = db.USERS.FirstOrDefault(u => u.ID.Equals(model.OPTOMETRIST_ID) && u.USER_TYPE == (int)UserType.Optometrist);
            if (ValueIsNotFound(nameof(model.OPTOMETRIST_ID), Optometrist != null))
                return false;
            if (ValueIsMissing(nameof(model.BRANCH_IDENTIFIER), model.BRANCH_IDENTIFIER))
                return false;
            if (ValueIsNotFound(nameof(model.BRANCH_IDENTIFIER), db.BRANCHes.Any(b => b.IDENTIFIER.Equals(model.BRANCH_IDENTIFIER))))
                return false;

            // Dates are passed as strings, so a null date becomes a null string and is reported as
            // missing.
            if (ValueIsMissing(nameof(model.RXDATE), model.RXDATE?.ToString()))
                return false;
            if (ValueIsMissing(nameof(model.EXPIRY_DATE), model.EXPIRY_DATE?.ToString()))
                return false;
            // Equal dates pass; an expiry date one day before the Rx date is rejected with code
            // 835.
            if (model != null && model.EXPIRY_DATE < model.RXDATE)
            {
                error = new ErrorMessageLocal { Code = "835", Message = $"{nameof(model.EXPIRY_DATE)} cannot be older than {nameof(model.RXDATE)}!" };
                return false;
            }

            // Lens barcodes are optional; an empty or null barcode skips the lookup entirely.
            if (!string.IsNullOrEmpty(model.LEFT_LENS_BARCODE))
            {
                LeftLens = db.SPECLENSES.FirstOrDefault(b => b.BARCODE.Equals(model.LEFT_LENS_BARCODE));
                if (ValueIsNotFound(nameof(model.LEFT_LENS_BARCODE), LeftLens != null))
                    return false;
            }
            if (!string.IsNullOrEmpty(model.RIGHT_LENS_BARCODE))
            {
                RightLens = db.SPECLENSES.FirstOrDefault(b => b.BARCODE.Equals(model.RIGHT_LENS_BARCODE));
                if (ValueIsNotFound(nameof(model.RIGHT_LENS_BARCODE), RightLens != null))
                    return false;
            }

            // If both flags were true, Transfer would skip both eye blocks and save a prescription
            // with no eye values, so the pair is rejected.
            if (model.LEFT_EYE_ONLY && model.RIGHT_EYE_ONLY)
            {
                error = new ErrorMessageLocal { Code = "836", Message = "RIGHT_EYE_ONLY and LEFT_EYE_ONLY cannot both be TRUE!" };
                return false;
            }

            // A prism type passes only when the lookup returns at least one entry for it. The
            // helper controller is disposed once the four checks finish.
            using (StaticReferenceCodeController codeController = new StaticReferenceCodeController())
            {
                if (!string.IsNullOrEmpty(model.LEFT_HPRISM_TYPE) && ValueIsNotAllowed(nameof(model.LEFT_HPRISM_TYPE), codeController.GetHPrismTypes(model.LEFT_HPRISM_TYPE).Any()))
                    return false;
                if (!string.IsNullOrEmpty(model.LEFT_VPRISM_TYPE) && ValueIsNotAllowed(nameof(model.LEFT_VPRISM_TYPE), codeController.GetVPrismTypes(model.LEFT_VPRISM_TYPE).Any()))
                    return false;
                if (!string.IsNullOrEmpty(model.RIGHT_HPRISM_TYPE) && ValueIsNotAllowed(nameof(model.RIGHT_HPRISM_TYPE), codeController.GetHPrismTypes(model.RIGHT_HPRISM_TYPE).Any()))
                    return false;
                if (!string.IsNullOrEmpty(model.RIGHT_VPRISM_TYPE) && ValueIsNotAllowed(nameof(model.RIGHT_VPRISM_TYPE), codeController.GetVPrismTypes(model.RIGHT_VPRISM_TYPE).Any()))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// On POST every column is set from the model and from the cached lookups. Any other method
        /// updates only the edit stamp and the PD values.
        /// </summary>
        private void Transfer(SpectacleLensRxModel spectacleLensRxModel, SPECTACLE_RX spectacleRx, HttpMethodType method)
        {
            if (method.Equals(HttpMethodType.POST))
            {
                // A new record has no edit stamp, so USER_EDITED and DATE_EDITED are cleared.
                spectacleRx.DATE_ADDED = GetLanlazoAddEditDate();
                spectacleRx.USER_ADDED = Username;
                spectacleRx.USER_EDITED = null;
                spectacleRx.DATE_EDITED = null;
                spectacleRx.BRANCH_IDENTIFIER = spectacleLensRxModel.BRANCH_IDENTIFIER;
                spectacleRx.COMMENT = spectacleLensRxModel.COMMENT;
                spectacleRx.EXPIRY_DATE = spectacleLensRxModel.EXPIRY_DATE;

                // With RIGHT_EYE_ONLY true, every left-eye column, lens code and description
                // included, is left at its entity default; for example, a LEFT_SPHERE sent in the
                // model is dropped.
                if (!spectacleLensRxModel.RIGHT_EYE_ONLY)
                {
                    spectacleRx.LEFT_ADD = spectacleLensRxModel.LEFT_ADD;
                    spectacleRx.LEFT_AXIS = spectacleLensRxModel.LEFT_AXIS;
                    spectacleRx.LEFT_CYLINDER = spectacleLensRxModel.LEFT_CYLINDER;
                    spectacleRx.LEFT_HPRISM = spectacleLensRxModel.LEFT_HPRISM;
                    spectacleRx.LEFT_HPRISM_TYPE = spectacleLensRxModel.LEFT_HPRISM_TYPE;
                    spectacleRx.LEFT_INTADD = spectacleLensRxModel.LEFT_INTADD;
                    spectacleRx.LEFT_LENSCODE = spectacleLensRxModel.LEFT_LENS_BARCODE;
                    spectacleRx.LEFT_LENS_DESCRIPTION = LeftLens?.DESCRIPTION;
                    spectacleRx.LEFT_NEARPD = spectacleLensRxModel.LEFT_NEARPD;
                    spectacleRx.LEFT_PD = spectacleLensRxModel.LEFT_PD;
                    spectacleRx.LEFT_SPHERE = spectacleLensRxModel.LEFT_SPHERE;
                    spectacleRx.LEFT_VPRISM = spectacleLensRxModel.LEFT_VPRISM;
                    spectacleRx.LEFT_VPRISM_TYPE = spectacleLensRxModel.LEFT_VPRISM_TYPE;
                }
                // LEFT_EYE and RIGHT_EYE are always stored as false on create, whatever the model
                // holds.
                spectacleRx.LEFT_EYE = false;
                spectacleRx.LEFT_EYE_ONLY = spectacleLensRxModel.LEFT_EYE_ONLY;
                spectacleRx.PATIENTID = spectacleLensRxModel.PATIENT_ID;
                spectacleRx.PRACTICE_COMMENT = spectacleLensRxModel.PRACTICE_COMMENT;

                if (!spectacleLensRxModel.LEFT_EYE_ONLY)
                {
                    spectacleRx.RIGHT_ADD = spectacleLensRxModel.RIGHT_ADD;
                    spectacleRx.RIGHT_AXIS = spectacleLensRxModel.RIGHT_AXIS;
                    spectacleRx.RIGHT_CYLINDER = spectacleLensRxModel.RIGHT_CYLINDER;
                    spectacleRx.RIGHT_HPRISM = spectacleLensRxModel.RIGHT_HPRISM;
                    spectacleRx.RIGHT_HPRISM_TYPE = spectacleLensRxModel.RIGHT_HPRISM_TYPE;
                    spectacleRx.RIGHT_INTADD = spectacleLensRxModel.RIGHT_INTADD;
                    spectacleRx.RIGHT_LENSCODE = spectacleLensRxModel.RIGHT_LENS_BARCODE;
                    spectacleRx.RIGHT_LENS_DESCRIPTION = RightLens?.DESCRIPTION;
                    spectacleRx.RIGHT_NEARPD = spectacleLensRxModel.RIGHT_NEARPD;
                    spectacleRx.RIGHT_PD = spectacleLensRxModel.RIGHT_PD;
                    spectacleRx.RIGHT_SPHERE = spectacleLensRxModel.RIGHT_SPHERE;
                    spectacleRx.RIGHT_VPRISM = spectacleLensRxModel.RIGHT_VPRISM;
                    spectacleRx.RIGHT_VPRISM_TYPE = spectacleLensRxModel.RIGHT_VPRISM_TYPE;
                }
                spectacleRx.RIGHT_EYE = false;
                spectacleRx.RIGHT_EYE_ONLY = spectacleLensRxModel.RIGHT_EYE_ONLY;
                spectacleRx.RXDATE = spectacleLensRxModel.RXDATE;
                // IDENTIFIER comes from the user found during validation, not from OPTOMETRIST_ID
                // itself.
                spectacleRx.USER_IDENTIFIER = Optometrist.IDENTIFIER;
            }
            else
            {
                spectacleRx.DATE_EDITED = GetLanlazoAddEditDate();
                spectacleRx.USER_EDITED = Username;

                // The stored eye-only flags decide which side may change, and null counts as
                // false. On a left-eye-only record, a new RIGHT_PD in the delta is ignored.
                if (!(spectacleRx.RIGHT_EYE_ONLY ?? false))
                {
                    spectacleRx.LEFT_NEARPD = spectacleLensRxModel.LEFT_NEARPD;
                    spectacleRx.LEFT_PD = spectacleLensRxModel.LEFT_PD;
                }
                if (!(spectacleRx.LEFT_EYE_ONLY ?? false))
                {
                    spectacleRx.RIGHT_NEARPD = spectacleLensRxModel.RIGHT_NEARPD;
                    spectacleRx.RIGHT_PD = spectacleLensRxModel.RIGHT_PD;
                }
            }
        }

        #endregion

        /// <summary>
        /// Existence is decided only by a matching ID in SPECTACLE_RX.
        /// </summary>
        internal override bool ResourceExists(long key) => db.SPECTACLE_RX.Any(e => e.ID.Equals(key));
        /// <summary>
        /// The cast requires the record to be a SPECTACLE_RX; any other type throws
        /// InvalidCastException.
        /// </summary>
        internal override long GetRecordId(object record) => ((SPECTACLE_RX)record).ID;
    }
}
