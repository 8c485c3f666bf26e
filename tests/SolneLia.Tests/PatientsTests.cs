/*
 * Tests the patient endpoints and their side tables end to end. PatientTests posts through the API
 * using NewPatient, which merges per-test fields over a valid base body, and checks defaults,
 * field rules, a settings-driven mandatory field and the inactive rules. Its AddPatient inserts
 * rows straight into the database, so the other classes get patients without API validation.
 * PatientsTests covers list and key reads and the SensitiveSearch action, whose And/Or predicate
 * trees are written with single quotes and sent through Search. PatientLinksTests covers category
 * links, interests and notes, each listed by patient key.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using SolneLia.Models;
using Xunit;

namespace SolneLia.Tests
{
    public class PatientTests
    {
        // Demo rows: optometrist user 500, occupation, source, health fund HF500.
        private static object NewPatient(string surname, object extra = null)
        {
            // The base body is a surname, a given name, the MAIN branch and optometrist 500. Merge
            // replaces a property of the same name, so an extra with OPTOMETRIST_ID = 1 overrides
            // 500 instead of adding a second value. The body is returned as JSON text.
            var body = JObject.FromObject(new { SURNAME = surname, GIVEN = "Pat", BRANCH_IDENTIFIER = "MAIN", OPTOMETRIST_ID = 500 });
            if (extra != null)
                body.Merge(JObject.FromObject(extra));
            return body.ToString();
        }

        internal static long AddPatient(string surname, string given = "Pat", DateTime? birthdate = null)
        {
            using (var db = Api.Db())
            {
                var patient = new PATIENT { SURNAME = surname, GIVEN = given, BIRTHDATE = birthdate, BRANCH_IDENTIFIER = "MAIN", EMAIL = surname.ToLower() + "@example.com" };
                db.PATIENTs.Add(patient);
                db.SaveChanges();
                return patient.ID;
            }
        }

        [Fact]
        public void PatientPostStoresThePatientWithDefaultPreferences()
        {
            // The Medicare values here are the accepted forms that the field rules test alters one
            // at a time.
            var json = Api.Send("POST", "Patient", NewPatient("Postman", new
            {
                GENDER = "F", BIRTHDATE = "1981-02-03T00:00:00Z", MOBILE_PHONE = "0400555001", RESIDENT_SUBURB = " glebe ",
                OCCUPATION = "Optical Engineer", SOURCE = "Practice Website", HEALTHFUND_IDENTIFIER = "HF500",
                MEDICARE_NUMBER = "2123456701", MEDICARE_REFNO = 3, MEDICARE_EXPIRY = "07/39"
            })).Expect(201);
            using (var db = Api.Db())
            {
                var patient = db.PATIENTs.Find((long) json["ID"]);
                Assert.Equal("Postman", patient.SURNAME);
                // OPTOMETRIST_ID 500 is stored as that user's identifier, and the suburb " glebe "
                // is trimmed and upper-cased to "GLEBE". MEDICARE_REFNO is held as a double.
                Assert.Equal("OPT500", patient.USER_IDENTIFIER);
                Assert.Equal("GLEBE", patient.RESIDENT_SUBURB);
                Assert.Equal(3d, patient.MEDICARE_REFNO);
                // USER_ADDED is the name of the API user that posted.
                Assert.Equal("DEMO", patient.USER_ADDED);
                // No settings ranks: a usable mobile gives SMS, marketing falls back to Exclude.
                Assert.Equal("SMS", patient.PREF_APPOINTMENTS);
                Assert.Equal("SMS", patient.PREF_RECALLINT);
                Assert.Equal("Exclude", patient.PREF_MARKETING);
                Assert.Equal("Mobile Phone", patient.PREF_TELEPHONE);
            }
        }

        [Fact]
        public void PatientPatchAndPutLogAMarketingPreferenceChange()
        {
            // The patient starts with Email marketing. The PATCH moves it to SMS and sets a
            // nickname, then the PUT sends a full body that again says SMS but has no nickname.
            var id = (long) Api.Send("POST", "Patient", NewPatient("Marketer", new { PREF_MARKETING = "Email", EMAIL = "m@example.com" })).Expect(201)["ID"];
            Api.Send("PATCH", $"Patient({id})", new { PREF_MARKETING = "SMS", NICKNAME = "Marky" }).Expect(202);
            Api.Send("PUT", $"Patient({id})", NewPatient("Marketer", new { PREF_MARKETING = "SMS" })).Expect(202);
            using (var db = Api.Db())
            {
                var patient = db.PATIENTs.Find(id);
                Assert.Equal("SMS", patient.PREF_MARKETING);
                // The PUT replaced the whole record, so the nickname set by the PATCH is gone.
                Assert.Null(patient.NICKNAME);
                Assert.Equal("DEMO", patient.USER_EDITED);
                var log = db.MARKETING_STATUS_LOG.Where(l => l.PATIENT_ID == id).ToList();
                // Only one log row exists. The PATCH's change from Email to SMS is logged, and the
                // PUT, which keeps SMS, adds none.
                Assert.Equal("Preference changed from Email to SMS", Assert.Single(log).LOG);
            }
            // A PATCH to a missing key answers 404.
            Api.Send("PATCH", "Patient(999999)", new { SURNAME = "Nobody" }).Expect(404);
        }

        [Fact]
        public void PatientFieldRulesAnswer400()
        {
            // The codes here are 201 for a missing surname and 202 for an optometrist, branch,
            // occupation or health fund that does not exist. They are 203 for a code outside its
            // list and 204 for the spaced, longer mobile number.
            Assert.Equal("201", (string) Api.Send("POST", "Patient", new { GIVEN = "NoSurname", BRANCH_IDENTIFIER = "MAIN", OPTOMETRIST_ID = 500 }).Expect(400)["error"]["code"]);
            Assert.Equal("202", (string) Api.Send("POST", "Patient", NewPatient("Rules", new { OPTOMETRIST_ID = 1 })).Expect(400)["error"]["code"]);
            Assert.Equal("202", (string) Api.Send("POST", "Patient", NewPatient("Rules", new { BRANCH_IDENTIFIER = "NOWHERE" })).Expect(400)["error"]["code"]);
            // Codes outside their lists: gender, and a contact method not offered for the telephone.
            Assert.Equal("203", (string) Api.Send("POST", "Patient", NewPatient("Rules", new { GENDER = "Z" })).Expect(400)["error"]["code"]);
            Assert.Equal("203", (string) Api.Send("POST", "Patient", NewPatient("Rules", new { PREF_TELEPHONE = "SMS" })).Expect(400)["error"]["code"]);
            Assert.Equal("203", (string) Api.Send("POST", "Patient", NewPatient("Rules", new { PREF_RECALLINT = "Pigeon" })).Expect(400)["error"]["code"]);
            Assert.Equal("202", (string) Api.Send("POST", "Patient", NewPatient("Rules", new { OCCUPATION = "Astronaut" })).Expect(400)["error"]["code"]);
            Assert.Equal("202", (string) Api.Send("POST", "Patient", NewPatient("Rules", new { HEALTHFUND_IDENTIFIER = "NOFUND" })).Expect(400)["error"]["code"]);
            Assert.Equal("204", (string) Api.Send("POST", "Patient", NewPatient("Rules", new { MOBILE_PHONE = "0400 000 000 000" })).Expect(400)["error"]["code"]);
            // Medicare: the check digit, the reference digit, the expiry.
            var medicare = Api.Send("POST", "Patient", NewPatient("Rules", new { MEDICARE_NUMBER = "2123456711" })).Expect(400);
            Assert.Equal("The value is not allowed for MEDICARE_NUMBER!", (string) medicare["error"]["message"]);
            // The accepted number with 0 appended is refused and with 2 appended is accepted.
            // Changing its leading digit to 7 is refused.
            Api.Send("POST", "Patient", NewPatient("Rules", new { MEDICARE_NUMBER = "21234567010" })).Expect(400);
            Api.Send("POST", "Patient", NewPatient("Rules", new { MEDICARE_NUMBER = "7123456701" })).Expect(400);
            Api.Send("POST", "Patient", NewPatient("Rules", new { MEDICARE_NUMBER = "21234567012" })).Expect(201);
            // This MM/YY expiry is refused with code 203, and a year-first form is refused as
            // well. The MM/YY value in the first test is accepted.
            Assert.Equal("203", (string) Api.Send("POST", "Patient", NewPatient("Rules", new { MEDICARE_EXPIRY = "01/20" })).Expect(400)["error"]["code"]);
            Api.Send("POST", "Patient", NewPatient("Rules", new { MEDICARE_EXPIRY = "2039-07" })).Expect(400);
        }

        [Fact]
        public void PatientSettingMakesAFieldMandatory()
        {
            // SYSTEMSETTINGS is shared by every test, so the rule is set inside try/finally and
            // cleared even when an assertion fails. While it is set, a patient post without a
            // gender is refused, as the first assertion shows.
            SetGenderRule("C");
            try
            {
                Assert.Equal("201", (string) Api.Send("POST", "Patient", NewPatient("Mandatory")).Expect(400)["error"]["code"]);
                Api.Send("POST", "Patient", NewPatient("Mandatory", new { GENDER = "M" })).Expect(201);
            }
            finally
            {
                SetGenderRule(null);
            }
            // After the rule is cleared, the same body without a gender is accepted again.
            Api.Send("POST", "Patient", NewPatient("Mandatory")).Expect(201);
        }

        /// <summary>
        /// Writes the gender rule on the first settings row; null clears it.
        /// </summary>
        private static void SetGenderRule(string value)
        {
            using (var db = Api.Db())
            {
                db.SYSTEMSETTINGS.First().VALIDATE_PATIENT_GENDER = value;
                db.SaveChanges();
            }
        }

        [Fact]
        public void PatientCannotBeSetInactiveWithABalanceOrAFutureAppointment()
        {
            // Three patients: one with an invoice larger than its receipts, one with an
            // appointment three days ahead, and one with neither.
            var owing = AddPatient("Owing");
            var booked = AddPatient("Booked");
            var quiet = AddPatient("Quiet");
            using (var db = Api.Db())
            {
                // An invoice of 120 minus a receipt of 70 leaves 50 owing, which blocks setting
                // the patient inactive with code 890.
                db.INVOICEs.Add(new INVOICE { PATIENTID = owing, TOTAL = 120m });
                db.RECEIPTS.Add(new RECEIPT { PATIENT_ID = owing, PAID = 70m });
                db.APPOINTMENTs.Add(new APPOINTMENT { PATIENTID = booked, STARTDATE = DateTime.Now.AddDays(3) });
                db.SaveChanges();
            }
            Assert.Equal("890", (string) Api.Send("PATCH", $"Patient({owing})", new { INACTIVE = true }).Expect(400)["error"]["code"]);
            // The future appointment gives code 895. The third patient is set inactive, and the
            // stored row shows it.
            Assert.Equal("895", (string) Api.Send("PATCH", $"Patient({booked})", new { INACTIVE = true }).Expect(400)["error"]["code"]);
            Api.Send("PATCH", $"Patient({quiet})", new { INACTIVE = true }).Expect(202);
            using (var db = Api.Db())
                Assert.True(db.PATIENTs.Find(quiet).INACTIVE);
        }
    }

    public class PatientsTests
    {
        [Fact]
        public void PatientsListAndByKey()
        {
            // The list filtered by surname must count one. The key read then returns the EMAIL
            // that AddPatient derived.
            var id = PatientTests.AddPatient("Listable");
            var json = Api.Send("GET", "Patients?$filter=SURNAME eq 'Listable'&$count=true").Expect(200);
            Assert.Equal(1, (int) json["@odata.count"]);
            Assert.Equal(id, (long) json["value"][0]["ID"]);
            Assert.Equal("listable@example.com", (string) Api.Send("GET", $"Patients({id})").Expect(200)["EMAIL"]);
            Api.Send("GET", "Patients(999999)").Expect(404);
        }

        /// <summary>
        /// Turns single quotes into double quotes so the search JSON can be written in C# strings
        /// without escaping. Appends any query options to the action URL and passes the client on
        /// to Api.Send.
        /// </summary>
        private static JObject Search(string search, string query = "", int status = 200, System.Net.Http.HttpClient client = null)
        {
            return Api.Send("POST", "Patients/Default.SensitiveSearch" + query, search.Replace('\'', '"'), client).Expect(status);
        }

        [Fact]
        public void SensitiveSearchWithAndAndOrGroupsOnStringsAndDates()
        {
            // Two Searchable patients born ten years apart, and a Findable one born a month after
            // the first.
            var ann = PatientTests.AddPatient("Searchable", "Ann", new DateTime(1985, 6, 1));
            var bob = PatientTests.AddPatient("Searchable", "Bob", new DateTime(1995, 6, 1));
            var cid = PatientTests.AddPatient("Findable", "Cid", new DateTime(1985, 7, 1));

            // And: surname contains, and a birth date range.
            var json = Search("{'Search':{'And':[{'PropertyName':'surname','StringPredicate':{'ContainsVal':'archab'}}," +
                "{'PropertyName':'BIRTHDATE','DatePredicate':{'GreaterOrEqualVal':'1980-01-01T00:00:00Z','LessOrEqualVal':'1989-12-31T00:00:00Z'}}]}}");
            // 'surname' in lower case is accepted as a property name. "archab" is in both
            // Searchable surnames but not in Findable, and the birth range keeps only ann.
            Assert.Equal(new[] { ann }, json["value"].Select(p => (long) p["ID"]));

            // And with a nested Or group, then the query options.
            json = Search("{'Search':{'And':[{'PropertyName':'SURNAME','StringPredicate':{'InVals':['Searchable','Findable']}}," +
                "{'Or':[{'PropertyName':'GIVEN','StringPredicate':{'EqualsVal':'Bob'}},{'PropertyName':'BIRTHDATE','DatePredicate':{'EqualsVal':'1985-07-01T00:00:00Z'}}]}]}}",
                "?$orderby=GIVEN desc&$count=true");
            // InVals admits all three patients. The Or keeps bob by given name and cid by exact
            // birth date, so the count is 2, and GIVEN desc puts cid before bob.
            Assert.Equal(2, (int) json["@odata.count"]);
            Assert.Equal(new[] { cid, bob }, json["value"].Select(p => (long) p["ID"]));

            // Or with a nested And group.
            json = Search("{'Search':{'Or':[{'PropertyName':'GIVEN','StringPredicate':{'EqualsVal':'Cid'}}," +
                "{'And':[{'PropertyName':'SURNAME','StringPredicate':{'EqualsVal':'Searchable'}},{'PropertyName':'EMAIL','StringPredicate':{'ContainsVal':'searchable@'}}," +
                "{'PropertyName':'BIRTHDATE','DatePredicate':{'LessOrEqualVal':'1990-01-01T00:00:00Z'}}]}]}}", "?$orderby=ID");
            // The first branch matches cid. The inner And matches both Searchable patients by
            // surname and email, but the birth cap leaves only ann, since bob is born later.
            // Ordered by ID, ann comes first because she was added before cid.
            Assert.Equal(new[] { ann, cid }, json["value"].Select(p => (long) p["ID"]));
        }

        [Fact]
        public void SensitiveSearchOrGroupTakesADateRangeAndTheNhiNumber()
        {
            var early = PatientTests.AddPatient("Ranged", "Early", new DateTime(1901, 6, 1));
            PatientTests.AddPatient("Ranged", "Late", new DateTime(1950, 6, 1));
            var json = Search("{'Search':{'And':[{'PropertyName':'SURNAME','StringPredicate':{'EqualsVal':'Ranged'}}," +
                "{'Or':[{'PropertyName':'BIRTHDATE','DatePredicate':{'GreaterOrEqualVal':'1901-01-01T00:00:00Z','LessOrEqualVal':'1901-12-31T00:00:00Z'}}]}]}}");
            // An Or group with a single member works inside an And. The range spans only the first
            // patient's birth year.
            Assert.Equal(new[] { early }, json["value"].Select(p => (long) p["ID"]));

            using (var db = Api.Db())
            {
                // NHI_NUMBER is set directly, since AddPatient does not take it.
                db.PATIENTs.Find(early).NHI_NUMBER = "NHI1901";
                db.SaveChanges();
            }
            json = Search("{'Search':{'Or':[{'PropertyName':'NHI_NUMBER','StringPredicate':{'EqualsVal':'NHI1901'}}]}}");
            Assert.Equal(new[] { early }, json["value"].Select(p => (long) p["ID"]));
        }

        [Fact]
        public void SensitiveSearchTakesSelect()
        {
            var id = PatientTests.AddPatient("Selected");
            // $select limits the row to ID and SURNAME, so GIVEN is absent and the indexer gives
            // null.
            var row = Assert.Single(Search("{'Search':{'Or':[{'PropertyName':'SURNAME','StringPredicate':{'EqualsVal':'Selected'}}]}}", "?$select=ID,SURNAME")["value"]);
            Assert.Equal(id, (long) row["ID"]);
            Assert.Equal("Selected", (string) row["SURNAME"]);
            Assert.Null(row["GIVEN"]);
        }

        [Fact]
        public void SensitiveSearchOnAnExactNumber()
        {
            var id = PatientTests.AddPatient("Numbered");
            using (var db = Api.Db())
            {
                db.PATIENTs.Find(id).MEDICARE_REFNO = 7;
                db.SaveChanges();
            }
            // DoublePredicate matches the stored MEDICARE_REFNO of 7. An Or on 7.5 returns
            // nothing.
            var json = Search("{'Search':{'And':[{'PropertyName':'SURNAME','StringPredicate':{'EqualsVal':'Numbered'}}," +
                "{'PropertyName':'MEDICARE_REFNO','DoublePredicate':{'EqualsVal':7}}]}}");
            Assert.Equal(new[] { id }, json["value"].Select(p => (long) p["ID"]));
            json = Search("{'Search':{'Or':[{'PropertyName':'MEDICARE_REFNO','DoublePredicate':{'EqualsVal':7.5}}]}}");
            Assert.Empty(json["value"]);
        }

        [Fact]
        public void SensitiveSearchRefusesMalformedSearches()
        {
            // Codes by shape: 600 for no Search, 601 when both groups are empty, and 602 for a
            // condition with no PropertyName. 603 is for an unknown property or a predicate type
            // that doesn't fit the property, and 604 for a property with no predicate or a nested
            // empty group.
            Assert.Equal("600", (string) Search("{}", status: 400)["error"]["code"]);
            Assert.Equal("601", (string) Search("{'Search':{'And':[],'Or':[]}}", status: 400)["error"]["code"]);
            Assert.Equal("602", (string) Search("{'Search':{'And':[{'StringPredicate':{'EqualsVal':'X'}}]}}", status: 400)["error"]["code"]);
            Assert.Equal("603", (string) Search("{'Search':{'Or':[{'PropertyName':'SHOE_SIZE','StringPredicate':{'EqualsVal':'X'}}]}}", status: 400)["error"]["code"]);
            Assert.Equal("603", (string) Search("{'Search':{'Or':[{'PropertyName':'GIVEN','DatePredicate':{'EqualsVal':'1980-01-01T00:00:00Z'}}]}}", status: 400)["error"]["code"]);
            Assert.Equal("604", (string) Search("{'Search':{'And':[{'PropertyName':'GIVEN'}]}}", status: 400)["error"]["code"]);
            Assert.Equal("604", (string) Search("{'Search':{'And':[{'Or':[]}]}}", status: 400)["error"]["code"]);
        }

        [Fact]
        public void ReaderWithoutUpdateRightSeesAndSearchesNamesOnly()
        {
            // This user gets read rights on one resource code only.
            Api.AddApiUser("PATIENTREADER", "pw", true, new API_ACCESS_LIST { RESOURCE_CODE = "024", SET_READ = true });
            var reader = Api.Client("PATIENTREADER", "pw");
            var id = PatientTests.AddPatient("Private");
            // For the reader, the row comes back with EMAIL null, and a search on EMAIL is refused
            // with 400. The default client may search by email and finds the same patient.
            var json = Search("{'Search':{'Or':[{'PropertyName':'SURNAME','StringPredicate':{'EqualsVal':'Private'}}]}}", client: reader);
            Assert.Equal(id, (long) json["value"][0]["ID"]);
            Assert.Null((string) json["value"][0]["EMAIL"]);
            Search("{'Search':{'Or':[{'PropertyName':'EMAIL','StringPredicate':{'EqualsVal':'private@example.com'}}]}}", status: 400, client: reader);
            Assert.Equal(id, (long) Search("{'Search':{'Or':[{'PropertyName':'EMAIL','StringPredicate':{'EqualsVal':'private@example.com'}}]}}")["value"][0]["ID"]);
        }
    }

    public class PatientLinksTests
    {
        [Fact]
        public void PatientCategoryLinkPostPutPatchAndListByPatient()
        {
            var id = PatientTests.AddPatient("Categorised");
            var other = PatientTests.AddPatient("Recategorised");
            // Links the patient to category 500. A second identical link gives 885, category 599
            // gives 202, and a missing category gives 201.
            var link = (long) Api.Send("POST", "PatientCategoryLink", new { PATIENT_ID = id, PATIENT_CATEGORY_ID = 500 }).Expect(201)["ID"];
            Assert.Equal("885", (string) Api.Send("POST", "PatientCategoryLink", new { PATIENT_ID = id, PATIENT_CATEGORY_ID = 500 }).Expect(400)["error"]["code"]);
            Assert.Equal("202", (string) Api.Send("POST", "PatientCategoryLink", new { PATIENT_ID = id, PATIENT_CATEGORY_ID = 599 }).Expect(400)["error"]["code"]);
            Assert.Equal("201", (string) Api.Send("POST", "PatientCategoryLink", new { PATIENT_ID = id }).Expect(400)["error"]["code"]);

            // The PATCH moves the link to category 501. In PatientCategoryLinks({id}) the key is
            // the patient ID, not the link ID, so the GET lists this patient's links. The stored
            // IDENTIFIER follows the new category.
            Api.Send("PATCH", $"PatientCategoryLink({link})", new { PATIENT_CATEGORY_ID = 501 }).Expect(202);
            var json = Api.Send("GET", $"PatientCategoryLinks({id})").Expect(200);
            Assert.Equal(501, (int) Assert.Single(json["value"])["PATIENT_CATEGORY_ID"]);
            using (var db = Api.Db())
                Assert.Equal("STUDENT", db.PATIENT_CATEGORIES_LINK.Find(link).IDENTIFIER);

            // The PUT moves the link to the other patient and back to category 500. The first
            // patient then has no links, and a filter on PATIENT_ID finds the link under the other
            // one.
            Api.Send("PUT", $"PatientCategoryLink({link})", new { PATIENT_ID = other, PATIENT_CATEGORY_ID = 500 }).Expect(202);
            Assert.Empty(Api.Send("GET", $"PatientCategoryLinks({id})").Expect(200)["value"]);
            json = Api.Send("GET", $"PatientCategoryLinks?$filter=PATIENT_ID eq {other}").Expect(200);
            Assert.Equal(500, (int) Assert.Single(json["value"])["PATIENT_CATEGORY_ID"]);
        }

        [Fact]
        public void PatientInterestPostAndListByPatient()
        {
            var id = PatientTests.AddPatient("Interested");
            // A duplicate interest gives 205, an unlisted name or unknown patient gives 202, and a
            // missing patient gives 201.
            Api.Send("POST", "PatientInterest", new { PATIENT_ID = id, INTEREST_NAME = "Cycling" }).Expect(201);
            Assert.Equal("205", (string) Api.Send("POST", "PatientInterest", new { PATIENT_ID = id, INTEREST_NAME = "Cycling" }).Expect(400)["error"]["code"]);
            Assert.Equal("202", (string) Api.Send("POST", "PatientInterest", new { PATIENT_ID = id, INTEREST_NAME = "Knitting" }).Expect(400)["error"]["code"]);
            Assert.Equal("202", (string) Api.Send("POST", "PatientInterest", new { PATIENT_ID = 999999, INTEREST_NAME = "Cycling" }).Expect(400)["error"]["code"]);
            Assert.Equal("201", (string) Api.Send("POST", "PatientInterest", new { INTEREST_NAME = "Cycling" }).Expect(400)["error"]["code"]);

            // PatientInterests keyed by patient ID lists only this patient's interest. The unkeyed
            // list contains it among others.
            var json = Api.Send("GET", $"PatientInterests({id})").Expect(200);
            Assert.Equal("Cycling", (string) Assert.Single(json["value"])["INTEREST_NAME"]);
            Assert.Contains(Api.Send("GET", "PatientInterests").Expect(200)["value"], i => (long?) i["PATIENT_ID"] == id);
        }

        [Fact]
        public void PatientNotePostAndListByPatient()
        {
            var id = PatientTests.AddPatient("Noted");
            // One note at EAST has a past NOTE_DATE and one at MAIN has none; the second is
            // expected to get today's date.
            Api.Send("POST", "PatientNote", new { PATIENT_ID = id, BRANCH_IDENTIFIER = "EAST", NOTE = "Dated", NOTE_DATE = "2024-02-03" }).Expect(201);
            Api.Send("POST", "PatientNote", new { PATIENT_ID = id, BRANCH_IDENTIFIER = "MAIN", NOTE = "Today" }).Expect(201);
            // A NOTE_DATE two days ahead gives 203, an unknown branch gives 202, and no patient
            // gives 201.
            Assert.Equal("203", (string) Api.Send("POST", "PatientNote", new { PATIENT_ID = id, BRANCH_IDENTIFIER = "MAIN", NOTE_DATE = DateTime.Today.AddDays(2).ToString("yyyy-MM-dd") }).Expect(400)["error"]["code"]);
            Assert.Equal("202", (string) Api.Send("POST", "PatientNote", new { PATIENT_ID = id, BRANCH_IDENTIFIER = "NOWHERE" }).Expect(400)["error"]["code"]);
            Assert.Equal("201", (string) Api.Send("POST", "PatientNote", new { BRANCH_IDENTIFIER = "MAIN" }).Expect(400)["error"]["code"]);

            // Ordered by NOTE_DATE, the dated note comes before the one defaulted to today. Only
            // the date parts are compared.
            var notes = Api.Send("GET", $"PatientNotes({id})?$orderby=NOTE_DATE").Expect(200)["value"];
            Assert.Equal(new[] { "Dated", "Today" }, notes.Select(n => (string) n["NOTE"]));
            Assert.Equal(new DateTime(2024, 2, 3), ((DateTime) notes[0]["NOTE_DATE"]).Date);
            Assert.Equal(DateTime.Today, ((DateTime) notes[1]["NOTE_DATE"]).Date);
            Assert.Contains(Api.Send("GET", "PatientNotes").Expect(200)["value"], n => (long?) n["PATIENT_ID"] == id);
        }
    }
}
