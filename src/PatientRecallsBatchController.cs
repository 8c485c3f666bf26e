/*
 * Applies a batch of recall-sent updates. Post looks up each recall by ID, checks it with
 * ModelIsValid and, when it passes, stamps the run and sent details and sets the due date of the
 * patient's next open "Subsequent" recall. Failures are collected per item, each tagged with its
 * ID, from the shared error field that the checks fill in. SaveChangesAsync then writes to the
 * database only if no item failed, so one bad item blocks the whole batch.
 */
using Common.Utils.Http;
using SolneLia.Models;
using SolneLia.Utils;
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;

namespace SolneLia.Controllers
{
    public class PatientRecallsBatchController : BaseODataController
    {
        public async Task<IHttpActionResult> Post(PatientRecallsBatchModel batch)
        {
            AuthenticateUser(ApiResource.PatientRecalls, HttpMethodType.POST);
            // The whole batch is rejected up front, using the code and message held in the shared
            // error field.
            if (RequestIsInvalid(batch))
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            var errors = new List<ErrorMessageLocal>();
            foreach (var patientRecallModel in batch.PATIENT_RECALLS)
            {
                // Each item costs one lookup by primary key. Missing IDs become per-item errors
                // instead of stopping the loop.
                var patientRecall = await db.PATIENT_RECALLS.FindAsync(patientRecallModel.ID)
                                                            .ConfigureAwait(false);
                if (patientRecall == null)
                {
                    error = ErrorGeneratorLocal.GetErrorFromBase(
                        Common.ErrorHandling.ErrorGenerator.ValueIsNotFound("ID", patientRecallModel.ID)
                    );
                    error.ID = patientRecallModel.ID;
                    errors.Add(error);
                }
                else
                {
                    await CheckRecordIsLockedAsync("PATIENT_RECALLS", patientRecallModel.ID)
                     .ConfigureAwait(false);

                    // On failure, ModelIsValid leaves its reason in the shared error field, which
                    // is then tagged with this item's ID.
                    if (ModelIsValid(patientRecallModel, patientRecall))
                    {
                        patientRecall.DATE_EDITED = GetLanlazoAddEditDate();
                        patientRecall.USER_EDITED = Username;

                        // The time of day is dropped so that only calendar dates are stored.
                        patientRecall.DATE_RUN = patientRecallModel.DATE_RUN.Value.Date;
                        patientRecall.DATE_SENT = patientRecallModel.DATE_SENT.Value.Date;

                        patientRecall.SENT_VIA = patientRecallModel.SENT_VIA;

                        // This must run after DATE_RUN is assigned, because the next recall's due
                        // date is computed from it.
                        UpdateNextRecall(patientRecall);
                    }
                    else
                    {
                        // The error object reused here is whichever one the failing check left in
                        // the field.
                        error.ID = patientRecallModel.ID;
                        errors.Add(error);
                    }
                }
            }

            // Pending changes for items that passed are saved only when the error list is empty.
            return await SaveChangesAsync(errors)
                        .ConfigureAwait(false);
        }

        private bool ModelIsValid(PatientRecallInfo model, PATIENT_RECALLS recall)
        {
            if (RequestIsInvalid(model))
                return false;

            // The order of the checks sets which code is reported: an already-sent recall gives
            // 830 even if it also lacks DATE_DUE.
            if (recall.DATE_SENT != null)
            {
                error = new ErrorMessageLocal
                {
                    ID = model.ID,
                    Code = "830",
                    Message = "Recall has already been sent!"
                };
                return false;
            }
            else if (recall.DATE_DUE == null)
            {
                error = new ErrorMessageLocal
                {
                    ID = model.ID,
                    Code = "831",
                    Message = "Recall must have a DATE_DUE!"
                };
                return false;
            }
            else if (model.DATE_RUN.Value < recall.DATE_DUE.Value)
            {
                error = new ErrorMessageLocal
                {
                    ID = model.ID,
                    Code = "832",
                    Message = "DATE_RUN must be greater or equal to recall DATE_DUE!"
                };
                return false;
            }

            if (ValueIsMissing("DATE_SENT", model.DATE_SENT?.ToString())) return false;
            if (ValueIsMissing("SENT_VIA", model.SENT_VIA)) return false;

            using (StaticReferenceCodeController staticReferenceController = new StaticReferenceCodeController())
            {
                var contactMethods = staticReferenceController.GetContactMethods(model.SENT_VIA);
                // The check is passed whether any contact method matching SENT_VIA is flagged
                // IS_RECALLINT.
                if (ValueIsNotAllowed("SENT_VIA", contactMethods.Any(s => s.IS_RECALLINT))) return false;
            }

            return true;
        }

        private void UpdateNextRecall(PATIENT_RECALLS recall)
        {
            // When several open "Subsequent" recalls exist, the one with the lowest ID is chosen.
            PATIENT_RECALLS nextRecall = db.PATIENT_RECALLS
                .Where(r => r.PATIENTID == recall.PATIENTID && r.RECALL_TYPE.Equals("Subsequent") && r.DATE_DUE == null)
                .OrderBy(r => r.ID)
                .FirstOrDefault();
            // With NOMONTHS 6, the due date lands six months after DATE_RUN. A null NOMONTHS
            // counts as 0, so the due date equals DATE_RUN.
            if (nextRecall != null) 
                nextRecall.DATE_DUE = recall.DATE_RUN.Value.AddMonths((int)nextRecall.NOMONTHS.GetValueOrDefault());
        }

        private async Task<IHttpActionResult> SaveChangesAsync(List<ErrorMessageLocal> errors)
        {
            // This clears any per-item error left in the field, so the throw below fires only for
            // a failed save.
            error = null;
            BatchResult result = new BatchResult();
            if (!errors.Any())
            {
                try
                {
                    await db.SaveChangesAsync().ConfigureAwait(false);
                }
                catch (DbEntityValidationException ex)
                {
                    error = ErrorGeneratorLocal.AppendDbValidationException(ex);
                }
                catch (Exception ex)
                {
                    error = ErrorGeneratorLocal.AppendDbSaveException(ex);
                }
            }
            else
            {
                // Nothing is saved in this branch; the response reports the count of failed items.
                result.SUCCESS = false;
                result.FAILED = errors.Count;
            }

            if (error != null) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
            // The errors go out as a JSON string, which is "[]" when the batch succeeded.
            result.ERRORS = Newtonsoft.Json.JsonConvert.SerializeObject(errors);
            return Content(HttpStatusCode.Accepted, result);
        }
    }
}
