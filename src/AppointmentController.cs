/*
 * Exposes OData create, replace and partial-update endpoints for appointment records. All three
 * endpoints funnel into ProcessRequest. It authenticates the caller, validates the input, and
 * copies values into an APPOINTMENT entity through an AppointmentModel. SaveChangesAsync then
 * saves the entity, writes one audit transaction row per change description, and builds the
 * response. A failure anywhere is reported through the shared error field and thrown as a 400
 * OData error. The private fields carry the patient and the combined start/end date-times into
 * Transfer and the POST response, so they must be filled before those steps run.
 */
using Common.Utils.Http;
using Microsoft.AspNet.OData;
using Microsoft.OData.Edm;
using SolneLia.Models;
using SolneLia.Utils;
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;

namespace SolneLia.Controllers
{
    public partial class AppointmentController : BaseODataController
    {
        #region [ PRIVATES ]

        /// <summary>
        /// Read only when building a POST response, where its ID, GIVEN and SURNAME are used, so it
        /// must be non-null by then for a create.
        /// </summary>
        private PATIENT patient = null;

        /// <summary>
        /// Used with endDateTime by Transfer: only when both have values are STARTDATE, ENDDATE and
        /// DURATION overwritten; otherwise those columns keep their current values.
        /// </summary>
        private DateTime? startDateTime;

        private DateTime? endDateTime;

        #endregion [ PRIVATES ]

        /// <summary>
        /// A create always passes key 0, which SaveChangesAsync later uses to tell a new record
        /// from an edit.
        /// </summary>
        public async Task<IHttpActionResult> Post(AppointmentModel model)
        {
            return await ProcessRequest(0, null, model, HttpMethodType.POST).ConfigureAwait(false);
        }

        /// <summary>
        /// PUT replaces every model property from the delta, while PATCH changes only the
        /// properties the client sent.
        /// </summary>
        public async Task<IHttpActionResult> Put([FromODataUri] long key, Delta<AppointmentModel> delta)
        {
            return await ProcessRequest(key, delta, null, HttpMethodType.PUT).ConfigureAwait(false);
        }

        [AcceptVerbs("PATCH", "MERGE")]
        public async Task<IHttpActionResult> Patch([FromODataUri] long key, Delta<AppointmentModel> delta)
        {
            return await ProcessRequest(key, delta, null, HttpMethodType.PATCH).ConfigureAwait(false);
        }

        /// <summary>
        /// Exactly one of delta and model is used: model for POST, delta for PUT and PATCH.
        /// </summary>
        private async Task<IHttpActionResult> ProcessRequest(long key, Delta<AppointmentModel> delta, AppointmentModel model, HttpMethodType method)
        {
            // Validate User Here
            AuthenticateUser(ApiResource.Appointments, method);

            // For POST this fresh entity is what gets added; for PUT and PATCH it is replaced by
            // the stored record.
            var appointment = new APPOINTMENT();

            switch (method)
            {
                case HttpMethodType.POST:
                    {
                        // Each validation step leaves its reason in the shared error field, which
                        // is then thrown as a 400 response.
                        if (RequestIsInvalid(model)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                        if (!await ModelIsValid(model, null, 0).ConfigureAwait(false)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                        Transfer(model, appointment, method);

                        db.APPOINTMENTs.Add(appointment);
                    }

                    break;

                case HttpMethodType.PUT:
                case HttpMethodType.PATCH:
                    {
                        // Validate OData Here
                        if (RequestIsInvalid(delta)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                        
                        // The key is looked up directly, so an unknown key yields 404 before any
                        // lock or model check.
                        appointment = await db.APPOINTMENTs.FindAsync(key).ConfigureAwait(false);
                        if (appointment == null) return NotFound();

                        await CheckRecordIsLockedAsync("APPOINTMENT", key).ConfigureAwait(false);

                        // The stored record is turned into a model first so the delta applies on
                        // top of current values, not on an empty model.
                        model = Transform(appointment);

                        if (method == HttpMethodType.PUT)
                            delta.Put(model);
                        else delta.Patch(model);

                        // Passing the changed names lets validation skip fields the client did not
                        // send; POST passes null so every field is checked.
                        if (!await ModelIsValid(model, delta.GetChangedPropertyNames(), key).ConfigureAwait(false)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                        Transfer(model, appointment, method);
                    }

                    break;
            }

            // Save
            return await SaveChangesAsync(key, appointment, method).ConfigureAwait(false);
        }

        private bool IsValidTime(string field, TimeOfDay? time, IEnumerable<string> changedPropertyNames)
        {
            // Allowed minute values are the multiples of 5 from 0 to 55.
            var validMinutes = new List<int> { 0, 5, 10, 15, 20, 25, 30, 35, 40, 45, 50, 55 };

            // A time is checked when every field counts (null list, as on POST) or when its field
            // was changed; for example 10:05 passes and 10:07 fails with code 801.
            if ((changedPropertyNames == null || changedPropertyNames.Contains(field)) && !validMinutes.Contains(time.Value.Minutes))
            {
                error = new ErrorMessageLocal { Code = "801", Message = "Only 5-minute time intervals are allowed for " + field + "!" };
                return false;
            }

            return true;
        }

        private AppointmentModel Transform(APPOINTMENT appointment)
        {
            // Seconds are dropped from both times, and the date part comes from STARTDATE alone.
            return new AppointmentModel
            {
                APPOINTMENT_TYPE = appointment.APPOINTMENT_TYPE,
                BRANCH_IDENTIFIER = appointment.BRANCH_IDENTIFIER,
                CAPTION = appointment.CAPTION,
                COMMENTS = appointment.COMMENTS,
                ENDTIME = new TimeOfDay(appointment.ENDDATE.Value.Hour, appointment.ENDDATE.Value.Minute, 0, 0),
                LOCK_APP = appointment.LOCK_APP,
                OPTOMETRIST_ID = ((int?)(db.USERS.FirstOrDefault(u => u.IDENTIFIER.Equals(appointment.RESID))?.ID)).GetValueOrDefault(),
                PATIENT_ID = ((int?)(appointment.PATIENTID < 1 || !appointment.PATIENTID.HasValue ? null : appointment.PATIENTID)),
                STARTDATE = new Date(appointment.STARTDATE.Value.Year, appointment.STARTDATE.Value.Month, appointment.STARTDATE.Value.Day),
                STARTTIME = new TimeOfDay(appointment.STARTDATE.Value.Hour, appointment.STARTDATE.Value.Minute, 0, 0),
                STATUS = (appointment.APP_PROGRESS ?? 0)
            };
        }

        private void Transfer(AppointmentModel appointmentModel, APPOINTMENT appointment, HttpMethodType method)
        {
            // If no user matches OPTOMETRIST_ID (a stored RESID that names no user comes back as
            // 0), the stored RESID is kept.
            var optometristIdentifier = db.USERS.FirstOrDefault(u => u.ID.Equals(appointmentModel.OPTOMETRIST_ID))?.IDENTIFIER ?? appointment.RESID;

            // A create gets fixed defaults and add-audit fields; any other method only updates the
            // edit-audit fields and the status.
            if (method.Equals(HttpMethodType.POST))
            {
                appointment.DATE_ADDED = GetLanlazoAddEditDate();
                appointment.USER_ADDED = Username;
                appointment.USER_EDITED = null;
                appointment.DATE_EDITED = null;
                appointment.EVENTTYPE = 0;
                appointment.OPTIONS = 0;
                // New records always start in the WebAppointment status, whatever status the
                // client sent.
                appointment.APP_PROGRESS = AppointmentStatus.WebAppointment;
                appointment.SMS_SENT = false;
                appointment.IS_REP_APP = false;
                appointment.IS_BREAK = false;
                appointment.USER_IDENTIFIER = optometristIdentifier;
            }
            else
            {
                appointment.DATE_EDITED = GetLanlazoAddEditDate();
                appointment.USER_EDITED = Username;
                // CANCEL_APPOINTMENT true forces Cancelled and false keeps the current progress;
                // only when it is absent does a supplied STATUS replace the progress.
                appointment.APP_PROGRESS = appointmentModel.CANCEL_APPOINTMENT.HasValue ? (appointmentModel.CANCEL_APPOINTMENT.Value ? AppointmentStatus.Cancelled : appointment.APP_PROGRESS) : appointmentModel.STATUS.HasValue ? appointmentModel.STATUS : appointment.APP_PROGRESS;
            }

            appointment.APPOINTMENT_TYPE = appointmentModel.APPOINTMENT_TYPE;
            appointment.BRANCH_IDENTIFIER = appointmentModel.BRANCH_IDENTIFIER;
            appointment.CAPTION = appointmentModel.CAPTION;
            appointment.COMMENTS = appointmentModel.COMMENTS;
            appointment.LOCK_APP = appointmentModel.LOCK_APP;
            appointment.PATIENTID = appointmentModel.PATIENT_ID;
            appointment.RESID = optometristIdentifier;

            if (startDateTime.HasValue && endDateTime.HasValue)
            {
                // Duration is the whole-minute span, for example 09:00 to 09:45 gives 45.
                appointment.DURATION = Convert.ToInt32((endDateTime.Value - startDateTime.Value).TotalMinutes);
                appointment.STARTDATE = startDateTime;
                appointment.ENDDATE = endDateTime;
            }
        }

        private async Task<IHttpActionResult> SaveChangesAsync(long key, APPOINTMENT record, HttpMethodType method)
        {
            var transactionDescriptions = new List<string>();

            try
            {
                // Key 0 marks a create, which is logged as a single "Item created" line instead of
                // per-field changes.
                if (key.Equals(0))
                {
                    transactionDescriptions.Add("Item created");
                }
                else
                {
                    var changes = GetPropertyChanges();

                    // Locked ("Do Not Move") records may still change other fields; only a change
                    // to STARTDATE or ENDDATE is refused, and it is checked before anything is
                    // saved. Its 806 error passes the catches below to the client.
                    if (record.LOCK_APP.GetValueOrDefault() && changes.Any(c => (c.ItemName.Equals("STARTDATE") && c.OriginalValue != c.CurrentValue) || (c.ItemName.Equals("ENDDATE") && c.OriginalValue != c.CurrentValue)))
                        throw ODataErrorException(HttpStatusCode.BadRequest, "806", "The appointment has been marked as 'Do Not Move'.");

                    // Each changed column becomes one readable description, using the display name
                    // from GetPropertyApplicationName.
                    foreach (var change in changes)
                    {
                        string itemName = GetPropertyApplicationName(change.ItemName);
                        string itemAction = "amended";

                        // Special cases
                        if (itemName.Equals("Optometrist") || itemName.Equals("Start Time") || itemName.Equals("Finish Time") || itemName.Equals("Duration"))
                            itemAction = "changed";

                        // Raw start and finish values are reparsed and shown as day/month/year
                        // with a 12-hour clock, for example 13:05 becomes 01:05 PM.
                        if (itemName.Equals("Start Time") || itemName.Equals("Finish Time"))
                        {
                            if (!string.IsNullOrWhiteSpace(change.OriginalValue))
                                change.OriginalValue = DateTime.Parse(change.OriginalValue).ToString("dd/MM/yyyy hh:mm tt");
                            if (!string.IsNullOrWhiteSpace(change.CurrentValue))
                                change.CurrentValue = DateTime.Parse(change.CurrentValue).ToString("dd/MM/yyyy hh:mm tt");
                        }

                        transactionDescriptions.Add(TransactionAction.Updated(new Tuple<string, string, string>(itemName, change.OriginalValue, change.CurrentValue), itemAction));
                    }
                }

                // The appointment and any pending changes are saved together in this one call.
                await db.SaveChangesAsync().ConfigureAwait(false);
            }
            catch (DbUpdateConcurrencyException ex)
            {
                // A concurrency failure on a record that no longer exists is reported as 404
                // instead of a save error.
                if (!ResourceExists(key)) return NotFound();
                error = ErrorGeneratorLocal.AppendDbSaveException(ex);
            }
            catch (DbEntityValidationException ex)
            {
                error = ErrorGeneratorLocal.AppendDbValidationException(ex);
            }
            catch (Exception ex) when (!(ex is HttpResponseException))
            {
                error = ErrorGeneratorLocal.AppendDbSaveException(ex);
            }

            // Transactions are written before the error check, so they are attempted even when the
            // main save failed, and their own failure is swallowed.
            try
            {
                // Save Appointment Transactions
                await SaveAppointmentTransactions(
                    Username,
                    key.Equals(0) ? TransactionType.Added : TransactionType.Modified,
                    record.ID,
                    record.PATIENTID,
                    record.APPOINTMENT_TYPE,
                    record.COMMENTS,
                    record.STARTDATE,
                    record.ENDDATE,
                    record.DURATION,
                    record.BRANCH_IDENTIFIER,
                    record.USER_IDENTIFIER,
                    transactionDescriptions
                    ).ConfigureAwait(false);
            }
            catch
            {
                // Sweep Post Failure => Keeping Transaction records is not crictical at this stage.
            }

            // Any error gathered from the save is raised only after the transaction attempt.
            if (error != null) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            if (method == HttpMethodType.POST)
            {
                var response = new AppointmentResult { ID = record.ID };

                // Finds the patient's earliest future appointment that is not cancelled; the
                // record just saved is included if it starts in the future.
                var appointment = db.APPOINTMENTs
                    .Where(a => a.PATIENTID == patient.ID && (a.STARTDATE > DateTime.Now && a.APP_PROGRESS != AppointmentStatus.Cancelled))
                    .OrderBy(a => a.STARTDATE)
                    .FirstOrDefault();

                if (appointment != null)
                {
                    // The date is shown with weekday and month name and the time on a 12-hour
                    // clock.
                    response.MESSAGE = string.Format("Please note that {0} {1} has an appointment booked for {2:dddd MMM dd yyyy} at {3:hh:mm tt}",
                        patient.GIVEN, patient.SURNAME, appointment.STARTDATE.Value, appointment.STARTDATE);
                }

                return Content(HttpStatusCode.Created, response);
            }

            // Edits return 202 with the ID narrowed to int, while creates return 201.
            return Content(HttpStatusCode.Accepted, new Result { ID = (int)record.ID });
        }

        /// <summary>
        /// Maps column names to the labels used in transaction text; any name not listed passes
        /// through unchanged.
        /// </summary>
        private static string GetPropertyApplicationName(string dbName)
        {
            switch (dbName)
            {
                case "APPOINTMENT_NOTE": return "Notes";
                case "APPOINTMENT_TYPE": return "Appointment Type";
                case "BRANCH_IDENTIFIER": return "Branch Identifier";
                case "DURATION": return "Duration";
                case "ENDDATE": return "Finish Time";
                case "LOCK_APP": return "Do Not Move";
                case "RESID": return "Optometrist";
                case "PATIENTID": return "Patient Id";
                case "STARTDATE": return "Start Time";
                case "CAPTION": return "Caption";
                case "COMMENTS": return "Comments";
                default:
                    return dbName;
            }
        }

        /// <summary>
        /// Every row shares the same snapshot of the record's fields and differs only in
        /// DESCRIPTION.
        /// </summary>
        private async Task SaveAppointmentTransactions(string userAdded, string transactionType, long id, long? patientId, string appointmentType, string comments, DateTime? startTime, DateTime? finishTime, int? duration, string branchIdentifier, string optometristIdentifier, List<string> changes)
        {
            // An empty list writes nothing and skips the save.
            if (changes.Count > 0)
            {
                foreach (var change in changes)
                {
                    // Add Transaction
                    db.APPOINTMENT_TRANSACTIONS.Add(new APPOINTMENT_TRANSACTIONS
                    {
                        DATE_ADDED = GetLanlazoAddEditDate(),
                        USER_ADDED = userAdded,
                        DESCRIPTION = change,
                        TRANSACTION = transactionType,
                        PATIENTID = patientId,
                        APPOINTMENT_TYPE = appointmentType,
                        APPOINTMENT_COMMENTS = comments,
                        APPOINTMENT_ID = id,
                        BRANCH_IDENTIFIER = branchIdentifier,
                        DURATION = duration,
                        FINISH_TIME = finishTime,
                        OPTOM_IDENTIFIER = optometristIdentifier,
                        START_TIME = startTime
                    });
                }

                // All rows are saved in one call after the loop.
                await db.SaveChangesAsync().ConfigureAwait(false);
            }
        }
    }
}
