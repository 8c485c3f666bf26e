/*
 * Handles a PUT that marks one patient recall as sent and then schedules the patient's next
 * pending recall. The stored row is copied into a three-field model, the request's delta is
 * applied over it, and the result is validated against the row's stored due and sent dates. Only
 * after validation are the model values copied back onto the tracked entity. The follow-up recall
 * is then given a due date, and both changes go through the shared save call.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Web.Http;
using System.Net;
using Microsoft.AspNet.OData;
using SolneLia.Models;
using SolneLia.Utils;
using Common.Utils.Http;

namespace SolneLia.Controllers
{
    public class PatientRecallController : BaseODataController
    {
        public async Task<IHttpActionResult> Put([FromODataUri]long key, Delta<PatientRecallModel> delta)
        {
            AuthenticateUser(ApiResource.PatientRecalls, HttpMethodType.PUT);

            // When the delta is rejected, the error thrown here is read from the shared error
            // field.
            if (RequestIsInvalid(delta))
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
            
            var patientRecall = await db.PATIENT_RECALLS.FindAsync(key).ConfigureAwait(false);

            if (patientRecall is null)
            {
                return NotFound();
            }

            // The lock check runs only after the row is known to exist, so a missing key gives 404
            // rather than a lock error.
            await CheckRecordIsLockedAsync("PATIENT_RECALLS", key).ConfigureAwait(false);

            // The model holds only DATE_RUN, DATE_SENT and SENT_VIA, so a PUT can touch no other
            // column of the recall.
            var model = Transform(patientRecall);

            // Delta.Put overwrites the whole model, and any of the three fields the request leaves
            // out is reset to null, so a PUT must supply all of them to pass validation.
            delta.Put(model);

            // Dates are taken from the stored row, not the model, so the sent check sees whether
            // the recall was already sent before this request.
            if (!ModelIsValid(model, null, patientRecall.DATE_DUE, patientRecall.DATE_SENT))
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            Transfer(model, patientRecall);

            UpdateNextRecall(patientRecall);

            return await SaveChangesAsync(key, patientRecall, HttpMethodType.PUT).ConfigureAwait(false);
        }

        bool ModelIsValid(PatientRecallModel model,
                          System.Collections.Generic.IEnumerable<string> changedPropertyNames,
                          Nullable<DateTime> dateDue,
                          Nullable<DateTime> dateSent)
        {
            if (ValueIsMissing(nameof(model.DATE_RUN), model.DATE_RUN?.ToString(), changedPropertyNames))
            {
                return false;
            }
           
            // A recall whose stored DATE_SENT is set is final and cannot be sent again.
            if (dateSent.HasValue)
            {
                error = new ErrorMessageLocal
                        {
                            Code = "830",
                            Message = "Recall has already been sent!"
                        };

                return false;
            }
            
            if (!dateDue.HasValue)
            {
                error = new ErrorMessageLocal
                        {
                            Code = "831",
                            Message = "Recall must have a DATE_DUE"
                        };

                return false;
            }

            // Relies on the DATE_RUN check above having rejected a null value; a run date equal to
            // the due date is accepted.
            if (model.DATE_RUN.Value < dateDue.Value)
            {
                error = new ErrorMessageLocal
                        {
                            Code = "832",
                            Message = "DATE_RUN must be greater or equal to recall DATE_DUE"
                        };

                return false;
            }

            if (ValueIsMissing(nameof(model.DATE_SENT), model.DATE_SENT?.ToString(), changedPropertyNames)
                || ValueIsMissing(nameof(model.SENT_VIA), model.SENT_VIA, changedPropertyNames))
            {
                return false;
            }

            // SENT_VIA is accepted only if a contact method looked up under that code has
            // IS_RECALLINT set; no match at all also fails.
            using (var contactMethodsController = new StaticReferenceCodeController())
            {
                var validContactMethod = contactMethodsController.GetContactMethods(model.SENT_VIA).Any(s => s.IS_RECALLINT);

                if (ValueIsNotAllowed(nameof(model.SENT_VIA), validContactMethod, changedPropertyNames))
                {
                    return false;
                }
            }

            return true;
        }

        static PatientRecallModel Transform(PATIENT_RECALLS patientRecall) => new PatientRecallModel
                                                                              {
                                                                                  DATE_RUN = patientRecall.DATE_RUN,
                                                                                  DATE_SENT = patientRecall.DATE_SENT,
                                                                                  SENT_VIA = patientRecall.SENT_VIA
                                                                              };

        void Transfer(PatientRecallModel patientRecallModel, PATIENT_RECALLS patientRecall)
        {
            patientRecall.DATE_EDITED = GetLanlazoAddEditDate();
            patientRecall.USER_EDITED = Username;
            // Only the date part is kept, so any time of day sent by the client is dropped.
            patientRecall.DATE_RUN = patientRecallModel.DATE_RUN.Value.Date;
            patientRecall.DATE_SENT = patientRecallModel.DATE_SENT.Value.Date;
            patientRecall.SENT_VIA = patientRecallModel.SENT_VIA;
        }

        /// <summary>
        /// Picks the lowest-ID "Subsequent" recall of the same patient that has no due date yet.
        /// For example, with NOMONTHS 6 it becomes due six months after this recall's run date, and
        /// a null NOMONTHS makes it due on the run date itself. It must run after Transfer, since
        /// it reads the new DATE_RUN.
        /// </summary>
        void UpdateNextRecall(PATIENT_RECALLS recall)
        {
            var nextPatientRecall = db.PATIENT_RECALLS.Where(r => r.PATIENTID == recall.PATIENTID && r.RECALL_TYPE.Equals("Subsequent") && !r.DATE_DUE.HasValue)
                                                      .OrderBy(r => r.ID)
                                                      .FirstOrDefault();

            if (nextPatientRecall != null)
            {
                nextPatientRecall.DATE_DUE = recall.DATE_RUN.Value.AddMonths((int)nextPatientRecall.NOMONTHS.GetValueOrDefault());
            }
        }

        /// <summary>
        /// Lets the base controller check by ID whether a recall row exists.
        /// </summary>
        internal override bool ResourceExists(long key) => db.PATIENT_RECALLS.Any(e => e.ID == key);

        internal override long GetRecordId(object record) => ((PATIENT_RECALLS)record).ID;
    }
}
