/*
 * Creates users and partially updates them over OData. Post and Patch both go through
 * ProcessRequest, which authorizes against the Users resource code, validates with ModelIsValid
 * and copies model values onto the USER entity with Transfer. A POST saves inside its own
 * transaction and then fills the new user's screen access rows from the templates for its user
 * type. A PATCH loads the stored user, turns it into a model with Transform, applies the delta to
 * that model and leaves saving to the base SaveChangesAsync. Error details travel through the
 * shared error field, which the failing checks and catch blocks set.
 */
using Common.Utils.Http;
using Microsoft.AspNet.OData;
using SolneLia.Models;
using SolneLia.Utils;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;

namespace SolneLia.Controllers
{
    public class UserController : BaseODataController
    {
        /// <summary>
        /// Creates a user; no key or delta exists yet, so 0 and null are passed.
        /// </summary>
        public async Task<IHttpActionResult> Post(UserModel model)
        {
            return await ProcessRequest(0L, null, model, HttpMethodType.POST).ConfigureAwait(false);
        }

        /// <summary>
        /// Accepts both PATCH and MERGE; key selects the stored user and delta holds only the
        /// properties the client sent.
        /// </summary>
        [
            AcceptVerbs("PATCH", "MERGE")
        ]
        public async Task<IHttpActionResult> Patch([FromODataUri] long key, Microsoft.AspNet.OData.Delta<UserModel> delta)
        {
            return await ProcessRequest(key, delta, null, HttpMethodType.PATCH).ConfigureAwait(false);
        }

        /// <summary>
        /// The POST branch returns from inside the switch, while the PATCH branch breaks out to the
        /// shared save at the end; user is filled differently by each branch.
        /// </summary>
        private async Task<IHttpActionResult> ProcessRequest(long key, Microsoft.AspNet.OData.Delta<UserModel> delta, UserModel model, HttpMethodType method)
        {
            AuthenticateUser(ApiResource.Users, method);

            var user = new USER();
            switch (method)
            {
                case HttpMethodType.POST:
                {
                    // RequestIsInvalid and ModelIsValid fill the shared error field, whose code
                    // and message the thrown OData error carries.
                    if (RequestIsInvalid(model)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);
                    if (!ModelIsValid(model, null, method)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    Transfer(model, user, method, null);

                    // The user insert and the updates to its access rows commit or roll back
                    // together.
                    using (var dbTransaction = db.Database.BeginTransaction())
                    {
                        try
                        {
                            db.USERS.Add(user);
                            // This first save assigns user.ID, which the access query below
                            // filters on, so it must come before that query.
                            await db.SaveChangesAsync().ConfigureAwait(false);

                            // The templates for the user type are loaded once; each access row
                            // found for the new ID then takes ACCESS from the template with the
                            // same SCREENCODE, along with the added date and user.
                            var userAccessesTemplates = db.USER_ACCESS_TEMPLATES.Where(uat => uat.USER_TYPE == model.USER_TYPE).ToList();
                            var userAccesses = db.USERACCESSes.Where(ua => ua.USERID == user.ID).ToList();
                            foreach (var access in userAccesses)
                            {
                                var template = userAccessesTemplates.FirstOrDefault(uat => uat.SCREENCODE == access.SCREENCODE);

                                access.DATE_ADDED = GetLanlazoAddEditDate();
                                access.USER_ADDED = Username;
                                access.ACCESS     = template.ACCESS;
                            }
                            db.SaveChanges();

                            dbTransaction.Commit();
                            return GetActionResult(user.ID, method);
                        }
                        catch (DbEntityValidationException ex) { error = ErrorGeneratorLocal.AppendDbValidationException(ex); }
                        catch (Exception ex) { error = ErrorGeneratorLocal.AppendDbSaveException(ex); }

                        // Reached only when a catch ran: the insert is undone, and the
                        // GetActionResult call below is then made with error already set.
                        dbTransaction.Rollback();
                    }

                    return GetActionResult(user.ID, method);
                }

                case HttpMethodType.PATCH:
                {
                    if (RequestIsInvalid(delta)) throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    db.Configuration.LazyLoadingEnabled = true;

                    // A missing key returns NotFound before the lock check runs.
                    user = await db.USERS.FindAsync(key).ConfigureAwait(false);
                    if (user == null) return NotFound();
                    await CheckRecordIsLockedAsync("USERS", key).ConfigureAwait(false);

                    // The delta is applied to a full model built from the stored row, so
                    // properties the client left out keep their stored values during validation
                    // and transfer.
                    model = Transform(user);
                    delta.Patch(model);

                    if (!ModelIsValid(model, delta?.GetChangedPropertyNames(), method))
                        throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

                    Transfer(model, user, method, delta?.GetChangedPropertyNames());
                    break;
                }
            }

            // Only PATCH reaches this save, because both POST paths return inside the switch.
            return await SaveChangesAsync(key, user, method).ConfigureAwait(false);
        }

        private bool ModelIsValid(UserModel model, IEnumerable<string> changedPropertyNames, HttpMethodType method)
        {
            if (method.Equals(HttpMethodType.POST))
            {
                // Only POST requires IDENTIFIER and USERNAME and rejects a value already in USERS,
                // compared after trimming the new value; for example, " jdoe " matches a stored
                // "jdoe".
                if (ValueIsMissing(nameof(UserModel.IDENTIFIER), model.IDENTIFIER, changedPropertyNames) ||
                    ValueExists(nameof(UserModel.IDENTIFIER), db.USERS.Any(u => u.IDENTIFIER.Equals(model.IDENTIFIER.Trim())), changedPropertyNames) ||
                    ValueIsMissing(nameof(UserModel.USERNAME), model.USERNAME, changedPropertyNames) ||
                    ValueExists(nameof(UserModel.USERNAME), db.USERS.Any(u => u.USERNAME.Equals(model.USERNAME.Trim())), changedPropertyNames))
                    return false;
            }

            // These checks apply to both methods; changedPropertyNames is null for POST and holds
            // the delta's changed names for PATCH.
            if (ValueIsMissing(nameof(UserModel.GIVEN_NAME), model.GIVEN_NAME, changedPropertyNames) ||
                ValueIsMissing(nameof(UserModel.SURNAME), model.SURNAME, changedPropertyNames) ||
                ValueIsMissing(nameof(UserModel.USER_TYPE), model.USER_TYPE, changedPropertyNames) ||
                ValueIsMissing(nameof(UserModel.SURNAME), model.SURNAME, changedPropertyNames) ||
                ValueIsMissing(nameof(UserModel.PASSWORD), model.PASSWORD, changedPropertyNames))
                return false;

            // USER_TYPE passes only if the reference controller returns at least one user type for
            // it; the controller is disposed once the check ends.
            using (var referenceController = new StaticReferenceIdController())
                if (ValueIsNotAllowed(nameof(UserModel.USER_TYPE), (referenceController.GetUserTypes(model.USER_TYPE)).Any(), changedPropertyNames))
                    return false;

            return true;
        }

        /// <summary>
        /// Nullable flags become false when unset, and USER_TYPE is cast to int; PASSWORD holds the
        /// stored, already encrypted value.
        /// </summary>
        private UserModel Transform(USER user)
        {
            return new UserModel
            {
                ID = user.ID,
                IDENTIFIER = user.IDENTIFIER,
                EMAIL_ADDRESS = user.EMAILADDRESS,
                EXTERNAL_USER_ID = user.EXTERNAL_USER_ID,
                GIVEN_NAME = user.GIVEN_NAME,
                INACTIVE = user.INACTIVE.GetValueOrDefault(),
                IS_ADMINISTRATOR = user.IS_ADMINISTRATOR,
                IS_ROAMING_USER = user.ROAMING_USER.GetValueOrDefault(),
                PASSWORD = user.PASSWORD,
                SURNAME = user.SURNAME,
                USER_TYPE = (int) user.USER_TYPE,
                USE_APPBOOK = user.USEAPPBOOK.GetValueOrDefault()
            };
        }

        /// <summary>
        /// POST fills the audit columns for adding and sets fixed defaults, PATCH fills the audit
        /// columns for editing, and both then copy the shared fields.
        /// </summary>
        private void Transfer(UserModel model, USER user, HttpMethodType method, IEnumerable<string> changedPropertyNames)
        {
            var cipher = new Common.Utils.Encryption("<encryption-key>", "<encryption-password>");
            if (method.Equals(HttpMethodType.POST))
            {
                user.DATE_ADDED = GetLanlazoAddEditDate();
                user.USER_ADDED = Username;
                user.USER_EDITED = null;
                user.DATE_EDITED = null;
                user.IDENTIFIER = model.IDENTIFIER;
                user.USERNAME = model.USERNAME;
                // A new user starts with exam template 0 and every email, search, suppression and
                // favourites preference switched off.
                user.DEFAULT_EXAM_TEMPLATE = 0;
                user.EMAILSMTPAUTH = false;
                user.EMAILNOSSL = false;
                user.EMAILSTARTTLS = false;
                user.SUP_UPD_PAT_OPTOM = false;
                user.PATIENT_SEARCH_ALL_BRANCH = false;
                user.PATIENT_SEARCH_SUPPRESS_INACTIVE_PATIENTS = false;
                user.USER_DISPLAY_FAVOURITES = false;
                user.USER_SUPPRESS_INACTIVE_STOCK = false;
                user.USER_INCLUDE_ZERO_LEVEL_ITEMS = false;
                user.PROMPT_CONSULT_INVOICE = false;
                user.NOAPPDUPS = false;
                user.BRAVAVEL_LAB_USER = false;
                user.ROAMING_USER = false;
                user.SUPPRESS_OBSOLETE_FRAMES = false;
                user.SUPPRESS_ZERO_LEVEL_FRAMES = false;
                user.SHOW_FAVOURITE_FRAMES_ONLY = false;
                user.SUPPRESS_OBSOLETE_SUNGLASSES = false;
                user.SUPPRESS_ZERO_LEVEL_SUNGLASSES = false;
                user.SHOW_FAVOURITE_SUNGLASSES_ONLY = false;
                user.SUPPRESS_INACTIVE_SPECLENS = false;
                user.SHOW_FAVOURITE_SPECLENS_ONLY = false;
                user.SUPPRESS_INACTIVE_CONTACTLENS = false;
                user.SHOW_FAVOURITE_CONTACTLENS_ONLY = false;
                user.SUPPRESS_INACTIVE_SOLUTIONS = false;
                user.SHOW_FAVOURITE_SOLUTIONS_ONLY = false;
                user.SUPPRESS_INACTIVE_ITEMS = false;
                user.SHOW_FAVOURITE_ITEMS_ONLY = false;
                user.SUPPRESS_INACTIVE_CTINTS = false;
                user.SUPPRESS_INACTIVE_STINTS = false;
                user.SUPPRESS_INACTIVE_ADDONS = false;
                user.SHOW_FAVOURITE_SPEC_TINT_ONLY = false;
                user.SHOW_FAVOURITE_SPEC_ADDON_ONLY = false;
                user.SHOW_FAVOURITE_CONT_TINT_ONLY = false;
                user.PASSWORD = cipher.Encrypt(model.PASSWORD);
            }
            else
            {
                user.DATE_EDITED = Common.Utils.Formats.FormatDate(DateTime.Now, Common.Utils.Formats.DateWithMilliseconds);
                user.USER_EDITED = Username;

                // Only a password the client sent is encrypted; otherwise model.PASSWORD holds the
                // stored value copied by Transform, and encrypting it again would change it.
                if (changedPropertyNames.Contains(nameof(UserModel.PASSWORD)))
                    user.PASSWORD = cipher.Encrypt(model.PASSWORD);
            }

            // Both names are trimmed before FULL_NAME is built, so " Ann " and "Lee " give "Ann
            // Lee".
            user.GIVEN_NAME = model.GIVEN_NAME.Trim();
            user.SURNAME = model.SURNAME.Trim();
            user.FULL_NAME = user.GIVEN_NAME + " " + user.SURNAME;
            user.EMAILADDRESS = model.EMAIL_ADDRESS;
            user.EXTERNAL_USER_ID = model.EXTERNAL_USER_ID;
            user.INACTIVE = model.INACTIVE;
            user.IS_ADMINISTRATOR = model.IS_ADMINISTRATOR;
            user.USEAPPBOOK = model.USE_APPBOOK;
            user.USER_TYPE = model.USER_TYPE;
        }

        /// <summary>
        /// Answers the base controller's existence check with a lookup on the USERS ID.
        /// </summary>
        internal override bool ResourceExists(long key)
        {
            return db.USERS.Any(e => e.ID == key);
        }

        /// <summary>
        /// The record must be a USER; any other type throws InvalidCastException.
        /// </summary>
        internal override long GetRecordId(object record)
        {
            return ((USER) record).ID;
        }
    }
}
