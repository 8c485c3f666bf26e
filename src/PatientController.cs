/*
 * Creates and updates patient records through OData POST, PUT and PATCH, all of which go through
 * one shared ProcessRequest path. That path checks access, turns the request into a PatientModel
 * and validates it against the system settings and reference tables. It then copies the model onto
 * a PATIENT entity and saves it. On edits, the stored patient is first projected into a model by
 * Transform, the delta is applied to that model, and it is validated and copied back by Transfer.
 * On creation, Transfer fills any blank contact preferences from the ordered fallbacks in the
 * system settings. Validation failures leave their details in the shared error field, which
 * ProcessRequest turns into a 400 response.
 */
using Common.ErrorHandling;
using Common.Utils.Http;
using Microsoft.AspNet.OData;
using SolneLia.Models;
using SolneLia.Utils;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using Common.Enums;
using ErrorGeneratorLocal = SolneLia.Utils.ErrorGeneratorLocal;

namespace SolneLia.Controllers
{
	public class PatientController : BaseODataController
	{
		/// <summary>
		/// The first SYSTEMSETTINGS row, read once per controller instance. Its VALIDATE_* flags
		/// decide which fields ModelIsValid requires, and its PREF_* values drive the
		/// contact-preference fallbacks.
		/// </summary>
		private SYSTEMSETTING Settings { get; }

		public PatientController()
		{
			Settings = db.SYSTEMSETTINGS.FirstOrDefault();
		}

		/// <summary>
		/// Creates a patient. The key is 0 because the new ID does not exist until the row is
		/// saved.
		/// </summary>
		public async Task<IHttpActionResult> Post(PatientModel model)
		{
			return await ProcessRequest(0L, null, model, HttpMethodType.POST).ConfigureAwait(false);
		}

		/// <summary>
		/// Replaces a patient using Delta PUT semantics, where properties the client did not send
		/// are reset to their defaults on the model.
		/// </summary>
		public async Task<IHttpActionResult> Put([FromODataUri] long key, Delta<PatientModel> delta)
		{
			return await ProcessRequest(key, delta, null, HttpMethodType.PUT).ConfigureAwait(false);
		}

		[AcceptVerbs("PATCH", "MERGE")]
		public async Task<IHttpActionResult> Patch([FromODataUri] long key, Delta<PatientModel> delta)
		{
			// Applies only the properties that changed in the delta. MERGE is accepted as an alias
			// for PATCH.
			return await ProcessRequest(key, delta, null, HttpMethodType.PATCH).ConfigureAwait(false);
		}

		/// <summary>
		/// Shared pipeline for all three verbs. It authenticates the user, validates the input, and
		/// maps it onto a PATIENT that is new for POST or loaded by key for PUT and PATCH.
		/// SaveChangesAsync receives the key, the entity and the verb. An unknown key returns 404
		/// before any validation runs.
		/// </summary>
		private async Task<IHttpActionResult> ProcessRequest(long key, Delta<PatientModel> delta, PatientModel model, HttpMethodType method)
		{
			AuthenticateUser(ApiResource.Patients, method);

			var patient = new PATIENT();

			switch (method)
			{
				// For a new patient there are no changed-property names, so ModelIsValid receives
				// null and checks every field. The main-contact flag comes from the incoming
				// model.
				case HttpMethodType.POST:
					// If no model is provided (i.e. form data), treat it as a bad request.
					if (RequestIsInvalid(model))
						throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

					// if the model failed validation, treat it as bad request.
					if (!ModelIsValid(model, null, model.MAIN_CONTACT.GetValueOrDefault()))
						throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

					Transfer(model, patient, method);
					db.PATIENTs.Add(patient);
					break;
				// PUT and PATCH share this branch and differ only in how the delta is applied to
				// the model built from the stored row.
				case HttpMethodType.PUT:
				case HttpMethodType.PATCH:

					// If no delta is provided (i.e. form data), treat it as a bad request.
					if (RequestIsInvalid(delta))
						throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

					// Enable lazy loading
					db.Configuration.LazyLoadingEnabled = true;

					// Find the specified patient.
					patient = await db.PATIENTs.FindAsync(key).ConfigureAwait(false);

					// If the patient cannot be found, tell the caller they've requested an
					// unknown resource.
					if (patient == null)
						return NotFound();

					// Runs before the delta is applied or any field of the tracked entity is
					// changed.
					await CheckRecordIsLockedAsync("PATIENT", key).ConfigureAwait(false);

					// Apply the patch to the patient model.
					model = Transform(patient);
					// The delta is applied to a projected model rather than to the entity, so
					// validation and Transfer's normalisation run before anything reaches the
					// PATIENT.
					if (method == HttpMethodType.PUT)
						delta.Put(model);
					else
						delta.Patch(model);
					// Pins the ID to the URL key whatever the delta carried. The inactive-patient
					// rules in ModelIsValid query invoices, orders and appointments by this ID.
					model.ID = key;

					// The changed names limit the Medicare checks in ModelIsValid to fields the
					// client touched. The main-contact flag is taken from the stored patient, not
					// the incoming one.
					if (!ModelIsValid(model, delta?.GetChangedPropertyNames(), patient.MAIN_CONTACT.GetValueOrDefault()))
						throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

					// Must run before Transfer, which overwrites patient.PREF_MARKETING. At this
					// point the entity still holds the old value and the model holds the new one.
					if (model.PREF_MARKETING != patient.PREF_MARKETING)
					{
						// Adds an audit row alongside the patient change, stamped with the user
						// and the location "API", recording old and new values.
						db.MARKETING_STATUS_LOG.Add(new MARKETING_STATUS_LOG
						{
							DATE_ADDED = GetLanlazoAddEditDate(),
							USER_ADDED = Username,
							LOCATION = "API",
							PATIENT_ID = patient.ID,
							LOG = $"Preference changed from {patient.PREF_MARKETING} to {model.PREF_MARKETING}"
						});
					}

					Transfer(model, patient, method);
					break;
			}

			// POST reaches this line with key 0 and a newly added entity. PUT and PATCH reach it
			// with the tracked entity already updated in place.
			return await SaveChangesAsync(key, patient, method).ConfigureAwait(false);
		}

		/// <summary>
		/// Runs the checks in order and returns false at the first failure, leaving the error field
		/// set either by a helper or directly here. The model is modified in place because the
		/// Medicare fields are trimmed. changedPropertyNames is null for POST and holds the delta's
		/// changed names for PUT and PATCH.
		/// </summary>
		private bool ModelIsValid(PatientModel model, IEnumerable<string> changedPropertyNames, bool isMainContact)
		{
			// The reference controller serves the gender and contact-method lookups and is
			// disposed when validation ends.
			using (var staticReferenceController = new StaticReferenceCodeController())
			{
				// Required fields
				if (ValueIsMissing(nameof(model.SURNAME), model.SURNAME, changedPropertyNames))
					return false;

				// The optometrist must be an existing user whose USER_TYPE is Optometrist. Any
				// other user ID fails as not found.
				if (ValueIsNotFound(nameof(model.OPTOMETRIST_ID),
					db.USERS.Any(u => u.ID.Equals(model.OPTOMETRIST_ID) && u.USER_TYPE.Equals((long)UserType.Optometrist)), 
					changedPropertyNames))
					return false;

				// The branch identifier is checked for presence first, then for existence in
				// BRANCHes.
				if (ValueIsMissing(nameof(model.BRANCH_IDENTIFIER), model.BRANCH_IDENTIFIER, changedPropertyNames))
					return false;

				if (ValueIsNotFound(nameof(model.BRANCH_IDENTIFIER),
					db.BRANCHes.Any(b => b.IDENTIFIER.Equals(model.BRANCH_IDENTIFIER)),
					changedPropertyNames))
					return false;

				// Each VALIDATE_* setting equal to "C" makes the matching field required. Any
				// other value skips only the required check, not the format or lookup checks
				// further down.
				if (Settings.VALIDATE_PATIENT_GENDER == "C" && ValueIsMissing(nameof(model.GENDER),model.GENDER, changedPropertyNames))
					return false;

				// A non-blank gender must match at least one entry in the person-gender lookup.
				if (!string.IsNullOrWhiteSpace(model.GENDER) && ValueIsNotAllowed(nameof(model.GENDER), staticReferenceController.GetPersonGender(model.GENDER).Any(), changedPropertyNames))
					return false;

				// BIRTHDATE is nullable, so it is converted to a string for the shared
				// missing-value check. A null date becomes null.
				if (Settings.VALIDATE_PATIENT_BIRTHDATE == "C" && ValueIsMissing(nameof(model.BIRTHDATE), model.BIRTHDATE?.ToString(), changedPropertyNames))
					return false;

				if (Settings.VALIDATE_PATIENT_MOBILENUMBER == "C" && ValueIsMissing(nameof(model.MOBILE_PHONE), model.MOBILE_PHONE, changedPropertyNames))
					return false;

				if (Settings.VALIDATE_PATIENT_EMAILADDRESS == "C" && ValueIsMissing(nameof(model.EMAIL), model.EMAIL, changedPropertyNames))
					return false;

				// With the flag on, all four residential address parts are required. The first
				// missing part stops the chain.
				if (Settings.VALIDATE_PATIENT_RESIDENTIAL_ADDRESS == "C" && (ValueIsMissing(nameof(model.RESIDENT_ADDRESS), model.RESIDENT_ADDRESS, changedPropertyNames)
					|| ValueIsMissing(nameof(model.RESIDENT_SUBURB), model.RESIDENT_SUBURB, changedPropertyNames)
					|| ValueIsMissing(nameof(model.RESIDENT_STATE), model.RESIDENT_STATE, changedPropertyNames)
					|| ValueIsMissing(nameof(model.RESIDENT_POSTCODE), model.RESIDENT_POSTCODE, changedPropertyNames)
					))
					return false;

				// Field lengths
				if (!string.IsNullOrEmpty(model.MOBILE_PHONE) && ValueIsTooLong(nameof(model.MOBILE_PHONE), model.MOBILE_PHONE, 12, changedPropertyNames))
					return false;

				// Lengths are only checked when a value is present. The limits are 12 characters
				// for the mobile number above and 15 for home and office numbers.
				if (!string.IsNullOrEmpty(model.HOME_PHONE) && ValueIsTooLong(nameof(model.HOME_PHONE), model.HOME_PHONE, 15, changedPropertyNames))
					return false;

				if (!string.IsNullOrEmpty(model.OFFICE_PHONE) && ValueIsTooLong(nameof(model.OFFICE_PHONE), model.OFFICE_PHONE, 15, changedPropertyNames))
					return false;

				// String containing references
				if (!string.IsNullOrWhiteSpace(model.PREF_APPOINTMENTS) && ValueIsNotAllowed(nameof(model.PREF_APPOINTMENTS), staticReferenceController.GetContactMethods(model.PREF_APPOINTMENTS).Any(s => s.IS_APPOINTMENTS), changedPropertyNames))
					return false;

				// Each preference must name a contact method that the lookup marks as usable for
				// that purpose. For example, PREF_MARKETING needs IS_MARKETING set and
				// PREF_RECALLSUB needs IS_RECALLSUB set.
				if (!string.IsNullOrWhiteSpace(model.PREF_MARKETING) && ValueIsNotAllowed(nameof(model.PREF_MARKETING), staticReferenceController.GetContactMethods(model.PREF_MARKETING).Any(s => s.IS_MARKETING), changedPropertyNames))
					return false;

				if (!string.IsNullOrWhiteSpace(model.PREF_ORDERCOLL) && ValueIsNotAllowed(nameof(model.PREF_ORDERCOLL), staticReferenceController.GetContactMethods(model.PREF_ORDERCOLL).Any(s => s.IS_ORDERCOLL), changedPropertyNames))
					return false;

				if (!string.IsNullOrWhiteSpace(model.PREF_RECALLINT) && ValueIsNotAllowed(nameof(model.PREF_RECALLINT), staticReferenceController.GetContactMethods(model.PREF_RECALLINT).Any(s => s.IS_RECALLINT), changedPropertyNames))
					return false;

				if (!string.IsNullOrWhiteSpace(model.PREF_RECALLSUB) && ValueIsNotAllowed(nameof(model.PREF_RECALLSUB), staticReferenceController.GetContactMethods(model.PREF_RECALLSUB).Any(s => s.IS_RECALLSUB), changedPropertyNames))
					return false;

				if (!string.IsNullOrWhiteSpace(model.PREF_TELEPHONE) && ValueIsNotAllowed(nameof(model.PREF_TELEPHONE), staticReferenceController.GetContactMethods(model.PREF_TELEPHONE).Any(s => s.IS_TELEPHONE), changedPropertyNames))
					return false;

				// References
				if (!string.IsNullOrWhiteSpace(model.OCCUPATION) && ValueIsNotFound(nameof(model.OCCUPATION), db.OCCUPATIONS.Any(p => p.NAME.Equals(model.OCCUPATION)), changedPropertyNames))
					return false;

				// The required check comes before the lookup, so a blank source fails as missing
				// rather than as not found.
				if (Settings.VALIDATE_PATIENT_SOURCE == "C" && ValueIsMissing(nameof(model.SOURCE), model.SOURCE, changedPropertyNames))
					return false;

				if (!string.IsNullOrWhiteSpace(model.SOURCE) && ValueIsNotFound(nameof(model.SOURCE), db.SOURCES.Any(p => p.NAME.Equals(model.SOURCE)), changedPropertyNames))
					return false;

				// Health fund information
				if (Settings.VALIDATE_PATIENT_HEALTHFUND == "C" && ValueIsMissing(nameof(model.HEALTHFUND_IDENTIFIER), model.HEALTHFUND_IDENTIFIER, changedPropertyNames))
					return false;

				// A non-blank health fund identifier must match an existing HEALTH_FUNDS
				// identifier.
				if (!string.IsNullOrWhiteSpace(model.HEALTHFUND_IDENTIFIER) && ValueIsNotFound(nameof(model.HEALTHFUND_IDENTIFIER), db.HEALTH_FUNDS.Any(p => p.IDENTIFIER.Equals(model.HEALTHFUND_IDENTIFIER)), changedPropertyNames))
					return false;

				if (Settings.VALIDATE_HEALTH_FUND_NUMBER == "C" && ValueIsMissing(nameof(model.MEMBER_NUMBER), model.MEMBER_NUMBER, changedPropertyNames))
					return false;

				if (Settings.VALIDATE_HEALTH_FUND_REFERENCE == "C" && ValueIsMissing(nameof(model.HEALTHFUND_REFNO), model.HEALTHFUND_REFNO?.ToString(), changedPropertyNames))
					return false;

				// medicare information
				model.MEDICARE_EXPIRY = model.MEDICARE_EXPIRY?.Trim();
				// Both Medicare values are trimmed on the model itself. Transfer therefore stores
				// the trimmed text, and the checks below never see surrounding spaces.
				model.MEDICARE_NUMBER = model.MEDICARE_NUMBER?.Trim();

				// The expiry is checked on POST and whenever an edit changed it. An unchanged
				// expiry on an edit is not re-checked.
				if ((changedPropertyNames == null || changedPropertyNames.Contains(nameof(model.MEDICARE_EXPIRY))) &&
				    !string.IsNullOrWhiteSpace(model.MEDICARE_EXPIRY))
				{
					// The expiry must have the form month/two-digit year. For "05/27" it parses as
					// 1 May 2027 in en-AU day/month order, then one month is added, giving 1 June
					// 2027. The value is rejected only when that date is before today, so the card
					// passes through the end of May. "5/2027" builds a year of "202027" and fails
					// to parse. "05/27/1" has three parts and fails.
					var parts = model.MEDICARE_EXPIRY.Split('/');
					if (parts.Length != 2 ||
					    !DateTime.TryParse("01/" + parts[0] + "/20" + parts[1], new CultureInfo("en-AU"),
						    DateTimeStyles.AssumeLocal, out var date) ||
					    date.AddMonths(1) < DateTime.Today)
					{
						// Set directly because this check does not go through a helper that fills
						// the error.
						error = ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsNotAllowed(nameof(model.MEDICARE_EXPIRY)));
						return false;
					}
				}

				// The required check runs after the expiry check and before the number's own
				// format check.
				if (Settings.VALIDATE_PATIENT_MEDICARENUMBER == "C" && ValueIsMissing(nameof(model.MEDICARE_NUMBER), model.MEDICARE_NUMBER, changedPropertyNames))
					return false;

				// The number is checked on POST and whenever an edit changed it. It must pass the
				// shared Medicare validator as well as being non-blank.
				if ((changedPropertyNames == null || changedPropertyNames.Contains(nameof(model.MEDICARE_NUMBER))) &&
				    !string.IsNullOrWhiteSpace(model.MEDICARE_NUMBER) && !Common.Utils.Validation.IsValidMedicareNumber(model.MEDICARE_NUMBER, "MEDICARE_VALIDATION_KEY_PLACEHOLDER"))
				{
					error = ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsNotAllowed(nameof(model.MEDICARE_NUMBER)));
					return false;
				}

				// MEDICARE_REFNO is not a string, so it is converted for the shared missing-value
				// check.
				if (Settings.VALIDATE_PATIENT_MEDICAREREFERENCE == "C" && ValueIsMissing(nameof(model.MEDICARE_REFNO), model.MEDICARE_REFNO?.ToString(), changedPropertyNames))
					return false;

				// Inactive patient rules
				if (changedPropertyNames != null && changedPropertyNames.Contains(nameof(model.INACTIVE)) && model.INACTIVE)
				{
					// These rules apply only when an edit sets INACTIVE to true. They never run on
					// POST, because changedPropertyNames is null there. Each blocking condition
					// returns its own code from 890 to 895, and only the first one met is
					// reported.
					var basePrefix = "The Patient cannot be set to Inactive,";

					// Balance equals the sum of invoice totals minus the sum of receipts paid. The
					// casts to decimal? make an empty table yield null, which then becomes 0. For
					// example, invoices of 150 and 50 with one receipt of 200 give a balance of 0,
					// which is allowed, while a receipt of 180 leaves 20 and blocks the change.
					var balance = (db.INVOICEs.Where(i => i.PATIENTID == model.ID).Sum(i => (decimal?)i.TOTAL) ?? 0) - (db.RECEIPTS.Where(r => r.PATIENT_ID == model.ID).Sum(r => (decimal?)r.PAID) ?? 0);
					if (balance != 0M)
					{
						error = new ErrorMessageLocal { Code = "890", Message = $"{basePrefix} there is an outstanding balance." };
						return false;
					}

					// An order counts as outstanding when it is not cancelled and has no collected
					// date. A null CANCELLED counts as not cancelled. The same rule applies to
					// contact lens orders and repairs below.
					if (db.SPECTACLE_ORDERS.Any(so => so.PATIENTID == model.ID && (so.CANCELLED != true) && !so.COLLECTED_DATE.HasValue))
					{
						error = new ErrorMessageLocal { Code = "891", Message = $"{basePrefix} there are outstanding spectacle orders." };
						return false;
					}
					
					if (db.CONTACT_LENS_ORDERS.Any(co => co.PATIENTID == model.ID && (co.CANCELLED != true) && !co.COLLECTED_DATE.HasValue))
					{
						error = new ErrorMessageLocal { Code = "892", Message = $"{basePrefix} there are outstanding contact orders." };
						return false;
					}

					if (db.REPAIRS.Any(r => r.PATIENTID == model.ID && (r.CANCELLED != true) && !r.COLLECTED_DATE.HasValue))
					{
						error = new ErrorMessageLocal { Code = "893", Message = $"{basePrefix} there are outstanding repairs." };
						return false;
					}
					
					// For edits this flag comes from the stored patient's MAIN_CONTACT, as passed
					// in by ProcessRequest.
					if (isMainContact)
					{
						error = new ErrorMessageLocal { Code = "894", Message = $"{basePrefix} they are a main contact for a family group." };
						return false;
					}

					// Only appointments starting after the current local time block the change.
					// Earlier appointments today do not.
					if (db.APPOINTMENTs.Any(a => a.PATIENTID == model.ID && a.STARTDATE > DateTime.Now))
					{
						error = new ErrorMessageLocal { Code = "895", Message = $"{basePrefix} there are future appointments." };
						return false;
					}
				}
			}

			// Reached only when no check returned false.
			return true;
		}

		/// <summary>
		/// Projects a stored patient into the API model so a delta can be applied to it. Nulls pass
		/// through unchanged, except in the three cases below.
		/// </summary>
		private PatientModel Transform(PATIENT patient)
		{
			// INACTIVE null becomes false. A stored Medicare expiry that does not parse exactly as
			// MM/yy becomes null, and Transfer then writes that null back. OPTOMETRIST_ID is found
			// by the user's IDENTIFIER and is 0 when no user matches.
			return new PatientModel
			{
				APPOINTMENT_NOTE = patient.APPOINTMENT_NOTE,
				BIRTHDATE = patient.BIRTHDATE,
				BRANCH_IDENTIFIER = patient.BRANCH_IDENTIFIER,
				CHARGE_TO_ADDRESS = patient.CHARGE_TO_ADDRESS,
				CHARGE_TO_NAME = patient.CHARGE_TO_NAME,
				CHARGE_TO_POSTCODE = patient.CHARGE_TO_POSTCODE,
				CHARGE_TO_SALUTATION = patient.CHARGE_TO_SALUTATION,
				CHARGE_TO_STATE = patient.CHARGE_TO_STATE,
				CHARGE_TO_SUBURB = patient.CHARGE_TO_SUBURB,
				DVA_DETAILS = patient.DVA_DETAILS,
				DVA_NUMBER = patient.DVA_NUMBER,
				EMAIL = patient.EMAIL,
				GENDER = patient.GENDER,
				GENERAL_NOTES = patient.GENERAL_NOTES,
				GIVEN = patient.GIVEN,
				HEALTHFUND_IDENTIFIER = patient.HEALTHFUND_IDENTIFIER,
				HEALTHFUND_REFNO = patient.HEALTHFUND_REFNO,
				HEARAID_GUID = patient.HEARAID_GUID,
				HOME_PHONE = patient.HOME_PHONE,
				INACTIVE = patient.INACTIVE ?? false,
				IS_BADADDRESS = patient.BADADDRESS,
				IS_BADEMAIL = patient.BADEMAIL,
				IS_BADPHONE = patient.BADPHONE,
				MAIN_CONTACT = patient.MAIN_CONTACT,
				MEDICARE_EXPIRY = DateTime.TryParseExact(patient.MEDICARE_EXPIRY, "MM/yy", new CultureInfo("en-AU"), DateTimeStyles.AssumeLocal, out _) ? patient.MEDICARE_EXPIRY : null,
				MEDICARE_NUMBER = patient.MEDICARE_NUMBER,
				MEDICARE_REFNO = patient.MEDICARE_REFNO,
				MEMBER_NUMBER = patient.MEMBER_NUMBER,
				MIDDLE = patient.MIDDLE,
				MOBILE_PHONE = patient.MOBILE_PHONE,
				NHI_NUMBER = patient.NHI_NUMBER,
				NICKNAME = patient.NICKNAME,
				NOEMAIL = patient.NOEMAIL,
				NOMOBILE = patient.NOMOBILE,
				NO_HEALTHFUND = patient.NO_HEALTHFUND,
				OCCUPATION = patient.OCCUPATION,
				OFFICE_PHONE = patient.OFFICE_PHONE,
				POSTAL_ADDRESS = patient.POSTAL_ADDRESS,
				POSTAL_POSTCODE = patient.POSTAL_POSTCODE,
				POSTAL_STATE = patient.POSTAL_STATE,
				POSTAL_SUBURB = patient.POSTAL_SUBURB,
				PREF_APPOINTMENTS = patient.PREF_APPOINTMENTS,
				PREF_MARKETING = patient.PREF_MARKETING,
				PREF_ORDERCOLL = patient.PREF_ORDERCOLL,
				PREF_RECALLINT = patient.PREF_RECALLINT,
				PREF_RECALLSUB = patient.PREF_RECALLSUB,
				PREF_TELEPHONE = patient.PREF_TELEPHONE,
				REFERENCE = patient.REFERENCE,
				RESIDENT_ADDRESS = patient.RESIDENT_ADDRESS,
				RESIDENT_POSTCODE = patient.RESIDENT_POSTCODE,
				RESIDENT_STATE = patient.RESIDENT_STATE,
				RESIDENT_SUBURB = patient.RESIDENT_SUBURB,
				SALUTATION = patient.SALUTATION,
				SOURCE = patient.SOURCE,
				SPECIAL_NOTE = patient.SPECIAL_NOTE,
				SURNAME = patient.SURNAME,
				TITLE = patient.TITLE,
				OPTOMETRIST_ID = (int)(db.USERS.Where(u => u.IDENTIFIER.Equals(patient.USER_IDENTIFIER)).FirstOrDefault()?.ID ?? 0)
			};
		}

		/// <summary>
		/// Copies the model onto the entity. Audit fields, start date, privacy-policy fields and
		/// contact-preference handling depend on the verb, and the rest is shared.
		/// </summary>
		private void Transfer(PatientModel patientModel, PATIENT patient, HttpMethodType method)
		{
			if (method.Equals(HttpMethodType.POST))
			{
				// Only creation stamps the added fields, clears the edited fields and sets
				// PATIENT_SINCE to today's date.
				patient.DATE_ADDED = GetLanlazoAddEditDate();
				patient.USER_ADDED = Username;
				patient.USER_EDITED = null;
				patient.DATE_EDITED = null;

				patient.PATIENT_SINCE = DateTime.Today;

				// On creation, a blank preference is filled from the settings fallbacks, and it
				// may still end up null for some purposes.
				patient.PREF_APPOINTMENTS = GetPrefAppointmentContactType(patientModel);
				patient.PREF_MARKETING = GetPrefMarketingContactType(patientModel);
				patient.PREF_ORDERCOLL = GetPrefOrderContactType(patientModel);
				patient.PREF_RECALLINT = GetPrefInitRecallContactType(patientModel);
				patient.PREF_RECALLSUB = GetPrefSubRecallContactType(patientModel);
				patient.PREF_TELEPHONE = GetPrefTelephoneContactType(patientModel);

				// The privacy-policy fields are copied only on creation, so edits never change
				// them.
				patient.ADVISED_OF_PRIVACY_POLICY = patientModel.IS_ADVISED_OF_PRIVACY_POLICY;
				patient.ADVISED_OF_PRIVACY_POLICY_DATETIME = patientModel.ADVISED_OF_PRIVACY_POLICY_DATETIME;
				patient.ADVISED_OF_PRIVACY_POLICY_USER = patientModel.ADVISED_OF_PRIVACY_POLICY_USER;
			}
			else
			{
				patient.DATE_EDITED = GetLanlazoAddEditDate();
				patient.USER_EDITED = Username;
				// On edits, preferences are copied exactly as they are in the model, and no
				// defaults are filled in.
				patient.PREF_APPOINTMENTS = patientModel.PREF_APPOINTMENTS;
				patient.PREF_MARKETING = patientModel.PREF_MARKETING;
				patient.PREF_ORDERCOLL = patientModel.PREF_ORDERCOLL;
				patient.PREF_RECALLINT = patientModel.PREF_RECALLINT;
				patient.PREF_RECALLSUB = patientModel.PREF_RECALLSUB;
				patient.PREF_TELEPHONE = patientModel.PREF_TELEPHONE;
			}

			patient.APPOINTMENT_NOTE = patientModel.APPOINTMENT_NOTE;
			patient.BADADDRESS = patientModel.IS_BADADDRESS;
			patient.BADEMAIL = patientModel.IS_BADEMAIL;
			patient.BADPHONE = patientModel.IS_BADPHONE;
			// Only the date part of the birth date is kept.
			patient.BIRTHDATE = patientModel.BIRTHDATE?.Date;
			patient.BRANCH_IDENTIFIER = patientModel.BRANCH_IDENTIFIER;
			patient.CHARGE_TO_ADDRESS = patientModel.CHARGE_TO_ADDRESS;
			patient.CHARGE_TO_NAME = patientModel.CHARGE_TO_NAME;
			patient.CHARGE_TO_POSTCODE = patientModel.CHARGE_TO_POSTCODE;
			patient.CHARGE_TO_SALUTATION = patientModel.CHARGE_TO_SALUTATION;
			patient.CHARGE_TO_STATE = patientModel.CHARGE_TO_STATE;
			patient.CHARGE_TO_SUBURB = patientModel.CHARGE_TO_SUBURB;
			patient.DVA_DETAILS = patientModel.DVA_DETAILS;
			patient.DVA_NUMBER = patientModel.DVA_NUMBER;
			// When NOEMAIL is true, the email is stored as null whatever was sent. Mobile is
			// handled the same way with NOMOBILE.
			patient.EMAIL = patientModel.NOEMAIL.GetValueOrDefault() ? null : patientModel.EMAIL;
			patient.GENDER = patientModel.GENDER;
			patient.GENERAL_NOTES = patientModel.GENERAL_NOTES;
			patient.GIVEN = patientModel.GIVEN;
			patient.HEALTHFUND_IDENTIFIER = patientModel.HEALTHFUND_IDENTIFIER;
			patient.HEALTHFUND_REFNO = patientModel.HEALTHFUND_REFNO;
			patient.HEARAID_GUID = patientModel.HEARAID_GUID;
			patient.HOME_PHONE = patientModel.HOME_PHONE;
			patient.INACTIVE = patientModel.INACTIVE;
			patient.MAIN_CONTACT = patientModel.MAIN_CONTACT;
			patient.MEDICARE_EXPIRY = patientModel.MEDICARE_EXPIRY;
			patient.MEDICARE_NUMBER = patientModel.MEDICARE_NUMBER;
			patient.MEDICARE_REFNO = patientModel.MEDICARE_REFNO;
			patient.MEMBER_NUMBER = patientModel.MEMBER_NUMBER;
			patient.MIDDLE = patientModel.MIDDLE;
			patient.MOBILE_PHONE = patientModel.NOMOBILE.GetValueOrDefault() ? null : patientModel.MOBILE_PHONE;
			patient.NHI_NUMBER = patientModel.NHI_NUMBER;
			patient.NICKNAME = patientModel.NICKNAME;
			patient.NOEMAIL = patientModel.NOEMAIL;
			patient.NOMOBILE = patientModel.NOMOBILE;
			patient.NO_HEALTHFUND = patientModel.NO_HEALTHFUND;
			patient.OCCUPATION = patientModel.OCCUPATION;
			patient.OFFICE_PHONE = patientModel.OFFICE_PHONE;
			patient.POSTAL_ADDRESS = patientModel.POSTAL_ADDRESS;
			patient.POSTAL_POSTCODE = patientModel.POSTAL_POSTCODE;
			// States and suburbs are trimmed and upper-cased. Street and postcode fields are
			// stored as given.
			patient.POSTAL_STATE = patientModel.POSTAL_STATE?.Trim().ToUpper();
			patient.POSTAL_SUBURB = patientModel.POSTAL_SUBURB?.Trim().ToUpper();
			patient.REFERENCE = patientModel.REFERENCE;
			patient.RESIDENT_ADDRESS = patientModel.RESIDENT_ADDRESS;
			patient.RESIDENT_POSTCODE = patientModel.RESIDENT_POSTCODE;
			patient.RESIDENT_STATE = patientModel.RESIDENT_STATE?.Trim().ToUpper();
			patient.RESIDENT_SUBURB = patientModel.RESIDENT_SUBURB?.Trim().ToUpper();
			patient.SALUTATION = patientModel.SALUTATION;
			patient.SOURCE = patientModel.SOURCE;
			patient.SPECIAL_NOTE = patientModel.SPECIAL_NOTE;
			patient.SURNAME = patientModel.SURNAME;
			patient.TITLE = patientModel.TITLE;
			// Maps the optometrist's numeric user ID back to the user's IDENTIFIER. The value is
			// null when no user has that ID.
			patient.USER_IDENTIFIER = db.USERS.Where(u => u.ID.Equals(patientModel.OPTOMETRIST_ID)).FirstOrDefault()?.IDENTIFIER;
		}

		/// <summary>
		/// Fallback order for the initial recall method. A non-blank value in the model wins.
		/// Otherwise each of the three settings is tried through GetPrefContactType, then SMS if a
		/// mobile number is usable, and finally "Letter". This method never returns null.
		/// </summary>
		private string GetPrefInitRecallContactType(PatientModel patient)
		{
			if (!string.IsNullOrWhiteSpace(patient.PREF_RECALLINT))
				return patient.PREF_RECALLINT;

			// Example: with setting 1 set to "Email" and NOEMAIL true, the result is null. With
			// setting 2 set to "SMS" and a mobile number present, the result is "SMS".
			var contactType = GetPrefContactType(Settings.PREF_RECALLINT_1, patient);
			if (!string.IsNullOrWhiteSpace(contactType))
				return contactType;

			contactType = GetPrefContactType(Settings.PREF_RECALLINT_2, patient);
			if (!string.IsNullOrWhiteSpace(contactType))
				return contactType;

			contactType = GetPrefContactType(Settings.PREF_RECALLINT_3, patient);
			if (!string.IsNullOrWhiteSpace(contactType))
				return contactType;

			if (!patient.NOMOBILE.GetValueOrDefault() && !string.IsNullOrWhiteSpace(patient.MOBILE_PHONE))
				return "SMS";

			return "Letter";
		}

		/// <summary>
		/// Same order as the initial recall method, applied to the subsequent recall settings, and
		/// it also ends with "Letter".
		/// </summary>
		private string GetPrefSubRecallContactType(PatientModel patient)
		{
			if (!string.IsNullOrWhiteSpace(patient.PREF_RECALLSUB))
				return patient.PREF_RECALLSUB;

			var contactType = GetPrefContactType(Settings.PREF_RECALLSUB_1, patient);
			if (!string.IsNullOrWhiteSpace(contactType))
				return contactType;

			contactType = GetPrefContactType(Settings.PREF_RECALLSUB_2, patient);
			if (!string.IsNullOrWhiteSpace(contactType))
				return contactType;

			contactType = GetPrefContactType(Settings.PREF_RECALLSUB_3, patient);
			if (!string.IsNullOrWhiteSpace(contactType))
				return contactType;

			if (!patient.NOMOBILE.GetValueOrDefault() && !string.IsNullOrWhiteSpace(patient.MOBILE_PHONE))
				return "SMS";

			return "Letter";
		}

		/// <summary>
		/// After the three settings, the order-collection fallback tries SMS, home phone, office
		/// phone and then email, and returns null when none of them applies.
		/// </summary>
		private string GetPrefOrderContactType(PatientModel patient)
		{
			if (!string.IsNullOrWhiteSpace(patient.PREF_ORDERCOLL))
				return patient.PREF_ORDERCOLL;

			var contactType = GetPrefContactType(Settings.PREF_ORDERCOLL_1, patient);
			if (!string.IsNullOrWhiteSpace(contactType))
				return contactType;

			contactType = GetPrefContactType(Settings.PREF_ORDERCOLL_2, patient);
			if (!string.IsNullOrWhiteSpace(contactType))
				return contactType;

			contactType = GetPrefContactType(Settings.PREF_ORDERCOLL_3, patient);
			if (!string.IsNullOrWhiteSpace(contactType))
				return contactType;

			// These final checks look only at the no-mobile and no-email flags and the values.
			// They do not use the bad-phone or bad-email flags that GetPrefContactType checks.
			if (!patient.NOMOBILE.GetValueOrDefault() && !string.IsNullOrWhiteSpace(patient.MOBILE_PHONE))
				return "SMS";

			if (!string.IsNullOrWhiteSpace(patient.HOME_PHONE))
				return "Home Phone";

			if (!string.IsNullOrWhiteSpace(patient.OFFICE_PHONE))
				return "Office Phone";

			if (!patient.NOEMAIL.GetValueOrDefault() && !string.IsNullOrWhiteSpace(patient.EMAIL))
				return "Email";

			return null;
		}

		/// <summary>
		/// Uses the same chain as order collection, applied to the appointment settings, and can
		/// also return null.
		/// </summary>
		private string GetPrefAppointmentContactType(PatientModel patient)
		{
			if (!string.IsNullOrWhiteSpace(patient.PREF_APPOINTMENTS))
				return patient.PREF_APPOINTMENTS;

			var contactType = GetPrefContactType(Settings.PREF_APPOINTMENTS_1, patient);
			if (!string.IsNullOrWhiteSpace(contactType))
				return contactType;

			contactType = GetPrefContactType(Settings.PREF_APPOINTMENTS_2, patient);
			if (!string.IsNullOrWhiteSpace(contactType))
				return contactType;

			contactType = GetPrefContactType(Settings.PREF_APPOINTMENTS_3, patient);
			if (!string.IsNullOrWhiteSpace(contactType))
				return contactType;

			if (!patient.NOMOBILE.GetValueOrDefault() && !string.IsNullOrWhiteSpace(patient.MOBILE_PHONE))
				return "SMS";

			if (!string.IsNullOrWhiteSpace(patient.HOME_PHONE))
				return "Home Phone";

			if (!string.IsNullOrWhiteSpace(patient.OFFICE_PHONE))
				return "Office Phone";

			if (!patient.NOEMAIL.GetValueOrDefault() && !string.IsNullOrWhiteSpace(patient.EMAIL))
				return "Email";

			return null;

		}

		/// <summary>
		/// Marketing ends with "Exclude" when neither the model nor any of the three settings
		/// yields a method, so it is never null.
		/// </summary>
		private string GetPrefMarketingContactType(PatientModel patient)
		{
			if (!string.IsNullOrWhiteSpace(patient.PREF_MARKETING))
				return patient.PREF_MARKETING;

			var contactType = GetPrefContactType(Settings.PREF_MARKETING_1, patient);
			if (!string.IsNullOrWhiteSpace(contactType))
				return contactType;

			contactType = GetPrefContactType(Settings.PREF_MARKETING_2, patient);
			if (!string.IsNullOrWhiteSpace(contactType))
				return contactType;

			contactType = GetPrefContactType(Settings.PREF_MARKETING_3, patient);
			if (!string.IsNullOrWhiteSpace(contactType))
				return contactType;

			return "Exclude";
		}

		/// <summary>
		/// The telephone preference falls back to home, office and then mobile phone, with the
		/// mobile returned as "Mobile Phone" rather than "SMS". It returns null when none of these
		/// is present.
		/// </summary>
		private string GetPrefTelephoneContactType(PatientModel patient)
		{
			if (!string.IsNullOrWhiteSpace(patient.PREF_TELEPHONE))
				return patient.PREF_TELEPHONE;

			var contactType = GetPrefContactType(Settings.PREF_TELEPHONE_1, patient);
			if (!string.IsNullOrWhiteSpace(contactType))
				return contactType;

			contactType = GetPrefContactType(Settings.PREF_TELEPHONE_2, patient);
			if (!string.IsNullOrWhiteSpace(contactType))
				return contactType;

			contactType = GetPrefContactType(Settings.PREF_TELEPHONE_3, patient);
			if (!string.IsNullOrWhiteSpace(contactType))
				return contactType;

			if (!string.IsNullOrWhiteSpace(patient.HOME_PHONE))
				return "Home Phone";

			if (!string.IsNullOrWhiteSpace(patient.OFFICE_PHONE))
				return "Office Phone";

			if (!patient.NOMOBILE.GetValueOrDefault() && !string.IsNullOrWhiteSpace(patient.MOBILE_PHONE))
				return "Mobile Phone";

			return null;
		}

		/// <summary>
		/// Returns the named method only if the patient can be reached that way, and returns null
		/// otherwise. A setting value that is null or not one of these names also gives null.
		/// "Exclude" is returned unconditionally.
		/// </summary>
		private string GetPrefContactType(string contactType, PatientModel patient)
		{
			switch (contactType)
			{
				case "SMS":
					if (!patient.NOMOBILE.GetValueOrDefault() && !string.IsNullOrWhiteSpace(patient.MOBILE_PHONE))
						return "SMS";
					break;
				case "Email":
					if (!patient.NOEMAIL.GetValueOrDefault() && !patient.IS_BADEMAIL.GetValueOrDefault() && !string.IsNullOrWhiteSpace(patient.EMAIL))
						return "Email";
					break;
				case "Letter":
					// A letter needs a residential street address not flagged as bad. The suburb,
					// state and postcode are not checked.
					if (!string.IsNullOrWhiteSpace(patient.RESIDENT_ADDRESS) && !patient.IS_BADADDRESS.GetValueOrDefault())
						return "Letter";
					break;
				case "Home Phone":
					if (!patient.IS_BADPHONE.GetValueOrDefault() && !string.IsNullOrWhiteSpace(patient.HOME_PHONE))
						return "Home Phone";
					break;
				case "Office Phone":
					if (!patient.IS_BADPHONE.GetValueOrDefault() && !string.IsNullOrWhiteSpace(patient.OFFICE_PHONE))
						return "Office Phone";
					break;
				case "Mobile Phone":
					if (!patient.NOMOBILE.GetValueOrDefault() && !string.IsNullOrWhiteSpace(patient.MOBILE_PHONE))
						return "Mobile Phone";
					break;
				case "Exclude":
					return "Exclude";
			}

			return null;
		}

		/// <summary>
		/// True when a PATIENT row with this ID exists.
		/// </summary>
		internal override bool ResourceExists(long key)
		{
			return db.PATIENTs.Any(e => e.ID.Equals(key));
		}

		/// <summary>
		/// The record must be a PATIENT. Any other type throws InvalidCastException.
		/// </summary>
		internal override long GetRecordId(object record)
		{
			return ((PATIENT)record).ID;
		}
	}
}
