/*
 * Serves as the shared base for OData controllers over one Entity Framework context: it
 * authenticates and authorizes callers against API_ACCESS and API_ACCESS_LIST, validates request
 * values, saves changes and turns failures into OData error responses. A derived controller calls
 * AuthenticateUser first. It then calls validation helpers, which store a failure in the shared
 * error field and return true. It finishes with SaveChangesAsync, which ends in GetActionResult.
 * GetActionResult throws a 400 whenever error is set, so validation and save failures both reach
 * the client through it. ResourceExists and GetRecordId are overridden per entity to support
 * concurrency handling and the returned ID.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web.Http;
using Common.ErrorHandling;
using System.Configuration;
using Common.Utils;
using Common.Utils.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.OData;
using SolneLia.Models;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public class BaseODataController : ODataController
    {
        /// <summary>
        /// Each controller instance gets its own context from GetNewConnection, so the dirty-read
        /// isolation and command timeout apply to every query made through db.
        /// </summary>
        internal readonly LanlazoTouchEntities db = GetNewConnection();
        internal string Username { get; set; }
        internal string Password { get; set; }

        /// <summary>
        /// Cached tax rate as a fraction, loaded from the first SYSTEMSETTINGS row on first use by
        /// either tax method and reused for the rest of this instance.
        /// </summary>
        internal decimal? TaxRate { get; set; }

        /// <summary>
        /// Holds the last validation or save failure; the Value* helpers and RequestIsInvalid set
        /// it, and GetActionResult throws a 400 with its code and message when it is not null.
        /// </summary>
        internal ErrorMessageLocal error;

        public static LanlazoTouchEntities GetNewConnection()
        {
            // If the configuration entry is missing the indexer returns null and reading
            // ConnectionString throws before any context is built.
            string connString =
                ConfigurationManager.ConnectionStrings["LanlazoTouchEntities"]
                    .ConnectionString;
            // When the string uses the LanlazoApiService login with a masked password, the masked
            // text is replaced before the context is constructed.
            if (connString.Contains("user id=LanlazoApiService;password=******"))
                connString = connString.Replace("password=******",
                    "password=DB_PASSWORD_PLACEHOLDER");
            var newConn = new LanlazoTouchEntities(connString);
            // Dirty-read isolation lets reads proceed without waiting on rows other sessions have
            // locked; CheckRecordIsLockedAsync switches away from this level and back again.
            newConn.Database.ExecuteSqlCommand("SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED;");

            int commandTimeout;
            // ExecutionTimeout is read as seconds, the unit CommandTimeout uses; a missing or
            // non-numeric setting leaves the provider's default timeout.
            if (int.TryParse(ConfigurationManager.AppSettings["ExecutionTimeout"], out commandTimeout))
                newConn.Database.CommandTimeout = commandTimeout;
            return newConn;
        }

        internal void GetUserPrincipal()
        {
            // The cast assumes the identity is a ClaimsIdentity, otherwise InvalidCastException is
            // thrown. The claim type names become Username (upper-cased) and Password, which
            // AuthenticateUser compares against API_ACCESS.
            var claimsIdentity = (ClaimsIdentity) User.Identity;
            Username = claimsIdentity.NameClaimType.ToUpper();
            Password = claimsIdentity.RoleClaimType;
        }


        /// <summary>
        /// Only a null model counts as invalid; it then records an InvalidRequest error for the
        /// caller to throw.
        /// </summary>
        internal bool RequestIsInvalid(object model)
        {
            if (model == null)
            {
                error = ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.InvalidRequest());
                return true;
            }
            return false;
        }

        /// <summary>
        /// These base hooks return false and 0; SaveChangesAsync calls both, so a controller that
        /// does not override ResourceExists turns every concurrency failure into 404 Not Found.
        /// </summary>
        internal virtual bool ResourceExists(long key)
        {
            return false;
        }

        internal virtual long GetRecordId(object record)
        {
            return 0;
        }

        /// <summary>
        /// Builds, but does not throw, an exception whose response carries an OData error body with
        /// the given status; callers write throw ODataErrorException(...).
        /// </summary>
        internal HttpResponseException ODataErrorException(HttpStatusCode httpStatus, ErrorMessage error)
        {
            return ODataErrorException(httpStatus, error.Code, error.Message);
        }

        internal HttpResponseException ODataErrorException(HttpStatusCode httpStatus, string code, string message)
        {
            var e = new ODataError() {ErrorCode = code, Message = message};

            return new HttpResponseException(Request.CreateErrorResponse(httpStatus, e));
        }


        /// <summary>
        /// Returns the caller's API_ACCESS_LIST row for the resource, or null for
        /// ApiResource.StaticReferenceData, which skips the permission lookup. Failures throw 401
        /// in this order: no user, unknown username, wrong password, disabled account, missing
        /// permission.
        /// </summary>
        internal API_ACCESS_LIST AuthenticateUser(string resource, HttpMethodType? httpMethod = null)
        {
            // Without an explicit method the request verb is parsed case-insensitively, so "Patch"
            // becomes PATCH; a verb with no HttpMethodType member makes Enum.Parse throw.
            httpMethod = httpMethod ?? (HttpMethodType) Enum.Parse(typeof(HttpMethodType), Request.Method.Method, true);
            if (User == null)
                throw ODataErrorException(HttpStatusCode.Unauthorized, ErrorGenerator.MissingCredentials().Code,
                    ErrorGenerator.MissingCredentials().Message);
            GetUserPrincipal();
            // An unknown username gets the same InvalidCredentials(1) error as a wrong password.
            var access = db.API_ACCESS.FirstOrDefault(p => p.USERNAME.Equals(Username, StringComparison.InvariantCultureIgnoreCase));
            if (access == null)
                throw ODataErrorException(HttpStatusCode.Unauthorized, ErrorGenerator.InvalidCredentials(1).Code,
                    ErrorGenerator.InvalidCredentials(1).Message);
            // Decrypt the password stored 
            var encryption = new Encryption("ENCRYPTION_PASSWORD_PLACEHOLDER", "ENCRYPTION_SALT_PLACEHOLDER");
            // The stored password is decrypted with the key and salt given above and compared to
            // the caller's value with ordinal string equality.
            string decryptedPassword = encryption.Decrypt(access.PASSWORD);

            if (decryptedPassword != Password)
                throw ODataErrorException(HttpStatusCode.Unauthorized, ErrorGenerator.InvalidCredentials(1).Code,
                    ErrorGenerator.InvalidCredentials(1).Message);
            // The disabled check runs after the password check, so only a caller with correct
            // credentials sees the UserDisabled error.
            if (access.ENABLED == false)
                throw ODataErrorException(HttpStatusCode.Unauthorized, ErrorGenerator.UserDisabled().Code,
                    ErrorGenerator.UserDisabled().Message);

            API_ACCESS_LIST accessListEntry = null;

            // The username doesn't have any restriction in the API_ACCESS_LIST table
            if (!resource.Equals(ApiResource.StaticReferenceData))
            {
                // A null USERNAME_ID is treated as 0, so such rows match only an account whose ID
                // is 0.
                accessListEntry = db.API_ACCESS_LIST.FirstOrDefault(al => (al.USERNAME_ID ?? 0).Equals(access.ID) && al.RESOURCE_CODE.Equals(resource));


                // GET needs SET_READ, POST needs SET_CREATE, and PUT and PATCH need SET_UPDATE;
                // any other verb, such as DELETE, only needs the row to exist.
                if ((accessListEntry == null) || 
                    (httpMethod == HttpMethodType.GET && !accessListEntry.SET_READ) ||
                    (httpMethod == HttpMethodType.POST && !accessListEntry.SET_CREATE) ||
                    (httpMethod == HttpMethodType.PUT && !accessListEntry.SET_UPDATE) ||
                    (httpMethod == HttpMethodType.PATCH && !accessListEntry.SET_UPDATE))
                {
                    error = ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.UserPermissions());
                    throw ODataErrorException(HttpStatusCode.Unauthorized, error.Code, error.Message);
                }
            }

            // Lanlazo Touch version Authentication/Automation
            // Get/Create the current API_INFO entry to match with the installed Lanlazo Touch version
            // Initializing here because AuthenticateUser() is always called before any data access call 
            try 
            {
                // Rewrites the stored API_VERSION as Major.Minor.Revision when it differs from the
                // running ApiVersion. A missing API_INFO row is left alone rather than created.
                // Any exception in this block is swallowed, so a failed version update never
                // blocks an authenticated request.
                var apiName = ApiVersion.Name.RemoveSpaces();
                var apiInfo = db.API_INFO.FirstOrDefault(ai => ai.NAME.Equals(apiName));
                if (apiInfo != null && !IsCurrentVersion(apiInfo.API_VERSION))

                {
                    apiInfo.DATE_EDITED = GetLanlazoAddEditDate();
                    apiInfo.USER_EDITED = "...";
                    apiInfo.API_VERSION = $"{ApiVersion.Major}.{ApiVersion.Minor}.{ApiVersion.Revision}";
                    db.SaveChanges();
                }
            }
            catch { }

            return accessListEntry;
        }

        // Are the version numbers in the API_INFO entry corresponding with the latest version of Lanlazo API
        private static bool IsCurrentVersion(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
                return false;
            
            // Exactly three dot-separated parts are required, each parseable as a short. For
            // example "2.5.13" packs to 2*1000000 + 5*1000 + 13 = 2005013, which is compared with
            // the same packing of ApiVersion; "2.5" or "2.5.x" returns false.
            var ver = version.Split('.');
            if (ver.Length != 3)
                return false;

            int verNumber = 0;
            if (short.TryParse(ver[0], out short verMajor))
                verNumber +=  verMajor * 1000000;
            else
                return false;

            if (short.TryParse(ver[1], out short verMinor))
                verNumber += verMinor * 1000;
            else
                return false;

            if (short.TryParse(ver[2], out short verBuild))
                verNumber += verBuild;
            else
                return false;

            return verNumber.Equals(ApiVersion.Major * 1000000 + ApiVersion.Minor * 1000 + ApiVersion.Revision);
        }

        // Get a DateTime value to populate an Add/Edit record date when not specified from an application
        internal static DateTime GetLanlazoAddEditDate()
        {
            // Local time passed through Formats.FormatDate with the millisecond format;
            // AuthenticateUser uses it for the DATE_EDITED stamp.
            return Formats.FormatDate(DateTime.Now, Formats.DateWithMilliseconds);
        }

        /// <summary>
        /// Returns the tax on a tax-exclusive value: a TAXRATE of 10 becomes 0.10, so 50 yields 5.
        /// A null TAXRATE counts as 0, and FirstAsync throws if SYSTEMSETTINGS has no rows.
        /// </summary>
        internal async Task<decimal> CalculateTaxAmountWithRate(decimal value)
        {
            if (TaxRate == null)
            {
                var systemSetting = await db.SYSTEMSETTINGS.FirstAsync().ConfigureAwait(false);
                TaxRate = (decimal)(systemSetting.TAXRATE ?? 0) * 0.01m;
            }

            return value * TaxRate.Value;
        }
        /// <summary>
        /// Extracts the tax already included in a value: with rate 0.10, 110 - 110 / 1.10 = 10. It
        /// shares the cached TaxRate with CalculateTaxAmountWithRate, so whichever runs first loads
        /// it.
        /// </summary>
        internal async Task<decimal> CalculateTaxAmountFromValue(decimal value)
        {
            if (TaxRate == null)
            {
                var systemSetting = await db.SYSTEMSETTINGS.FirstAsync().ConfigureAwait(false);
                TaxRate = (decimal)(systemSetting.TAXRATE ?? 0) * 0.01m;
            }

            return value - value / (Decimal.One + TaxRate.Value);
        }

        /// <summary>
        /// Throws 400 if any helper recorded an error. Otherwise it answers 201 Created for POST
        /// and 202 Accepted for every other method, with the ID narrowed to int in the Result body.
        /// </summary>
        internal IHttpActionResult GetActionResult(long id, HttpMethodType? method = null)
        {
            method = method ?? (HttpMethodType) Enum.Parse(typeof(HttpMethodType), Request.Method.Method, true);
            if (error != null)
                throw ODataErrorException(HttpStatusCode.BadRequest, error.Code, error.Message);

            return method.Equals(HttpMethodType.POST)
                ? Content(HttpStatusCode.Created, new Result {ID = (int) id})
                : Content(HttpStatusCode.Accepted, new Result {ID = (int) id});

        }

        /// <summary>
        /// Save failures are not thrown here. They are stored in error, and GetActionResult at the
        /// end turns them into a 400. The exception is a concurrency failure on a key that
        /// ResourceExists reports missing, which returns 404.
        /// </summary>
        internal async Task<IHttpActionResult> SaveChangesAsync(long key, object record, HttpMethodType method)
        {
            try
            {
                await db.SaveChangesAsync().ConfigureAwait(false);
            }
            catch (DbUpdateConcurrencyException ex)
            {
                if (!ResourceExists(key))
                    return NotFound();
                error = ErrorGeneratorLocal.AppendDbSaveException(ex);
            }
            catch (DbEntityValidationException ex)
            {
                error = ErrorGeneratorLocal.AppendDbValidationException(ex);
            }
            catch (Exception ex)
            {
                error = ErrorGeneratorLocal.AppendDbSaveException(ex);
            }
            // GetRecordId reads the ID from the saved entity, so after a successful insert it is
            // the key the database generated.
            return GetActionResult(GetRecordId(record), method);
        }

        internal async Task CheckRecordIsLockedAsync(string recordType, long recordIdentifier)
        {
            await CheckRecordIsLockedAsync(recordType, recordIdentifier, null).ConfigureAwait(false);
        }
        internal async Task CheckRecordIsLockedAsync(string entity, long key, string resourceName)
        {
            //if key == 0 then record is a new entity
            if (!key.Equals(0))
            {
                // The entity name is placed straight into the SQL text, so only letters, digits,
                // underscores and dots are accepted; the key travels as parameter @p0.
                if (entity == null || !entity.All(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '.'))
                    throw new ArgumentException("Invalid entity name.", nameof(entity));

                // t1 reads the row ignoring locks while t2 uses READPAST, which skips rows another
                // transaction has locked, so a locked row drops out of the join and the count is
                // 0. READPAST needs READ COMMITTED or stricter, hence the SET in front. A key with
                // no row also counts 0 and gets the same 409.
                string sql = $"SET TRANSACTION ISOLATION LEVEL READ COMMITTED; " +
                             $"SELECT count(*) FROM {entity} t1 WITH(NOLOCK) JOIN {entity} t2 WITH(READPAST) on t1.ID = t2.ID AND t1.ID = @p0";
                var unlockedCount = await db.Database.SqlQuery<int>(sql, key).SingleAsync().ConfigureAwait(false);
                // Restores the READ UNCOMMITTED level that GetNewConnection set, so later queries
                // keep reading without waiting on locks.
                await db.Database.ExecuteSqlCommandAsync("SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED;").ConfigureAwait(false);

                if (unlockedCount.Equals(0))
                    throw ODataErrorException(HttpStatusCode.Conflict, "300",
                        $"The {(string.IsNullOrWhiteSpace(resourceName) ? "" : resourceName + " ")}record is currently locked for editing!");
            }
        }

        /// <summary>
        /// The check applies when changedPropertyNames is null (full validation) or names this
        /// field (PATCH). Null, whitespace and "0" all count as missing, so a long? value of 0
        /// fails as well.
        /// </summary>
        internal bool ValueIsMissing(string field, string value, string item, IEnumerable<string> changedPropertyNames)
        {
            if ((changedPropertyNames == null || changedPropertyNames.Contains(field)) &&
                (string.IsNullOrWhiteSpace(value) || value.Equals("0")))
            {
                error = ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsMissing(field, item));
                return true;
            }

            return false;
        }

        internal bool ValueIsMissing(string field, string value, IEnumerable<string> changedPropertyNames = null)
        {
            return ValueIsMissing(field, value, null, changedPropertyNames);
        }

        internal bool ValueIsMissing(string field, long? value, string item, IEnumerable<string> changedPropertyNames = null)
        {
            return ValueIsMissing(field, value == null ? null : value.ToString(), item, changedPropertyNames);
        }

        internal bool ValueIsMissing(string field, long? value, IEnumerable<string> changedPropertyNames)
        {
            return ValueIsMissing(field, value, null, changedPropertyNames);
        }

        internal bool ValueIsMissing(string field, long? value)
        {
            return ValueIsMissing(field, value, null, null);
        }

        /// <summary>
        /// ErrorGenerator.ValueIsNotFound decides and builds the message; this method only stores
        /// the ErrorMessage when that call reports a failure.
        /// </summary>
        internal bool ValueIsNotFound(string field, object value, bool exists, string expand, IEnumerable<string> changedPropertyNames = null)
        {
            if (ErrorGenerator.ValueIsNotFound(field, value, exists, expand, changedPropertyNames, out ErrorMessage e))
            {
                error = ErrorGeneratorLocal.GetErrorFromBase(e);
                return true;
            }
            return false;
        }
        internal bool ValueIsNotFound(string field, bool exists)
        {
            return ValueIsNotFound(field, null, exists, null);
        }
        internal bool ValueIsNotFound(string field, bool exists, IEnumerable<string> changedPropertyNames)
        {
            return ValueIsNotFound(field, null, exists, changedPropertyNames);
        }
        internal bool ValueIsNotFound(string field, object value, bool exists, IEnumerable<string> changedPropertyNames = null)
        {
            return ValueIsNotFound(field, value, exists, null, changedPropertyNames);
        }

        /// <summary>
        /// The condition states what is allowed, so a false condition on an in-scope field records
        /// the error.
        /// </summary>
        internal bool ValueIsNotAllowed(string field, object value, bool condition, IEnumerable<string> changedPropertyNames = null)
        {
            if ((changedPropertyNames == null || changedPropertyNames.Contains(field)) && !condition)
            {
                error = ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsNotAllowed(field, value));
                return true;
            }
            return false;
        }
        internal bool ValueIsNotAllowed(string field, bool condition, IEnumerable<string> changedPropertyNames)
        {
            return ValueIsNotAllowed(field, null, condition, changedPropertyNames);
        }
        internal bool ValueIsNotAllowed(string field, bool condition)
        {
            return ValueIsNotAllowed(field, null, condition, null);
        }

        internal bool ValueIsTooLong(string field, string value, int maximumLength, IEnumerable<string> changedPropertyNames)
        {
            // A null value passes. Length is counted in characters, so 51 characters fail a limit
            // of 50.
            if ((changedPropertyNames == null || changedPropertyNames.Contains(field)) && value != null && value.Length > maximumLength)
            {
                error = ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueIsTooLong(field, maximumLength));
                return true;
            }
            return false;
        }

        internal bool ValueExists(string field, bool exists, IEnumerable<string> changedPropertyNames = null)
        {
            return ValueExists(field, null, exists, changedPropertyNames);
        }
        /// <summary>
        /// Here a true exists is the failure, a duplicate value; a non-blank entity adds an "in
        /// &lt;entity&gt;" suffix to the message.
        /// </summary>
        internal bool ValueExists(string field, string entity, bool exists, IEnumerable<string> changedPropertyNames)
        {
            if ((changedPropertyNames == null || changedPropertyNames.Contains(field)) && exists)
            {
                error = ErrorGeneratorLocal.GetErrorFromBase(ErrorGenerator.ValueExists(field, string.IsNullOrWhiteSpace(entity) ? "" : $"in {entity}"));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Collects one PropertyChange per changed column of every Modified entry the context
        /// tracks. It only finds entries before SaveChanges, which resets them to Unchanged.
        /// </summary>
        internal List<PropertyChange> GetPropertyChanges()
        {
            var trackers = db.ChangeTracker.Entries().Where(p => p.State.Equals(EntityState.Modified)).ToList();
            var propertyChanges = new List<PropertyChange>();
            foreach (var t in trackers)
            {
                string branchIdentifier = null;
                string info = null;

                // Only an object whose class derives directly from a listed type matches and
                // yields its BRANCH_IDENTIFIER. SPECLENSADDON entries carry their two health-fund
                // values in Info instead.
                if (t.Entity.GetType().BaseType.Equals(typeof(SPECFRAME_BRANCH)))
                    branchIdentifier = ((SPECFRAME_BRANCH) t.Entity).BRANCH_IDENTIFIER;
                else if (t.Entity.GetType().BaseType.Equals(typeof(CONTACTLENSES_BRANCH)))
                    branchIdentifier = ((CONTACTLENSES_BRANCH) t.Entity).BRANCH_IDENTIFIER;
                else if (t.Entity.GetType().BaseType.Equals(typeof(SPECLENSES_BRANCH)))
                    branchIdentifier = ((SPECLENSES_BRANCH) t.Entity).BRANCH_IDENTIFIER;
                else if (t.Entity.GetType().BaseType.Equals(typeof(CONTACTLENS_TINT_BRANCH)))
                    branchIdentifier = ((CONTACTLENS_TINT_BRANCH) t.Entity).BRANCH_IDENTIFIER;
                else if (t.Entity.GetType().BaseType.Equals(typeof(SUNGLASS_BRANCH)))
                    branchIdentifier = ((SUNGLASS_BRANCH) t.Entity).BRANCH_IDENTIFIER;
                else if (t.Entity.GetType().BaseType.Equals(typeof(SPECTACLELENS_ADDON_BRANCH)))
                    branchIdentifier = ((SPECTACLELENS_ADDON_BRANCH)t.Entity).BRANCH_IDENTIFIER;
                else if (t.Entity.GetType().BaseType.Equals(typeof(SOLUTIONS_BRANCH)))
                    branchIdentifier = ((SOLUTIONS_BRANCH) t.Entity).BRANCH_IDENTIFIER;
                else if (t.Entity.GetType().BaseType.Equals(typeof(ITEMS_BRANCH)))
                    branchIdentifier = ((ITEMS_BRANCH) t.Entity).BRANCH_IDENTIFIER;
                else if (t.Entity.GetType().BaseType.Equals(typeof(SPECTACLELENS_TINT_BRANCH)))
                    branchIdentifier = ((SPECTACLELENS_TINT_BRANCH) t.Entity).BRANCH_IDENTIFIER;
                else if (t.Entity.GetType().BaseType.Equals(typeof(SPECLENSADDON)))
                    info = $"'{((SPECLENSADDON) t.Entity).SINGLE_HEALTH_FUND}','{((SPECLENSADDON) t.Entity).MULTI_HEALTH_FUND}'";


                foreach (string p in t.OriginalValues.PropertyNames)
                {
                    // Key and audit columns are skipped, so only business fields are reported.
                    if (!new List<string>() { "ID", "DATE_ADDED", "USER_ADDED", "DATE_EDITED", "USER_EDITED", "TIMESTMP" }.Contains(p))
                    {
                        // Values are compared as strings and null-safely. For example, QOH
                        // changing from 5 to 7 gives one entry with OriginalValue "5",
                        // CurrentValue "7" and QOH 7.
                        var o = t.OriginalValues[p]?.ToString();
                        var c = t.CurrentValues[p]?.ToString();
                        if (o != c)
                        {
                            long? currQoh = default;
                            // QOH is set only for the QOH column and only when the new value
                            // parses as a long; otherwise it stays null.
                            if (p.Equals("QOH") && long.TryParse(c, out long qoh))
                                currQoh = qoh;
                            propertyChanges.Add(new PropertyChange
                            {
                                ItemName = p,
                                OriginalValue = o,
                                CurrentValue = c,
                                BranchIdentifier = branchIdentifier,
                                Info = info,
                                QOH = currQoh
                            });
                        }
                    }
                }
            }

            return propertyChanges;
        }

    }

}
