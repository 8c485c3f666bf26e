/*
 * Creates, fully updates and partially updates links between a patient and a patient category. All
 * three verbs go through ProcessRequest, which authenticates, validates, copies values onto the
 * entity and saves through the base class. The client names a category by its ID, but the link row
 * stores the category's IDENTIFIER, so validation looks the category up by ID and Transform maps a
 * stored IDENTIFIER back to an ID. The category field carries the looked-up category from
 * ModelIsValidAsync to Transfer, so validation must run before every Transfer call.
 */
using Common.Utils.Http;
using Microsoft.AspNet.OData;
using SolneLia.Models;
using System;
using SolneLia.Utils;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Data.Entity;
using System.Linq;

namespace SolneLia.Controllers
{
    public class PatientCategoryLinkController : BaseODataController
    {
        /// <summary>
        /// Set by ModelIsValidAsync and read by the duplicate check and by Transfer; it stays null
        /// until validation has run, and Transfer dereferences it.
        /// </summary>
        private PATIENT_CATEGORIES category = null;

        public async Task<IHttpActionResult> Post(PatientCategoryLinkModel model)
        {
            return await ProcessRequest(0, null, model, HttpMethodType.POST).ConfigureAwait(false);
        }

        public async Task<IHttpActionResult> Put([FromODataUri] long key, Delta<PatientCategoryLinkModel> delta)
        {
            return await ProcessRequest(key, delta, null, HttpMethodType.PUT).ConfigureAwait(false);
        }

        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] long key, Delta<PatientCategoryLinkModel> delta)
        {
            return await ProcessRequest(key, delta, null, HttpMethodType.PATCH).ConfigureAwait(false);
        }

        private async Task<IHttpActionResult> ProcessRequest(long key, Delta<PatientCategoryLinkModel> delta, PatientCategoryLinkModel model, HttpMethodType method)
        {
            AuthenticateUser(ApiResource.PatientCategoriesLink, method);
            // POST adds this new instance, while PUT and PATCH replace it with the tracked row
            // loaded by key.
            PATIENT_CATEGORIES_LINK patientCategoryLink = new PATIENT_CATEGORIES_LINK();

            switch (method)
            {
                case HttpMethodType.POST:
                    if (RequestIsInvalid(model)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                    if (!await ModelIsValidAsync(model, null, 0).ConfigureAwait(false)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                    Transfer(model, patientCategoryLink, method);
                    db.PATIENT_CATEGORIES_LINK.Add(patientCategoryLink);
                    break;
                case HttpMethodType.PUT:
                case HttpMethodType.PATCH:
                    if (RequestIsInvalid(delta)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                    db.Configuration.LazyLoadingEnabled = true;

                    await CheckRecordIsLockedAsync("PATIENT_CATEGORIES_LINK", key).ConfigureAwait(false);
                    patientCategoryLink = await db.PATIENT_CATEGORIES_LINK.FindAsync(key).ConfigureAwait(false);
                    if (patientCategoryLink == null) return NotFound();

                    // The stored link is turned into a model so the delta is applied over current
                    // values and the merged result is validated as a whole.
                    model = Transform(patientCategoryLink);

                    // Put writes every property and resets the ones the client did not send, while
                    // Patch writes only the sent ones; either way model now holds the merged
                    // values.
                    if (method == HttpMethodType.PUT) delta.Put(model);
                    else delta.Patch(model);
                    // Passing key lets the duplicate check ignore the row being edited, so saving
                    // a link with unchanged values is not reported as a duplicate.
                    if (!await ModelIsValidAsync(model, delta?.GetChangedPropertyNames(), key).ConfigureAwait(false)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                    Transfer(model, patientCategoryLink, method);
                    break;
            }

            // For POST the key is 0, because Post passes 0.
            return await SaveChangesAsync(key, patientCategoryLink, method).ConfigureAwait(false);
        }

        private async Task<bool> ModelIsValidAsync(PatientCategoryLinkModel model, IEnumerable<string> changedPropertyNames, long key)
        {
            // Checks run in order and stop at the first failure, which leaves the reason in error
            // for the caller's exception; the duplicate branch below sets error itself.
            if (RequestIsInvalid(model)) return false;
            if (ValueIsMissing("PATIENT_ID", model.PATIENT_ID.ToString(), changedPropertyNames)) return false;
            if (ValueIsNotFound("PATIENT_ID", db.PATIENTs.Any(p => p.ID.Equals(model.PATIENT_ID)), changedPropertyNames)) return false;
            if (ValueIsMissing("PATIENT_CATEGORY_ID", model.PATIENT_CATEGORY_ID, changedPropertyNames)) return false;
            // FindAsync looks up by primary key, and the result is kept in the category field for
            // the duplicate check and for Transfer.
            category = await db.PATIENT_CATEGORIES.FindAsync(model.PATIENT_CATEGORY_ID).ConfigureAwait(false);
            if (ValueIsNotFound("PATIENT_CATEGORY_ID", category != null, changedPropertyNames)) return false;
            // Duplicate check compares by category IDENTIFIER, and a null PATIENT_ID counts as 0.
            // On update the record being edited (key) is not counted.
            if (db.PATIENT_CATEGORIES_LINK.Any(pcl => (pcl.PATIENT_ID ?? 0).Equals(model.PATIENT_ID) && pcl.IDENTIFIER.Equals(category.IDENTIFIER) && pcl.ID != key))
            {
                error = new ErrorMessageLocal() { Code = "885", Message = $"The Patient is already linked to the Patient Category" };
                return false;
            }

            return true;
        }

        private PatientCategoryLinkModel Transform(PATIENT_CATEGORIES_LINK patientCategoryLink)
        {
            var patientCategoryLinkModel = new PatientCategoryLinkModel();

            // Maps the stored IDENTIFIER back to a category ID. If no category has that
            // IDENTIFIER, the ID becomes 0, so an update that sends no new PATIENT_CATEGORY_ID
            // validates against category 0.
            patientCategoryLinkModel.PATIENT_CATEGORY_ID = db.PATIENT_CATEGORIES.FirstOrDefault(pc => pc.IDENTIFIER == patientCategoryLink.IDENTIFIER)?.ID ?? 0;
            // A null stored PATIENT_ID becomes 0.
            patientCategoryLinkModel.PATIENT_ID = patientCategoryLink.PATIENT_ID.GetValueOrDefault();

            return patientCategoryLinkModel;
        }

        private void Transfer(PatientCategoryLinkModel patientCategoryLinkModel, PATIENT_CATEGORIES_LINK patientCategoryLink, HttpMethodType method)
        {
            // POST stamps the added fields and clears the edited ones, while PUT and PATCH stamp
            // only the edited fields and keep the original added values.
            if (method.Equals(HttpMethodType.POST))
            {
                patientCategoryLink.DATE_ADDED = GetLanlazoAddEditDate();
                patientCategoryLink.USER_ADDED = Username;
                patientCategoryLink.USER_EDITED = null;
                patientCategoryLink.DATE_EDITED = null;
            }
            else 
            { 
                patientCategoryLink.DATE_EDITED = GetLanlazoAddEditDate();
                patientCategoryLink.USER_EDITED = Username;
            }

            patientCategoryLink.PATIENT_ID = patientCategoryLinkModel.PATIENT_ID;
            // Stores the category's IDENTIFIER, not its ID, using the category found during
            // validation.
            patientCategoryLink.IDENTIFIER = category.IDENTIFIER;
        }

        internal override bool ResourceExists(long key)
        {
            return db.PATIENT_CATEGORIES_LINK.Any(e => e.ID == key);
        }

        internal override long GetRecordId(object record)
        {
            return ((PATIENT_CATEGORIES_LINK)record).ID;
        }
    }
}
