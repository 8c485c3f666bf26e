/*
 * Creates contact lens prescription records. Post authenticates the caller, runs ModelIsValid,
 * copies the model into a new CONTACT_RX entity with Transfer, adds it to the context and hands it
 * to SaveChangesAsync. ModelIsValid and Transfer share state through private properties:
 * validation stores the optometrist it looked up, and Transfer reads that optometrist's
 * IDENTIFIER. Transfer must therefore only run after ModelIsValid has returned true. When
 * validation fails, Post takes the code and message from the error field to build its OData error.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using SolneLia.Models;
using SolneLia.Utils;
using Common.Utils.Http;
using Common.Enums;

namespace SolneLia.Controllers
{
    /// <summary>
    /// Provides CRUD operations for a Contact Lens prescription
    /// </summary>
    public class ContactLensRxController : BaseODataController
    {
        /// <summary>
        /// Create a new Contact Lens Rx
        /// </summary>
        /// <param name="model"></param>
        /// <returns>201 Created with Location Header, 400 Bad Request </returns>
        /// <httpMethods>POST</httpMethods>
        public async Task<IHttpActionResult> Post(ContactLensRxModel model)
        {
            #region Authorised User Check

            // Authentication comes before the model is read, so none of the validation queries
            // below are reached until this call returns.
            AuthenticateUser(ApiResource.ContactLensRxs, HttpMethodType.POST);

            #endregion

            #region Valid Request Check

            // A false result throws a BadRequest OData error built from the code and message
            // recorded during validation, and nothing is added to the context.
            if (!ModelIsValid(model))
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            #endregion

            #region Insert Contact Lens Rx

            // The entity is built only after validation has passed, because Transfer relies on the
            // Optometrist property that ModelIsValid set.
            var contactRx = new CONTACT_RX();
            Transfer(model, contactRx);
            // The entity is only staged in the context here; it is written by the save call below.
            db.CONTACT_RX.Add(contactRx);

            #endregion

            #region Save Change & Return Contact Lens Rx

            return await SaveChangesAsync(0, contactRx, HttpMethodType.POST).ConfigureAwait(false);

            #endregion
        }

        #region Validation Methods

        /// <summary>
        /// Perform a detailed check of the LeftLens barcode if it is set
        /// </summary>
        private CONTACTLENS LeftLens { get; set; }
        /// <summary>
        /// Perform a detailed check of the RightLens barcode if it is set
        /// </summary>
        private CONTACTLENS RightLens { get; set; }
        /// <summary>
        /// Perform a detailed check of the Optometrist ID if it is set
        /// </summary>
        private USER Optometrist { get; set; }

        /// <summary>
        /// Perform a detailed check of the model, if passed
        /// </summary>
        /// <param name="model">Contact Lens RX Model</param>
        /// <returns><see langword="true"/> when valid, <see langword="false"/> otherwise</returns>
        private bool ModelIsValid(ContactLensRxModel model)
        {
            #region Valid Request Check

            if (RequestIsInvalid(model))
                return false;

            #endregion

            #region Mandatory Parameter Checks

            // Each check returns on its first failure, so a request reports one problem only, in
            // the order these checks appear.
            if (ValueIsMissing("PATIENT_ID", model.PATIENT_ID))
                return false;

            if (ValueIsNotFound("PATIENT_ID", db.PATIENTs.Any(p => p.ID.Equals(model.PATIENT_ID))))
                return false;

            if (ValueIsMissing("OPTOMETRIST_ID", model.OPTOMETRIST_ID))
                return false;

            // The user must both have this ID and have USER_TYPE equal to Optometrist. A user with
            // the ID but another type is reported as not found, the same as a missing ID. The
            // found record is kept for Transfer.
            Optometrist = db.USERS.FirstOrDefault(u => u.ID.Equals(model.OPTOMETRIST_ID) && u.USER_TYPE == (int)UserType.Optometrist);
            if (ValueIsNotFound("OPTOMETRIST_ID", Optometrist != null))
                return false;

            if (ValueIsMissing("BRANCH_IDENTIFIER", model.BRANCH_IDENTIFIER))
                return false;

            if (ValueIsNotFound("BRANCH_IDENTIFIER", db.BRANCHes.Any(b => b.IDENTIFIER.Equals(model.BRANCH_IDENTIFIER))))
                return false;

            // The null-conditional ToString yields null when the date is absent, so a missing
            // RXDATE or EXPIRY_DATE is caught as a missing value.
            if (ValueIsMissing("RXDATE", model.RXDATE?.ToString()))
                return false;

            //expiry date after or at rx date
            if (ValueIsMissing("EXPIRY_DATE", model.EXPIRY_DATE?.ToString()))
                return false;

            // Both dates are non-null by this point, and equal dates pass. An expiry one day
            // before the Rx date fails with code 835, while an expiry on the same day is accepted.
            if (model.EXPIRY_DATE < model.RXDATE)
            {
                error = new ErrorMessageLocal { Code = "835", Message = "EXPIRY_DATE cannot be older than RXDATE!" };
                return false;
            }

            #region LENSCODEcheck
            //left lens check
            if (!string.IsNullOrEmpty(model.LEFT_LENS_BARCODE))
            {
                // A barcode is looked up only when one is supplied. A null or empty barcode skips
                // the check and leaves the lens property unset.
                LeftLens = db.CONTACTLENSES.FirstOrDefault(b => b.BARCODE.Equals(model.LEFT_LENS_BARCODE));
                if (ValueIsNotFound("LEFT_LENS_BARCODE", LeftLens != null))
                    return false;
            }
            //right lens check
            if (!string.IsNullOrEmpty(model.RIGHT_LENS_BARCODE))
            {
                RightLens = db.CONTACTLENSES.FirstOrDefault(b => b.BARCODE.Equals(model.RIGHT_LENS_BARCODE));
                if (ValueIsNotFound("RIGHT_LENS_BARCODE", RightLens != null))
                    return false;
            }

            #endregion

            // Only the combination where both flags are true is rejected. Both false means a
            // prescription for both eyes, and a single true flag selects which eye's values
            // Transfer copies.
            if (model.LEFT_EYE_ONLY && model.RIGHT_EYE_ONLY)
            {
                error = new ErrorMessageLocal { Code = "836", Message = "RIGHT_EYE_ONLY and LEFT_EYE_ONLY cannot both be TRUE!" };
                return false;
            }

            #region Reference Checks

            // The reference controller is disposed at the end of this block. Each optional code
            // field is checked only when it is non-empty, and it passes when its lookup returns at
            // least one entry.
            using (var dnController = new StaticReferenceCodeController())
            {
            
                if (!string.IsNullOrEmpty(model.LEFT_DNHML) &&
                    ValueIsNotAllowed("LEFT_DNHML", dnController.GetContactLensOrderTypes(model.LEFT_DNHML).Any()))
                    return false;

                if (!string.IsNullOrEmpty(model.RIGHT_DNHML) &&
                    ValueIsNotAllowed("RIGHT_DNHML", dnController.GetContactLensOrderTypes(model.RIGHT_DNHML).Any()))
                    return false;

                if (!string.IsNullOrEmpty(model.LEFT_MONO_DN) &&
                    ValueIsNotAllowed("LEFT_MONO_DN", dnController.GetContactLensMono(model.LEFT_MONO_DN).Any()))
                    return false;

                if (!string.IsNullOrEmpty(model.RIGHT_MONO_DN) &&
                    ValueIsNotAllowed("RIGHT_MONO_DN", dnController.GetContactLensMono(model.RIGHT_MONO_DN).Any()))
                    return false;

            }

            #endregion

            #endregion

            return true;
        }

        #endregion

        #region Copying Methods

        /// <summary>
        /// Transfers the main fields and sets the default fields for inserting only
        /// </summary>
        /// <param name="contactLensRxModel">Contact Lens Rx that has already been validated</param>
        /// <param name="contactRx">DB object</param>
        private void Transfer(ContactLensRxModel contactLensRxModel, CONTACT_RX contactRx)
        {
            #region Editable fields

            // This is an insert, so the added-by date and user are stamped while the edited fields
            // are explicitly cleared.
            contactRx.DATE_ADDED = GetLanlazoAddEditDate();
            contactRx.USER_ADDED = Username;
            contactRx.USER_EDITED = null;
            contactRx.DATE_EDITED = null;

            contactRx.BRANCH_IDENTIFIER = contactLensRxModel.BRANCH_IDENTIFIER;
            contactRx.COMMENT = contactLensRxModel.COMMENT;
            contactRx.EXPIRY_DATE = contactLensRxModel.EXPIRY_DATE;
              
            // Left-eye values are copied unless the prescription is right-eye only. For a
            // right-only Rx, any left values in the request are dropped and the entity keeps its
            // defaults. The left barcode is stored in LEFT_LENSCODE.
            if (!contactLensRxModel.RIGHT_EYE_ONLY)
            {
                contactRx.LEFT_ADD = contactLensRxModel.LEFT_ADD;
                contactRx.LEFT_AXIS = contactLensRxModel.LEFT_AXIS;
                contactRx.LEFT_BASE_CURVE_1 = contactLensRxModel.LEFT_BASE_CURVE_1;
                contactRx.LEFT_BASE_CURVE_2 = contactLensRxModel.LEFT_BASE_CURVE_2;
                contactRx.LEFT_BASE_CURVE_3 = contactLensRxModel.LEFT_BASE_CURVE_3;
                contactRx.LEFT_CYL = contactLensRxModel.LEFT_CYL;
                contactRx.LEFT_DIAMETER_1 = contactLensRxModel.LEFT_DIAMETER_1;
                contactRx.LEFT_DIAMETER_2 = contactLensRxModel.LEFT_DIAMETER_2;
                contactRx.LEFT_DIAMETER_3 = contactLensRxModel.LEFT_DIAMETER_3;
                contactRx.LEFT_DNHML = contactLensRxModel.LEFT_DNHML;
                contactRx.LEFT_LENSCODE = contactLensRxModel.LEFT_LENS_BARCODE;
                contactRx.LEFT_LENS_DESCRIPTION = contactLensRxModel.LEFT_LENS_DESCRIPTION;
                contactRx.LEFT_MONO_DN = contactLensRxModel.LEFT_MONO_DN;
                contactRx.LEFT_OPTIC_SIZE = contactLensRxModel.LEFT_OPTIC_SIZE;
                contactRx.LEFT_SPHERE = contactLensRxModel.LEFT_SPHERE;
                contactRx.LEFT_SPHERE2 = contactLensRxModel.LEFT_SPHERE2;
            }

            // LEFT_EYE, RIGHT_EYE, TRIAL_ONLY, the discount amount and the upload-suppress flag
            // are fixed on insert, whatever the model contains.
            contactRx.LEFT_EYE = false;
            contactRx.LEFT_EYE_ONLY = contactLensRxModel.LEFT_EYE_ONLY;
            contactRx.NEXTCONTACTS_DISCOUNT_AMOUNT = 0;
            contactRx.NEXTCONTACTS_SUPPRESS_UPLOAD = false;
            contactRx.PATIENTID = contactLensRxModel.PATIENT_ID;
            contactRx.PRACTICE_COMMENT = contactLensRxModel.PRACTICE_COMMENT;

            // Mirrors the left-eye block: right-eye values are skipped only when the prescription
            // is left-eye only.
            if (!contactLensRxModel.LEFT_EYE_ONLY)
            {
                contactRx.RIGHT_ADD = contactLensRxModel.RIGHT_ADD;
                contactRx.RIGHT_AXIS = contactLensRxModel.RIGHT_AXIS;
                contactRx.RIGHT_BASE_CURVE_1 = contactLensRxModel.RIGHT_BASE_CURVE_1;
                contactRx.RIGHT_BASE_CURVE_2 = contactLensRxModel.RIGHT_BASE_CURVE_2;
                contactRx.RIGHT_BASE_CURVE_3 = contactLensRxModel.RIGHT_BASE_CURVE_3;
                contactRx.RIGHT_CYL = contactLensRxModel.RIGHT_CYL;
                contactRx.RIGHT_DIAMETER_1 = contactLensRxModel.RIGHT_DIAMETER_1;
                contactRx.RIGHT_DIAMETER_2 = contactLensRxModel.RIGHT_DIAMETER_2;
                contactRx.RIGHT_DIAMETER_3 = contactLensRxModel.RIGHT_DIAMETER_3;
                contactRx.RIGHT_DNHML = contactLensRxModel.RIGHT_DNHML;
                contactRx.RIGHT_LENSCODE = contactLensRxModel.RIGHT_LENS_BARCODE;
                contactRx.RIGHT_LENS_DESCRIPTION = contactLensRxModel.RIGHT_LENS_DESCRIPTION;
                contactRx.RIGHT_MONO_DN = contactLensRxModel.RIGHT_MONO_DN;
                contactRx.RIGHT_OPTIC_SIZE = contactLensRxModel.RIGHT_OPTIC_SIZE;
                contactRx.RIGHT_SPHERE = contactLensRxModel.RIGHT_SPHERE;
                contactRx.RIGHT_SPHERE2 = contactLensRxModel.RIGHT_SPHERE2;
            }

            contactRx.RIGHT_EYE = false;
            contactRx.RIGHT_EYE_ONLY = contactLensRxModel.RIGHT_EYE_ONLY;
            contactRx.RXDATE = contactLensRxModel.RXDATE;
            contactRx.TRIAL_ONLY = false;
            // The optometrist is stored by its IDENTIFIER rather than the ID the request sent. If
            // Transfer ran without a successful ModelIsValid, Optometrist would be null and this
            // line would throw.
            contactRx.USER_IDENTIFIER = Optometrist.IDENTIFIER;

            #endregion
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Checks if a Contact Lens Rx exists
        /// </summary>
        /// <param name="key">Contact Lens Rx ID</param>
        /// <returns><see langword="true"/> when the record exists, <see langword="false"/> otherwise</returns>
        internal override bool ResourceExists(long key)
        {
            // Existence is decided by matching the primary ID only.
            return db.CONTACT_RX.Any(e => e.ID.Equals(key));
        }

        /// <summary>
        /// Returns the Contact Lens Rx ID
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        internal override long GetRecordId(object record)
        {
            // The record must be a CONTACT_RX; any other type throws InvalidCastException at this
            // cast.
            return ((CONTACT_RX)record).ID;
        }

        #endregion
    }
}
