/*
 * Checks an appointment request in a fixed order and stops at the first failure. Along the way it
 * loads the patient into the patient field and combines the date and times into the startDateTime
 * and endDateTime fields that later steps read. ResourceExists answers whether an appointment with
 * a given key is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolneLia.Models;
using Common.Enums;

namespace SolneLia.Controllers
{
    public partial class AppointmentController
    {
        /// <summary>
        /// Checks the request and works out what Transfer and SaveChangesAsync read: the patient
        /// (needed on a POST) and the start and end times (STARTDATE with STARTTIME and ENDTIME).
        /// Stops at the first failure, which is left in error.
        /// </summary>
        private async Task<bool> ModelIsValid(AppointmentModel model, IEnumerable<string> changedPropertyNames, long key)
        {
            if (ValueIsMissing(nameof(AppointmentModel.OPTOMETRIST_ID), model.OPTOMETRIST_ID, changedPropertyNames)) return false;
            // The optometrist must be a stored user whose USER_TYPE is the Optometrist value, not
            // just any user.
            if (ValueIsNotFound(nameof(AppointmentModel.OPTOMETRIST_ID), model.OPTOMETRIST_ID, db.USERS.Any(u => u.ID.Equals(model.OPTOMETRIST_ID) && u.USER_TYPE.Equals((long)UserType.Optometrist)), changedPropertyNames)) return false;

            // A POST needs its patient (the reply names the patient's next appointment).
            if (key.Equals(0) && ValueIsMissing(nameof(AppointmentModel.PATIENT_ID), model.PATIENT_ID, changedPropertyNames)) return false;
            // The patient is looked up only when an ID is given; otherwise the patient field keeps
            // whatever it held before.
            if (model.PATIENT_ID.HasValue)
            {
                patient = await db.PATIENTs.FindAsync(model.PATIENT_ID.Value).ConfigureAwait(false);
                if (ValueIsNotFound(nameof(AppointmentModel.PATIENT_ID), model.PATIENT_ID, patient != null, changedPropertyNames)) return false;
            }

            // Each value is passed as a string, so a null value reaches ValueIsMissing as null.
            if (ValueIsMissing(nameof(AppointmentModel.STARTDATE), model.STARTDATE?.ToString(), changedPropertyNames)) return false;
            if (ValueIsMissing(nameof(AppointmentModel.STARTTIME), model.STARTTIME?.ToString(), changedPropertyNames)) return false;
            if (ValueIsMissing(nameof(AppointmentModel.ENDTIME), model.ENDTIME?.ToString(), changedPropertyNames)) return false;

            // The time format is checked only for a time that is present; an absent one was
            // already dealt with above.
            if (model.STARTTIME.HasValue && !IsValidTime(nameof(AppointmentModel.STARTTIME), model.STARTTIME, changedPropertyNames)) return false;
            if (model.ENDTIME.HasValue && !IsValidTime(nameof(AppointmentModel.ENDTIME), model.ENDTIME, changedPropertyNames)) return false;

            // The times are combined only when all three values are present; otherwise
            // startDateTime and endDateTime are left unchanged.
            if (model.STARTDATE.HasValue && model.STARTTIME.HasValue && model.ENDTIME.HasValue)
            {
                // The time of day on STARTDATE is dropped, and the end time is placed on that same
                // day.
                var day = new DateTime(model.STARTDATE.Value.Year, model.STARTDATE.Value.Month, model.STARTDATE.Value.Day);
                // Only hours and minutes are kept: STARTTIME 09:30:45 gives 09:30 on that day.
                startDateTime = day.AddHours(model.STARTTIME.Value.Hours).AddMinutes(model.STARTTIME.Value.Minutes);
                endDateTime = day.AddHours(model.ENDTIME.Value.Hours).AddMinutes(model.ENDTIME.Value.Minutes);
            }

            return true;
        }

        internal override bool ResourceExists(long key)
        {
            return db.APPOINTMENTs.Any(a => a.ID == key);
        }
    }
}
