/*
 * Integration tests for appointments, examinations and the optometrists' appointment books, driven
 * through `Api.Send` with the default demo client. Each request is checked with `Expect` for its
 * HTTP status, and error answers are also checked for `error.code`. Most tests then open a fresh
 * `Api.Db()` context to read back the stored rows. Rows that the API would refuse to create, such
 * as a finalised examination or an appointment for a non-user resource, are inserted straight into
 * the database first. Each appointment test books its own time slot on the same day for
 * optometrist 600, so the tests' bookings do not overlap one another.
 */
using System;
using System.Linq;
using SolneLia.Models;
using Xunit;

namespace SolneLia.Tests
{
    /// <summary>Appointments, examinations and the optometrists' appointment books (demo optometrist 600, patient 600).</summary>
    public class AppointmentsTests
    {
        /// <summary>
        /// Builds a booking for optometrist 600 and patient 600 at branch MAIN on 4 March 2031,
        /// where only the caption and the two times vary. Times are sent as `HH:mm:ss`, and the
        /// date travels separately in `STARTDATE`.
        /// </summary>
        private static object NewAppointment(string caption, string start, string end) => new
        {
            OPTOMETRIST_ID = 600, PATIENT_ID = 600, BRANCH_IDENTIFIER = "MAIN", APPOINTMENT_TYPE = "COMP",
            CAPTION = caption, STARTDATE = "2031-03-04", STARTTIME = start, ENDTIME = end
        };

        [Fact]
        public void AppointmentPostPutAndPatchWriteHistoryRows()
        {
            // A created appointment answers 201 with its new ID and a message that names the
            // booked patient.
            var json = Api.Send("POST", "Appointment", NewAppointment("Eye test", "09:00:00", "09:30:00")).Expect(201);
            long id = (long) json["ID"];
            Assert.Contains("Petra Patient has an appointment booked", (string) json["MESSAGE"]);

            // A PATCH carries only the caption, and the answer repeats the same ID with 202.
            Assert.Equal(id, (long) Api.Send("PATCH", $"Appointment({id})", new { CAPTION = "Recheck" }).Expect(202)["ID"]);
            // The PUT sends the whole booking again with new times, so both the caption and the
            // slot change in one request.
            Api.Send("PUT", $"Appointment({id})", NewAppointment("Recheck", "10:00:00", "10:45:00")).Expect(202);

            using (var db = Api.Db())
            {
                // The optometrist ID 600 is stored as the resource `OPT1`. `STARTDATE` joins the
                // date and the new start time. `DURATION` is the minute span 10:00 to 10:45 = 45.
                var appointment = db.APPOINTMENTs.Find(id);
                Assert.Equal("OPT1", appointment.RESID);
                Assert.Equal(new DateTime(2031, 3, 4, 10, 0, 0), appointment.STARTDATE);
                Assert.Equal(45, appointment.DURATION);
                Assert.Equal(15, appointment.APP_PROGRESS);
                // Each change writes its own history row. The start-time text shows the date
                // day-first and the time in 12-hour form.
                var history = db.APPOINTMENT_TRANSACTIONS.Where(t => t.APPOINTMENT_ID == id).ToList();
                Assert.Contains(history, t => t.TRANSACTION == "Added" && t.DESCRIPTION == "Item created");
                Assert.Contains(history, t => t.TRANSACTION == "Modified" && t.DESCRIPTION == "Caption amended from 'Eye test' to 'Recheck'");
                Assert.Contains(history, t => t.DESCRIPTION.StartsWith("Start Time changed from '04/03/2031 09:00 AM' to '04/03/2031 10:00 AM'"));
            }
        }

        [Fact]
        public void AppointmentEditByAnotherUserIsThatUsersHistoryRow()
        {
            // The appointment is created by the default client, so its `Added` row carries that
            // user.
            long id = (long) Api.Send("POST", "Appointment", NewAppointment("Booked", "15:00:00", "15:30:00")).Expect(201)["ID"];
            // The clerk's only access-list row is resource code 015 with read and update rights,
            // which is enough for a PATCH.
            Api.AddApiUser("APPCLERK", "pw", true, new API_ACCESS_LIST { RESOURCE_CODE = "015", SET_READ = true, SET_UPDATE = true });
            Api.Send("PATCH", $"Appointment({id})", new { CAPTION = "Rebooked" }, Api.Client("APPCLERK", "pw")).Expect(202);
            using (var db = Api.Db())
            {
                // Each history row records the user of the request that made it: `DEMO` for the
                // creation and `APPCLERK` for the edit.
                Assert.Equal("DEMO", db.APPOINTMENT_TRANSACTIONS.Single(t => t.APPOINTMENT_ID == id && t.TRANSACTION == "Added").USER_ADDED);
                Assert.Equal("APPCLERK", db.APPOINTMENT_TRANSACTIONS.Single(t => t.APPOINTMENT_ID == id && t.TRANSACTION == "Modified").USER_ADDED);
            }
        }

        [Fact]
        public void AppointmentChecksTimesOptometristAndPatient()
        {
            // Every time accepted in these tests falls on a quarter hour (09:00, 09:30, 11:00,
            // 11:15), and each refused one does not (09:02, 09:31, 11:17). All of them fail with
            // code 801.
            Assert.Equal("801", (string) Api.Send("POST", "Appointment", NewAppointment("Off grid", "09:02:00", "09:30:00")).Expect(400)["error"]["code"]);
            Assert.Equal("801", (string) Api.Send("POST", "Appointment", NewAppointment("Off grid", "09:00:00", "09:31:00")).Expect(400)["error"]["code"]);
            long id = (long) Api.Send("POST", "Appointment", NewAppointment("On grid", "11:00:00", "11:15:00")).Expect(201)["ID"];
            // A PATCH that moves only the end time is checked in the same way as a new booking.
            Assert.Equal("801", (string) Api.Send("PATCH", $"Appointment({id})", new { ENDTIME = "11:17:00" }).Expect(400)["error"]["code"]);
            // An unknown optometrist answers 202, and a booking with no patient answers 201. Both
            // are 400 responses.
            Assert.Equal("202", (string) Api.Send("POST", "Appointment", new { OPTOMETRIST_ID = 99999, PATIENT_ID = 600, STARTDATE = "2031-03-04", STARTTIME = "09:00:00", ENDTIME = "09:30:00" }).Expect(400)["error"]["code"]);
            Assert.Equal("201", (string) Api.Send("POST", "Appointment", new { OPTOMETRIST_ID = 600, STARTDATE = "2031-03-04", STARTTIME = "09:00:00", ENDTIME = "09:30:00" }).Expect(400)["error"]["code"]);
            // Editing an appointment ID that does not exist answers 404 rather than 400.
            Api.Send("PATCH", "Appointment(99999)", new { CAPTION = "x" }).Expect(404);
        }

        [Fact]
        public void LockedAppointmentRefusesAMoveWith806()
        {
            long id = (long) Api.Send("POST", "Appointment", NewAppointment("Do not move", "13:00:00", "13:30:00")).Expect(201)["ID"];
            // Setting `LOCK_APP` is itself an ordinary PATCH.
            Api.Send("PATCH", $"Appointment({id})", new { LOCK_APP = true }).Expect(202);
            // Once the appointment is locked, a change of times is refused with 806, but a
            // caption-only change still passes.
            Assert.Equal("806", (string) Api.Send("PATCH", $"Appointment({id})", new { STARTTIME = "14:00:00", ENDTIME = "14:30:00" }).Expect(400)["error"]["code"]);
            Api.Send("PATCH", $"Appointment({id})", new { CAPTION = "Renamed" }).Expect(202);
        }

        [Fact]
        public void AppointmentOfAResourceThatIsNoUserCanBeEdited()
        {
            long id;
            // The row is written directly with the resource `ROOM9` and with no optometrist behind
            // it, which a POST could not produce.
            using (var db = Api.Db())
            {
                var row = new APPOINTMENT { PATIENTID = 600, RESID = "ROOM9", BRANCH_IDENTIFIER = "MAIN", CAPTION = "Room", STARTDATE = new DateTime(2031, 5, 5, 9, 0, 0), ENDDATE = new DateTime(2031, 5, 5, 9, 30, 0), DURATION = 30, APP_PROGRESS = 15 };
                db.APPOINTMENTs.Add(row);
                db.SaveChanges();
                id = row.ID;
            }
            // A caption PATCH succeeds and leaves `RESID` as stored, so the edit path does not
            // need the resource to map to a user.
            Api.Send("PATCH", $"Appointment({id})", new { CAPTION = "Room moved" }).Expect(202);
            using (var db = Api.Db())
            {
                Assert.Equal("Room moved", db.APPOINTMENTs.Find(id).CAPTION);
                Assert.Equal("ROOM9", db.APPOINTMENTs.Find(id).RESID);
            }
        }

        [Fact]
        public void ExaminationPostAddsItsClensRowAndUpdatesChangeTheNotes()
        {
            // `EXAM_TIME` is sent as 12-hour text with AM/PM, and the notes travel inside the
            // nested `DETAILS` object.
            var exam = new { OPTOMETRIST_ID = 600, PATIENT_ID = 600, BRANCH_IDENTIFIER = "MAIN", EXAM_DATE = "2031-03-05", EXAM_TIME = "09:00 AM", DETAILS = new { COMPLAINT_NOTE = "Blurry" } };
            // Creating the examination also adds one `EXAMINATION_CLENS` row for it, as the count
            // further down checks.
            long id = (long) Api.Send("POST", "Examination", exam).Expect(201)["ID"];
            // The PATCH sends only one note, and the complaint note set at creation survives it.
            Api.Send("PATCH", $"Examination({id})", new { DETAILS = new { GENERAL_HEALTH_NOTE = "Well" } }).Expect(202);
            using (var db = Api.Db())
            {
                var row = db.EXAMINATIONs.Find(id);
                Assert.Equal("OPT1", row.USER_IDENTIFIER);
                Assert.Equal("Blurry", row.COMPLAINT_NOTE);
                Assert.Equal("Well", row.GENERAL_HEALTH_NOTE);
                Assert.Equal(1, db.EXAMINATION_CLENS.Count(c => c.EXAM_ID == id));
            }
            // A PUT whose body holds only one note still answers 202. It stamps `USER_EDITED` with
            // the calling user.
            Api.Send("PUT", $"Examination({id})", new { DETAILS = new { ADVICE_MANAGEMENT_NOTE = "Review" } }).Expect(202);
            using (var db = Api.Db())
            {
                var row = db.EXAMINATIONs.Find(id);
                Assert.Equal("Review", row.ADVICE_MANAGEMENT_NOTE);
                Assert.Equal(Api.User, row.USER_EDITED);
            }
        }

        [Fact]
        public void ExaminationChecksAndFinalisedExaminationAnswers880()
        {
            // `9:00` lacks the two-digit hour and the AM/PM part, and it is refused with code 203.
            var bad = new { OPTOMETRIST_ID = 600, PATIENT_ID = 600, BRANCH_IDENTIFIER = "MAIN", EXAM_DATE = "2031-03-05", EXAM_TIME = "9:00" };
            Assert.Equal("203", (string) Api.Send("POST", "Examination", bad).Expect(400)["error"]["code"]);
            Assert.Equal("202", (string) Api.Send("POST", "Examination", new { OPTOMETRIST_ID = 600, PATIENT_ID = 99999, BRANCH_IDENTIFIER = "MAIN", EXAM_DATE = "2031-03-05", EXAM_TIME = "09:00 AM" }).Expect(400)["error"]["code"]);
            long id;
            // A finalised examination is inserted directly, and any later PATCH of it is refused
            // with 880.
            using (var db = Api.Db())
            {
                var row = new EXAMINATION { PATIENT_ID = 600, BRANCH_IDENTIFIER = "MAIN", USER_IDENTIFIER = "OPT1", EXAM_DATE = new DateTime(2030, 1, 1), EXAM_TIME = "10:00 AM", FINALISED = true };
                db.EXAMINATIONs.Add(row);
                db.SaveChanges();
                id = row.ID;
            }
            Assert.Equal("880", (string) Api.Send("PATCH", $"Examination({id})", new { DETAILS = new { COMPLAINT_NOTE = "x" } }).Expect(400)["error"]["code"]);
        }

        [Fact]
        public void ExaminationsListByKeyAndOptometrist()
        {
            // Examination 600 is demo data: a filtered list and a lookup by key both return it.
            var list = Api.Send("GET", "Examinations?$filter=ID eq 600").Expect(200);
            Assert.Equal("OPT1", (string) list["value"][0]["USER_IDENTIFIER"]);
            Assert.Equal("10:00 AM", (string) Api.Send("GET", "Examinations(600)").Expect(200)["EXAM_TIME"]);
            // The `Optometrist` navigation returns the user record with ID 600.
            var optometrist = Api.Send("GET", "Examinations(600)/Optometrist").Expect(200);
            Assert.Equal(600, (int) optometrist["ID"]);
            Assert.Equal("Olivia", (string) optometrist["GIVEN_NAME"]);
            Api.Send("GET", "Examinations(99999)").Expect(404);
        }

        [Fact]
        public void AppSetupAddsThenUpdatesTheRowOfUserAndBranch()
        {
            var setup = new { APP_SETUP = new { BRANCH_IDENTIFIER = "EAST", DEFAULT_DURATION = 30, DEFAULT_APP_TYPE = "COMP", MONACTIVE = true, MONSTART = "09:00 AM", MONFIN = "05:00 PM", TUESTART = "09:00 AM" } };
            // The first setup for user `OPT1` and branch EAST creates a row and answers 201.
            long id = (long) Api.Send("POST", "Optometrist(600)/Default.AppSetup", setup).Expect(201)["ID"];
            var again = new { APP_SETUP = new { BRANCH_IDENTIFIER = "EAST", DEFAULT_DURATION = 15, MONACTIVE = false } };
            // A second POST for the same user and branch answers 202 with the same ID. Fields it
            // omits are cleared: `MONSTART` becomes `12:00 AM` and `DEFAULT_APP_TYPE` becomes
            // empty. The row is replaced, not merged.
            Assert.Equal(id, (long) Api.Send("POST", "Optometrist(600)/Default.AppSetup", again).Expect(202)["ID"]);
            using (var db = Api.Db())
            {
                var row = db.USER_APPSETUP.Single(s => s.USER_IDENTIFIER == "OPT1" && s.BRANCH_IDENTIFIER == "EAST");
                Assert.Equal(15, row.DEFAULT_DURATION);
                Assert.Equal("12:00 AM", row.MONSTART);
                Assert.Equal("", row.DEFAULT_APP_TYPE);
            }
            var late = new { APP_SETUP = new { BRANCH_IDENTIFIER = "EAST", DEFAULT_DURATION = 30, MONACTIVE = true, MONSTART = "05:00 PM", MONFIN = "09:00 AM" } };
            // A Monday start after its finish is refused with 871.
            Assert.Equal("871", (string) Api.Send("POST", "Optometrist(600)/Default.AppSetup", late).Expect(400)["error"]["code"]);
            var odd = new { APP_SETUP = new { BRANCH_IDENTIFIER = "EAST", DEFAULT_DURATION = 7 } };
            // A default duration of 7 is refused with 203, while 15 and 30 are accepted above.
            Assert.Equal("203", (string) Api.Send("POST", "Optometrist(600)/Default.AppSetup", odd).Expect(400)["error"]["code"]);
        }

        [Fact]
        public void AppAdjustEditsTheDaysRowAndChecksOptometristAndTimes()
        {
            var adjust = new { APP_ADJUST = new { BRANCH_IDENTIFIER = "EAST", ADJUST_DATE = "2031-04-01T00:00:00Z", ADJUST_START = "09:00 AM", ADJUST_FINISH = "12:00 PM" } };
            // The first adjustment for 1 April creates the day's row.
            long id = (long) Api.Send("POST", "Optometrist(600)/Default.AppAdjust", adjust).Expect(201)["ID"];
            // Another time of the same day finds the same row.
            var sameDay = new { APP_ADJUST = new { BRANCH_IDENTIFIER = "EAST", ADJUST_DATE = "2031-04-01T15:00:00Z", ADJUST_START = "10:00 AM", ADJUST_FINISH = "01:00 PM", INACTIVE = true } };
            // The row is matched by day, so the later time on the same date updates that row with
            // the new times and the inactive flag.
            Assert.Equal(id, (long) Api.Send("POST", "Optometrist(600)/Default.AppAdjust", sameDay).Expect(202)["ID"]);
            using (var db = Api.Db())
            {
                var row = db.USER_APP_ADJUST.Single(a => a.USER_IDENTIFIER == "OPT1" && a.BRANCH_IDENTIFIER == "EAST");
                Assert.Equal("10:00 AM", row.ADJUST_START);
                Assert.True(row.INACTIVE);
            }

            // Optometrist 601 gets code 870 for the same body, while an ID with no optometrist at
            // all gets 404.
            Assert.Equal("870", (string) Api.Send("POST", "Optometrist(601)/Default.AppAdjust", adjust).Expect(400)["error"]["code"]);
            var backwards = new { APP_ADJUST = new { BRANCH_IDENTIFIER = "EAST", ADJUST_DATE = "2031-04-02T00:00:00Z", ADJUST_START = "12:00 PM", ADJUST_FINISH = "12:00 PM" } };
            // A start equal to its finish (12:00 PM to 12:00 PM) counts as backwards and answers
            // 871.
            Assert.Equal("871", (string) Api.Send("POST", "Optometrist(600)/Default.AppAdjust", backwards).Expect(400)["error"]["code"]);
            Api.Send("POST", "Optometrist(99999)/Default.AppAdjust", adjust).Expect(404);
        }
    }
}
