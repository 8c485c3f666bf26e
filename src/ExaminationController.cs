/*
 * Handles create and update requests for examination records over OData. POST validates the
 * incoming model, fills a new entity through Transfer and inserts it together with a linked
 * EXAMINATION_CLENS row inside one database transaction. PUT and PATCH load the stored record,
 * turn it into a model with Transform, apply the request's delta to that model and copy the result
 * back with Transfer before SaveChangesAsync is called. The shared error field carries the code
 * and message that a failed check or save leaves behind for the response.
 */
using System;
using System.Data.Entity;
using System.Web.Http;
using Microsoft.OData.Edm;
using System.Net;
using SolneLia.Models;
using Common.ErrorHandling;
using Microsoft.AspNet.OData;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using Common.Utils.Http;
using System.Globalization;
using System.Threading.Tasks;
using SolneLia.Utils;
using Common.Enums;

namespace SolneLia.Controllers
{
    public class ExaminationController : BaseODataController
    {
        public async Task<IHttpActionResult> Post(ExaminationModel model)
        {
            return await ProcessRequest(0, null, model, HttpMethodType.POST).ConfigureAwait(false);
        }

        public async Task<IHttpActionResult> Put([FromODataUri] long key, Delta<ExaminationModel> delta)
        {
            return await ProcessRequest(key, delta, null, HttpMethodType.PUT).ConfigureAwait(false);
        }

        /// <summary>
        /// The attribute sends MERGE requests down the same path as PATCH.
        /// </summary>
        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] long key, Delta<ExaminationModel> delta)
        {
            return await ProcessRequest(key, delta, null, HttpMethodType.PATCH).ConfigureAwait(false);
        }

        private async Task<IHttpActionResult> ProcessRequest(
            long                       key,
            Delta<ExaminationModel>    delta,
            ExaminationModel           model,
            HttpMethodType             method)
        {
            AuthenticateUser(ApiResource.Examinations, method);

            EXAMINATION examination = new EXAMINATION();
            switch (method)
            {
                case HttpMethodType.POST:
                    // Both validation failures throw a 400 built from the shared error field's
                    // code and message. The first failed check stops the request.
                    if (RequestIsInvalid(model))
                        throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    if (!ModelIsValid(model, null))
                        throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    // Both inserts share one transaction, so a failure in the second save also
                    // rolls back the examination saved by the first.
                    using (var dbTransaction = db.Database.BeginTransaction())
                    {
                        try
                        {
                            Transfer(model, examination, method);
                            db.EXAMINATIONs.Add(examination);
                            // EXAM_ID on the next row is read from examination.ID after this save,
                            // so the two saves have to run in this order.
                            await db.SaveChangesAsync().ConfigureAwait(false);

                            var examinationCLens = new EXAMINATION_CLENS { DATE_ADDED = GetLanlazoAddEditDate(), USER_ADDED = Username, EXAM_ID = examination.ID };
                            db.EXAMINATION_CLENS.Add(examinationCLens);
                            await db.SaveChangesAsync().ConfigureAwait(false);

                            dbTransaction.Commit();
                        }
                        catch (DbUpdateConcurrencyException ex)
                        {
                            // On a POST the key is always 0 and no stored record is missing, so
                            // the save error is reported.
                            if (!key.Equals(0) && !ResourceExists(key))
                                return NotFound();

                            error = ErrorGeneratorLocal.AppendDbSaveException(ex);
                            dbTransaction.Rollback();
                        }
                        catch (DbEntityValidationException ex)
                        {
                            error = ErrorGeneratorLocal.AppendDbValidationException(ex);
                            dbTransaction.Rollback();
                        }
                        catch (Exception ex)
                        {
                            // Every handler records the exception in error and rolls back without
                            // rethrowing. Control therefore falls through to GetActionResult below
                            // even after a failed save.
                            error = ErrorGeneratorLocal.AppendDbSaveException(ex);
                            dbTransaction.Rollback();
                        }
                    }

                    // POST returns here and never reaches the SaveChangesAsync call at the end of
                    // the method, because its rows are already saved.
                    return GetActionResult(examination.ID, method);

                case HttpMethodType.PUT:
                case HttpMethodType.PATCH:
                    if (RequestIsInvalid(delta))
                        throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    // FindAsync looks the record up by primary key. A missing record gives 404
                    // before the lock and finalised checks run.
                    examination = await db.EXAMINATIONs.FindAsync(key).ConfigureAwait(false);
                    if (examination == null)
                    {
                        return NotFound();
                    }

                    await CheckRecordIsLockedAsync(nameof(EXAMINATION), key).ConfigureAwait(false);

                    // A null FINALISED counts as not finalised. A finalised examination rejects
                    // every PUT and PATCH with code 880.
                    if (examination.FINALISED.GetValueOrDefault())
                        throw ODataErrorException(HttpStatusCode.BadRequest, "880", "Examination is Finalised");

                    model = Transform(examination);

                    // The delta is applied to a model built from the stored values. Delta.Put
                    // resets properties the request leaves out to their defaults, so omitted
                    // detail notes become null and Transfer then writes those nulls. Delta.Patch
                    // leaves omitted properties at their stored values.
                    if (method == HttpMethodType.PUT)
                        delta.Put(model);
                    else
                        delta.Patch(model);

                    // On update, Transfer copies only the edit stamp and the DETAILS fields.
                    // Branch, patient, optometrist, date and time on the entity stay as stored,
                    // whatever the delta held.
                    Transfer(model, examination, method);
                    break;
            }

            return await SaveChangesAsync(key, examination, method).ConfigureAwait(false);
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so one problem is reported
        /// per request. IDs must also match a row: the optometrist must be a user whose USER_TYPE
        /// is Optometrist, and the branch is matched by IDENTIFIER. ProcessRequest passes null for
        /// changedPropertyNames.
        /// </summary>
        private bool ModelIsValid(ExaminationModel model, IEnumerable<string> changedPropertyNames)
        {
            if (ValueIsMissing(nameof(ExaminationModel.OPTOMETRIST_ID), model.OPTOMETRIST_ID, changedPropertyNames)) return false;
            else if (ValueIsNotFound(nameof(ExaminationModel.OPTOMETRIST_ID), db.USERS.Any(u => u.ID.Equals(model.OPTOMETRIST_ID) && u.USER_TYPE.Equals((long)UserType.Optometrist)), changedPropertyNames)) return false;
            else if (ValueIsMissing(nameof(ExaminationModel.BRANCH_IDENTIFIER), model.BRANCH_IDENTIFIER, changedPropertyNames)) return false;
            else if (ValueIsNotFound(nameof(ExaminationModel.BRANCH_IDENTIFIER), db.BRANCHes.Any(b => b.IDENTIFIER.Equals(model.BRANCH_IDENTIFIER)), changedPropertyNames)) return false;
            else if (ValueIsMissing(nameof(ExaminationModel.PATIENT_ID), model.PATIENT_ID, changedPropertyNames)) return false;
            else if (ValueIsNotFound(nameof(ExaminationModel.PATIENT_ID), db.PATIENTs.Any(p => p.ID.Equals(model.PATIENT_ID)), changedPropertyNames)) return false;
            else if (ValueIsMissing(nameof(ExaminationModel.EXAM_DATE), model.EXAM_DATE?.ToString(), changedPropertyNames)) return false;
            else if (ValueIsMissing(nameof(ExaminationModel.EXAM_TIME), model.EXAM_TIME, changedPropertyNames)) return false;
            else if (!DateTime.TryParseExact(model.EXAM_TIME, "hh:mm tt", new CultureInfo("en-AU"), DateTimeStyles.None, out _))
            {
                // Reached when EXAM_TIME does not parse with the 12-hour pattern "hh:mm tt" under
                // en-AU rules. For example, "14:30" fails. The parsed value is discarded, and the
                // string is stored as sent.
                error = ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsNotAllowed(nameof(ExaminationModel.EXAM_TIME), null));
                return false;
            }

            return true;
        }

        /// <summary>
        /// The stored EXAM_DATE must be non-null, because .Value is read. The optometrist is found
        /// by matching USER_IDENTIFIER back to a user, giving 0 when no user matches. A null
        /// PATIENT_ID becomes -1.
        /// </summary>
        private ExaminationModel Transform(EXAMINATION examination)
        {
            return new ExaminationModel()
            {
                BRANCH_IDENTIFIER = examination.BRANCH_IDENTIFIER,
                DETAILS = new ExaminationDetails()
                {
                    ADVICE_MANAGEMENT_NOTE = examination.ADVICE_MANAGEMENT_NOTE,
                    COMPLAINT_NOTE = examination.COMPLAINT_NOTE,
                    COMPLETED = examination.COMPLETED,
                    GENERAL_HEALTH_NOTE = examination.GENERAL_HEALTH_NOTE,
                    PAST_OCULAR_HISTORY_NOTE = examination.PAST_OCULAR_HISTORY_NOTE,
                    FAMILY_OCULAR_HISTORY_NOTE = examination.FAMILY_OCULAR_HISTORY_NOTE
                },
                EXAM_DATE = new Date(examination.EXAM_DATE.Value.Year, examination.EXAM_DATE.Value.Month, examination.EXAM_DATE.Value.Day),
                EXAM_TIME = examination.EXAM_TIME,
                OPTOMETRIST_ID = (int?)(db.USERS.FirstOrDefault(u => u.IDENTIFIER.Equals(examination.USER_IDENTIFIER))?.ID) ?? 0,
                PATIENT_ID = examination.PATIENT_ID ?? -1
            };
        }

        /// <summary>
        /// For POST, this sets the added stamp, a fixed description with ID 1 and false for every
        /// flag, then copies date, time, patient, branch and optometrist from the model. PUT and
        /// PATCH only stamp the edit date and user.
        /// </summary>
        private void Transfer(
            ExaminationModel    model,
            EXAMINATION         examination,
            HttpMethodType      method)
        {
            if (method.Equals(HttpMethodType.POST))
            {
                examination.DATE_ADDED = GetLanlazoAddEditDate();
                examination.USER_ADDED = Username;
                examination.USER_EDITED = null;
                examination.DATE_EDITED = null;
                examination.EXAM_DESCRIPTION = "Comprehensive Examination";
                examination.EXAM_DESCRIPTION_ID = 1;
                examination.FINALISED = false;
                examination.RECALL_DONE = false;
                examination.REFERRAL_DONE = false;
                // Only the calendar day is kept, so the stored EXAM_DATE has a midnight time part.
                // The time of day is kept separately in EXAM_TIME.
                examination.EXAM_DATE = new DateTime(model.EXAM_DATE.Value.Year, model.EXAM_DATE.Value.Month, model.EXAM_DATE.Value.Day);
                examination.EXAM_TIME = model.EXAM_TIME;
                examination.PATIENT_ID = model.PATIENT_ID;
                examination.BRANCH_IDENTIFIER = model.BRANCH_IDENTIFIER;
                // Maps the optometrist ID to that user's IDENTIFIER. It relies on ModelIsValid
                // having already confirmed the user exists; otherwise FirstOrDefault gives null
                // and reading IDENTIFIER throws.
                examination.USER_IDENTIFIER = db.USERS.FirstOrDefault(u => u.ID.Equals(model.OPTOMETRIST_ID)).IDENTIFIER;
                examination.DRIVES_WITH_RX = false;
                examination.DRIVES_WITHOUT_RX = false;
                examination.DOES_NOT_DRIVE = false;
                examination.PERRLA = false;
                examination.NO_RAPD = false;
                examination.RETINAL_IMAGE_TAKEN = false;
                examination.DILATED_FUNDUS_INFORMED_CONSENT = false;
                examination.FUSIONAL_RESERVES_AIDED = false;
                examination.FUSIONAL_RESERVES_UNAIDED = false;
                examination.ExamWRITER = false;
            }
            else
            {
                examination.DATE_EDITED = GetLanlazoAddEditDate();
                examination.USER_EDITED = Username;
            }

            // With no DETAILS object, no note or COMPLETED value changes, whatever the verb.
            if (model.DETAILS != null)
            {
                // PATCH copies only non-null values, so a PATCH cannot clear a note back to null.
                // PUT and POST copy every detail field, nulls included.
                if (method.Equals(HttpMethodType.PATCH))
                {
                    if (model.DETAILS.ADVICE_MANAGEMENT_NOTE != null) examination.ADVICE_MANAGEMENT_NOTE = model.DETAILS.ADVICE_MANAGEMENT_NOTE;
                    if (model.DETAILS.COMPLAINT_NOTE != null) examination.COMPLAINT_NOTE = model.DETAILS.COMPLAINT_NOTE;
                    if (model.DETAILS.COMPLETED.HasValue) examination.COMPLETED = model.DETAILS.COMPLETED;
                    if (model.DETAILS.GENERAL_HEALTH_NOTE != null) examination.GENERAL_HEALTH_NOTE = model.DETAILS.GENERAL_HEALTH_NOTE;
                    if (model.DETAILS.PAST_OCULAR_HISTORY_NOTE != null) examination.PAST_OCULAR_HISTORY_NOTE = model.DETAILS.PAST_OCULAR_HISTORY_NOTE;
                    if (model.DETAILS.FAMILY_OCULAR_HISTORY_NOTE != null) examination.FAMILY_OCULAR_HISTORY_NOTE = model.DETAILS.FAMILY_OCULAR_HISTORY_NOTE;
                }
                else
                {
                    examination.ADVICE_MANAGEMENT_NOTE = model.DETAILS.ADVICE_MANAGEMENT_NOTE;
                    examination.COMPLAINT_NOTE = model.DETAILS.COMPLAINT_NOTE;
                    examination.COMPLETED = model.DETAILS.COMPLETED;
                    examination.GENERAL_HEALTH_NOTE = model.DETAILS.GENERAL_HEALTH_NOTE;
                    examination.PAST_OCULAR_HISTORY_NOTE = model.DETAILS.PAST_OCULAR_HISTORY_NOTE;
                    examination.FAMILY_OCULAR_HISTORY_NOTE = model.DETAILS.FAMILY_OCULAR_HISTORY_NOTE;
                }
            }
        }

        /// <summary>
        /// Called from the concurrency handler in ProcessRequest. It checks the ID with a query
        /// instead of loading the entity.
        /// </summary>
        internal override bool ResourceExists(long key)
        {
            return db.EXAMINATIONs.Any(e => e.ID == key);
        }

        /// <summary>
        /// The record must be an EXAMINATION, or the cast throws InvalidCastException.
        /// </summary>
        internal override long GetRecordId(object record)
        {
            return ((EXAMINATION)record).ID;
        }
    }
}
