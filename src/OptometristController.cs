/*
 * Handles two OData POST actions that store an optometrist's appointment-book hours for a branch:
 * a weekly template of seven day slots with a default duration and appointment type, and a
 * single-day adjustment. Both follow the same path: authenticate, unwrap the action parameter,
 * validate the model, confirm the key names an optometrist user and that the branch exists, and
 * parse each start and finish string with the shared 12-hour format and en-AU culture. Each action
 * then inserts or updates one row keyed by user and branch, and by day for adjustments. Validation
 * failures throw OData errors with status 400, and an unknown or non-optometrist user returns 404.
 * A successful save answers 201 for a new row or 202 for an update, with the row's ID.
 */
using Common.ErrorHandling;
using Common.Utils;
using Common.Utils.Http;
using SolneLia.Models;
using SolneLia.Utils;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.SqlServer;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Common.Enums;

namespace SolneLia.Controllers
{
    /// <summary>
    /// db, error, Username, GetLanlazoAddEditDate and the ValueIs... and RequestIsInvalid checks
    /// used below are members inherited from BaseODataController.
    /// </summary>
    public class OptometristController : BaseODataController
    {
        /// <summary>
        /// Culture passed to every time parse, so designators and digits are read by en-AU rules
        /// rather than by the server's current culture.
        /// </summary>
        private readonly CultureInfo enAU = new CultureInfo("en-AU");
        /// <summary>
        /// A 12-hour clock with a two-digit hour, minutes and designator, matching the defaultTime
        /// value "12:00 AM". TryParseExact fills in the current date for such strings, so comparing
        /// two parsed values compares only their times of day.
        /// </summary>
        private readonly string timeFormat = "hh:mm tt";

        // POST odata/OPTOMETRISTS(key)/APP_SETUP
        [HttpPost]
        public async Task<IHttpActionResult> AppSetup([FromODataUri] long key, ODataActionParameters parameters)
        {
            // Authenticate username and password
            AuthenticateUser(ApiResource.Optometrists, HttpMethodType.POST);

            // Check model state
            if (parameters == null || !parameters.ContainsKey("APP_SETUP"))
                throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.InvalidRequest()));

            var model = (OptometristAppSetupModel)parameters["APP_SETUP"];

            // When RequestIsInvalid returns true, the throw reuses the inherited error member
            // instead of building a message here. Every ValueIs... check below follows the same
            // pattern.
            if (RequestIsInvalid(model))
                throw ODataErrorException(HttpStatusCode.BadRequest, error);

            // Check valid user
            var user = await db.USERS.FindAsync(key).ConfigureAwait(false);
            // FindAsync looks the user up by primary key. A user of any type other than
            // Optometrist gets the same 404 as a missing one, so callers can't tell the two apart.
            if (user == null || !user.USER_TYPE.Equals((long)UserType.Optometrist))
                return NotFound();

            // Check valid branch
            if (ValueIsMissing("BRANCH_IDENTIFIER", model.BRANCH_IDENTIFIER) ||
                ValueIsNotFound("BRANCH_IDENTIFIER", db.BRANCHes.Any(b => b.IDENTIFIER.Equals(model.BRANCH_IDENTIFIER))))
                throw ODataErrorException(HttpStatusCode.BadRequest, error);

            // Define start and finish times
            var defaultTime = "12:00 AM";
            // Each of the seven days runs the same block. When the day is active, both strings
            // must be present, must parse with timeFormat, and finish must be later than start.
            // When the day is inactive, the submitted times are discarded. Example: "08:30 AM" to
            // "05:00 PM" passes, while "05:00 PM" to "05:00 PM" fails with code 871, because equal
            // times are rejected too.
            if (model.MONACTIVE)
            {
                // The ?.ToString() passes null through for a missing value, so ValueIsMissing
                // receives null rather than the call failing here.
                if (ValueIsMissing("MONSTART", model.MONSTART?.ToString()) || ValueIsMissing("MONFIN", model.MONFIN?.ToString()))
                    throw ODataErrorException(HttpStatusCode.BadRequest, error);

                // The out variables are scoped to the enclosing day block, which lets every later
                // day reuse the names timeStart and timeFinish.
                if (!DateTime.TryParseExact(model.MONSTART, timeFormat, enAU, DateTimeStyles.None, out DateTime timeStart))
                    throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsNotAllowed("MONSTART", model.MONSTART)));
                if (!DateTime.TryParseExact(model.MONFIN, timeFormat, enAU, DateTimeStyles.None, out DateTime timeFinish))
                    throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsNotAllowed("MONFIN", model.MONFIN)));

                // "12:00 AM" parses as midnight at the start of the day, so a slot can't run past
                // midnight: "10:00 PM" to "12:00 AM" is rejected as finish before start.
                if (timeFinish <= timeStart)
                    throw ODataErrorException(HttpStatusCode.BadRequest, TimeError("MONSTART", "MONFIN"));
            }
            else
            {
                // The chained assignment sets both start and finish to "12:00 AM", so an inactive
                // day always stores that pair whatever the client sent.
                model.MONFIN = (model.MONSTART = defaultTime);
            }

            // Tuesday repeats Monday's checks, with its own field names in every error.
            if (model.TUEACTIVE)
            {
                if (ValueIsMissing("TUESTART", model.TUESTART?.ToString()) || ValueIsMissing("TUEFIN", model.TUEFIN?.ToString()))
                    throw ODataErrorException(HttpStatusCode.BadRequest, error);

                if (!DateTime.TryParseExact(model.TUESTART, timeFormat, enAU, DateTimeStyles.None, out DateTime timeStart))
                    throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsNotAllowed("TUESTART", model.TUESTART)));
                if (!DateTime.TryParseExact(model.TUEFIN, timeFormat, enAU, DateTimeStyles.None, out DateTime timeFinish))
                    throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsNotAllowed("TUEFIN", model.TUEFIN)));

                if (timeFinish <= timeStart)
                    throw ODataErrorException(HttpStatusCode.BadRequest, TimeError("TUESTART", "TUEFIN"));
            }
            else
            {
                model.TUEFIN = (model.TUESTART = defaultTime);
            }

            if (model.WEDACTIVE)
            {
                if (ValueIsMissing("WEDSTART", model.WEDSTART?.ToString()) || ValueIsMissing("WEDFIN", model.WEDFIN?.ToString()))
                    throw ODataErrorException(HttpStatusCode.BadRequest, error);

                if (!DateTime.TryParseExact(model.WEDSTART, timeFormat, enAU, DateTimeStyles.None, out DateTime timeStart))
                    throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsNotAllowed("WEDSTART", model.WEDSTART)));
                if (!DateTime.TryParseExact(model.WEDFIN, timeFormat, enAU, DateTimeStyles.None, out DateTime timeFinish))
                    throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsNotAllowed("WEDFIN", model.WEDFIN)));

                if (timeFinish <= timeStart)
                    throw ODataErrorException(HttpStatusCode.BadRequest, TimeError("WEDSTART", "WEDFIN"));
            }
            else
            {
                model.WEDFIN = (model.WEDSTART = defaultTime);
            }

            if (model.THRACTIVE)
            {
                if (ValueIsMissing("THRSTART", model.THRSTART?.ToString()) || ValueIsMissing("THRFIN", model.THRFIN?.ToString()))
                    throw ODataErrorException(HttpStatusCode.BadRequest, error);

                if (!DateTime.TryParseExact(model.THRSTART, timeFormat, enAU, DateTimeStyles.None, out DateTime timeStart))
                    throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsNotAllowed("THRSTART", model.THRSTART)));
                if (!DateTime.TryParseExact(model.THRFIN, timeFormat, enAU, DateTimeStyles.None, out DateTime timeFinish))
                    throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsNotAllowed("THRFIN", model.THRFIN)));

                if (timeFinish <= timeStart)
                    throw ODataErrorException(HttpStatusCode.BadRequest, TimeError("THRSTART", "THRFIN"));
            }
            else
            {
                model.THRFIN = (model.THRSTART = defaultTime);
            }

            if (model.FRIACTIVE)
            {
                if (ValueIsMissing("FRISTART", model.FRISTART?.ToString()) || ValueIsMissing("FRIFIN", model.FRIFIN?.ToString()))
                    throw ODataErrorException(HttpStatusCode.BadRequest, error);

                if (!DateTime.TryParseExact(model.FRISTART, timeFormat, enAU, DateTimeStyles.None, out DateTime timeStart))
                    throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsNotAllowed("FRISTART", model.FRISTART)));
                if (!DateTime.TryParseExact(model.FRIFIN, timeFormat, enAU, DateTimeStyles.None, out DateTime timeFinish))
                    throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsNotAllowed("FRIFIN", model.FRIFIN)));

                if (timeFinish <= timeStart)
                    throw ODataErrorException(HttpStatusCode.BadRequest, TimeError("FRISTART", "FRIFIN"));
            }
            else
            {
                model.FRIFIN = (model.FRISTART = defaultTime);
            }

            if (model.SATACTIVE)
            {
                if (ValueIsMissing("SATSTART", model.SATSTART?.ToString()) || ValueIsMissing("SATFIN", model.SATFIN?.ToString()))
                    throw ODataErrorException(HttpStatusCode.BadRequest, error);

                if (!DateTime.TryParseExact(model.SATSTART, timeFormat, enAU, DateTimeStyles.None, out DateTime timeStart))
                    throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsNotAllowed("SATSTART", model.SATSTART)));
                if (!DateTime.TryParseExact(model.SATFIN, timeFormat, enAU, DateTimeStyles.None, out DateTime timeFinish))
                    throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsNotAllowed("SATFIN", model.SATFIN)));

                if (timeFinish <= timeStart)
                    throw ODataErrorException(HttpStatusCode.BadRequest, TimeError("SATSTART", "SATFIN"));
            }
            else
            {
                model.SATFIN = (model.SATSTART = defaultTime);
            }

            // Sunday is the last day block. After it, every START/FIN pair on the model has either
            // been validated or reset to the default, and those values are what get written.
            if (model.SUNACTIVE)
            {
                if (ValueIsMissing("SUNSTART", model.SUNSTART?.ToString()) || ValueIsMissing("SUNFIN", model.SUNFIN?.ToString()))
                    throw ODataErrorException(HttpStatusCode.BadRequest, error);

                if (!DateTime.TryParseExact(model.SUNSTART, timeFormat, enAU, DateTimeStyles.None, out DateTime timeStart))
                    throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsNotAllowed("SUNSTART", model.SUNSTART)));
                if (!DateTime.TryParseExact(model.SUNFIN, timeFormat, enAU, DateTimeStyles.None, out DateTime timeFinish))
                    throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsNotAllowed("SUNFIN", model.SUNFIN)));

                if (timeFinish <= timeStart)
                    throw ODataErrorException(HttpStatusCode.BadRequest, TimeError("SUNSTART", "SUNFIN"));
            }
            else
            {
                model.SUNFIN = (model.SUNSTART = defaultTime);
            }

            // Check DEFAULT_DURATION
            var allowedDurations = new List<long> { 0, 5, 10, 15, 20, 30, 60 };
            // ValueIsNotAllowed receives the Contains result rather than the value. A duration
            // outside the list, such as 45 or a negative number, is rejected, while zero is
            // accepted.
            if (ValueIsNotAllowed("DEFAULT_DURATION", allowedDurations.Contains(model.DEFAULT_DURATION)))
                throw ODataErrorException(HttpStatusCode.BadRequest, error);

            // A null or empty DEFAULT_APP_TYPE skips the lookup; a non-empty one must match an
            // existing APPOINTMENT_TYPES identifier. Null is stored as an empty string below.
            if (!string.IsNullOrEmpty(model.DEFAULT_APP_TYPE) &&
                ValueIsNotFound("DEFAULT_APP_TYPE", db.APPOINTMENT_TYPES.Any(at => at.IDENTIFIER.Equals(model.DEFAULT_APP_TYPE))))
                throw ODataErrorException(HttpStatusCode.BadRequest, error);

            // Determine add/edit
            var appSetup = await db.USER_APPSETUP.
                FirstOrDefaultAsync(uas => uas.USER_IDENTIFIER.Equals(user.IDENTIFIER) &&
                uas.BRANCH_IDENTIFIER.Equals(model.BRANCH_IDENTIFIER))
                .ConfigureAwait(false);

            // Add
            var status = HttpStatusCode.Created;
            // The lookup took the first setup row for this user and branch pair. Null means none
            // exists yet, so a new row is built and the status stays 201 Created.
            if (appSetup == null)
            {
                // DATE_ADDED and USER_ADDED are set only here, so a later edit keeps the original
                // creator and date.
                appSetup = new USER_APPSETUP
                {
                    DATE_ADDED = GetLanlazoAddEditDate(),
                    USER_ADDED = Username,
                    DEFAULT_APP_TYPE = model.DEFAULT_APP_TYPE ?? "",
                    DEFAULT_DURATION = model.DEFAULT_DURATION,
                    MONACTIVE = model.MONACTIVE,
                    MONSTART = model.MONSTART,
                    MONFIN = model.MONFIN,
                    TUEACTIVE = model.TUEACTIVE,
                    TUESTART = model.TUESTART,
                    TUEFIN = model.TUEFIN,
                    WEDACTIVE = model.WEDACTIVE,
                    WEDSTART = model.WEDSTART,
                    WEDFIN = model.WEDFIN,
                    THRACTIVE = model.THRACTIVE,
                    THRSTART = model.THRSTART,
                    THRFIN = model.THRFIN,
                    FRIACTIVE = model.FRIACTIVE,
                    FRISTART = model.FRISTART,
                    FRIFIN = model.FRIFIN,
                    SATACTIVE = model.SATACTIVE,
                    SATSTART = model.SATSTART,
                    SATFIN = model.SATFIN,
                    SUNACTIVE = model.SUNACTIVE,
                    SUNSTART = model.SUNSTART,
                    SUNFIN = model.SUNFIN,
                    BRANCH_IDENTIFIER = model.BRANCH_IDENTIFIER,
                    USER_IDENTIFIER = user.IDENTIFIER
                };

                // Add only stages the insert; nothing reaches the database until SaveChangesAsync
                // below.
                db.USER_APPSETUP.Add(appSetup);
            }
            // Edit
            else
            {
                // USER_IDENTIFIER and BRANCH_IDENTIFIER are left untouched on edit because they
                // are the values the row was found by. Every other setup field is overwritten from
                // the model.
                appSetup.DEFAULT_APP_TYPE = model.DEFAULT_APP_TYPE ?? "";
                appSetup.DEFAULT_DURATION = model.DEFAULT_DURATION;
                appSetup.MONACTIVE = model.MONACTIVE;
                appSetup.MONSTART = model.MONSTART;
                appSetup.MONFIN = model.MONFIN;
                appSetup.TUEACTIVE = model.TUEACTIVE;
                appSetup.TUESTART = model.TUESTART;
                appSetup.TUEFIN = model.TUEFIN;
                appSetup.WEDACTIVE = model.WEDACTIVE;
                appSetup.WEDSTART = model.WEDSTART;
                appSetup.WEDFIN = model.WEDFIN;
                appSetup.THRACTIVE = model.THRACTIVE;
                appSetup.THRSTART = model.THRSTART;
                appSetup.THRFIN = model.THRFIN;
                appSetup.FRIACTIVE = model.FRIACTIVE;
                appSetup.FRISTART = model.FRISTART;
                appSetup.FRIFIN = model.FRIFIN;
                appSetup.SATACTIVE = model.SATACTIVE;
                appSetup.SATSTART = model.SATSTART;
                appSetup.SATFIN = model.SATFIN;
                appSetup.SUNACTIVE = model.SUNACTIVE;
                appSetup.SUNSTART = model.SUNSTART;
                appSetup.SUNFIN = model.SUNFIN;

                // 202 Accepted distinguishes an update from the 201 returned for an insert.
                status = HttpStatusCode.Accepted;
            }

            // A single SaveChangesAsync commits either the staged insert or the changed properties
            // of the tracked row.
            await db.SaveChangesAsync().ConfigureAwait(false);
            
            // ID is read only after the save, so for a new row it holds whatever key the database
            // assigned.
            return Content(status, new Result
            {
                ID = appSetup.ID
            });
        }

        // POST odata/OPTOMETRISTS(key)/APP_ADJUST
        [HttpPost]
        public async Task<IHttpActionResult> AppAdjust([FromODataUri] long key, ODataActionParameters parameters)
        {
            // Authenticate username and password
            AuthenticateUser(ApiResource.Optometrists, HttpMethodType.POST);

            // Check model state
            if (parameters == null || !parameters.ContainsKey("APP_ADJUST"))
                throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.InvalidRequest()));

            // Same unwrapping as AppSetup, under the APP_ADJUST key, for a single-day adjustment.
            var model = (OptometristAppAdjustModel)parameters["APP_ADJUST"];

            if (RequestIsInvalid(model))
                throw ODataErrorException(HttpStatusCode.BadRequest, error);

            // Check valid user
            var user = await db.USERS.FindAsync(key).ConfigureAwait(false);
            // After the optometrist check, the next step rejects with code 870 any user whose
            // INACTIVE is true or whose USEAPPBOOK is not true. GetValueOrDefault reads a null
            // INACTIVE as active but a null USEAPPBOOK as excluded.
            if (user == null || !user.USER_TYPE.Equals((long)UserType.Optometrist))
                return NotFound();

            // User is inactive or not included in Appointment Book
            if (user.INACTIVE.GetValueOrDefault() || !user.USEAPPBOOK.GetValueOrDefault())
                throw ODataErrorException(HttpStatusCode.BadRequest, new ErrorMessage { Code = "870", Message = "Optometrist is inactive or not included in the Appointment Book" });

            // Check valid branch
            if (ValueIsMissing("BRANCH_IDENTIFIER", model.BRANCH_IDENTIFIER) ||
                ValueIsNotFound("BRANCH_IDENTIFIER", db.BRANCHes.Any(b => b.IDENTIFIER.Equals(model.BRANCH_IDENTIFIER))))
                throw ODataErrorException(HttpStatusCode.BadRequest, error);

            // Check adjust date
            if (ValueIsMissing("ADJUST_DATE", model.ADJUST_DATE?.ToString()))
                throw ODataErrorException(HttpStatusCode.BadRequest, error);

            // Define start and finish times
            if (ValueIsMissing("ADJUST_START", model.ADJUST_START?.ToString()))
                throw ODataErrorException(HttpStatusCode.BadRequest, error);

            // Unlike the weekly setup, start and finish are required and validated even when the
            // model marks the adjustment INACTIVE.
            if (ValueIsMissing("ADJUST_FINISH", model.ADJUST_FINISH?.ToString()))
                throw ODataErrorException(HttpStatusCode.BadRequest, error);
            
            // Only these parsed copies are compared; the row stores ADJUST_START and ADJUST_FINISH
            // as the submitted strings.
            if (!DateTime.TryParseExact(model.ADJUST_START, timeFormat, enAU, DateTimeStyles.None, out DateTime adjustStart))
                throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsNotAllowed("ADJUST_START", model.ADJUST_START)));
            if (!DateTime.TryParseExact(model.ADJUST_FINISH, timeFormat, enAU, DateTimeStyles.None, out DateTime adjustFinish))
                throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsNotAllowed("ADJUST_FINISH", model.ADJUST_FINISH)));

            // Same rule as the weekly slots: "01:00 PM" to "01:00 PM", or "02:00 PM" to "01:00
            // PM", fails with code 871.
            if (adjustFinish <= adjustStart)
                throw ODataErrorException(HttpStatusCode.BadRequest, TimeError("ADJUST_START", "ADJUST_FINISH"));

            // Determine add/edit
            var appAdjust = await db.USER_APP_ADJUST.
                FirstOrDefaultAsync(uaa => uaa.USER_IDENTIFIER.Equals(user.IDENTIFIER) &&
                uaa.BRANCH_IDENTIFIER.Equals(model.BRANCH_IDENTIFIER) &&
                SqlFunctions.DateDiff("day", uaa.ADJUST_DATE, model.ADJUST_DATE) == 0)
                .ConfigureAwait(false);

            // Add
            var status = HttpStatusCode.Created;
            // The lookup compared dates with SqlFunctions.DateDiff at day granularity, run as SQL
            // Server DATEDIFF. A stored date therefore matches a request for any time on the same
            // calendar day. Null here means no adjustment exists for that user, branch and day.
            if (appAdjust == null)
            {
                // ADJUST_DATE has a value here because the missing-date check above threw for
                // null. .Date strips the time of day, so each stored date is midnight.
                appAdjust = new USER_APP_ADJUST
                {
                    DATE_ADDED = GetLanlazoAddEditDate(),
                    USER_ADDED = Username,
                    INACTIVE = model.INACTIVE,
                    ADJUST_DATE = model.ADJUST_DATE.Value.Date,
                    ADJUST_START = model.ADJUST_START,
                    ADJUST_FINISH = model.ADJUST_FINISH,
                    BRANCH_IDENTIFIER = model.BRANCH_IDENTIFIER,
                    USER_IDENTIFIER = user.IDENTIFIER
                };

                db.USER_APP_ADJUST.Add(appAdjust);
            }
            // Edit
            else
            {
                // The date is not changed on edit, since the row was matched on it; only the
                // active flag and the two times are replaced.
                appAdjust.INACTIVE = model.INACTIVE;
                appAdjust.ADJUST_START = model.ADJUST_START;
                appAdjust.ADJUST_FINISH = model.ADJUST_FINISH;

                status = HttpStatusCode.Accepted;
            }

            await db.SaveChangesAsync().ConfigureAwait(false);
            
            return Content(status, new Result
            {
                ID = appAdjust.ID
            });
        }

        /// <summary>
        /// Builds the 871 error used by every finish-not-after-start check. For example,
        /// TimeError("MONSTART", "MONFIN") gives the message "MONSTART must be earlier than
        /// MONFIN!". It returns ErrorMessageLocal, while the 870 check above builds an
        /// ErrorMessage.
        /// </summary>
        private static ErrorMessageLocal TimeError(string startTimeName, string endTimeName) =>
            new ErrorMessageLocal
            {
                Code = "871",
                Message = $"{startTimeName} must be earlier than {endTimeName}!"
            };
    }
}
