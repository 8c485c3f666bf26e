/*
 * Builds the coded error messages the API answers with. Codes in the 100s cover credentials and
 * permissions; codes in the 200s cover the request and single field values. The message builders
 * tidy stray spaces, so an empty value or entity still yields readable text. One overload of
 * ValueIsNotFound both checks a condition and builds the error, for use in validation chains.
 */
using System.Collections.Generic;
using System.Linq;

namespace Common.ErrorHandling
{
    /// <summary>
    /// The error codes and messages the API answers with for authentication and field checks.
    /// </summary>
    public static class ErrorGenerator
    {
        public static ErrorMessage MissingCredentials()
        {
            return new ErrorMessage { Code = "100", Message = "No credentials were supplied!" };
        }

        public static ErrorMessage InvalidCredentials(int attempt)
        {
            return new ErrorMessage { Code = "101", Message = "The user name or password is invalid!" };
        }

        public static ErrorMessage UserDisabled()
        {
            return new ErrorMessage { Code = "102", Message = "The user is disabled!" };
        }

        public static ErrorMessage UserPermissions()
        {
            return new ErrorMessage { Code = "103", Message = "The user has no permission for this request!" };
        }

        public static ErrorMessage InvalidRequest()
        {
            return new ErrorMessage { Code = "200", Message = "The request is invalid!" };
        }

        public static ErrorMessage ValueIsMissing(string field, string item)
        {
            // For example, field "NAME" with item "Branch" gives "A value for NAME of Branch is
            // required!"; a blank item gives "A value for NAME is required!".
            return new ErrorMessage
            {
                Code = "201",
                Message = $"A value for {field}{(string.IsNullOrWhiteSpace(item) ? "" : " of " + item)} is required!"
            };
        }

        public static ErrorMessage ValueIsNotFound(string field, object value)
        {
            // A null value leaves two spaces ("The ID  was not found!"), which Replace collapses
            // to one.
            return new ErrorMessage { Code = "202", Message = $"The {field} {value} was not found!".Replace("  ", " ") };
        }

        public static bool ValueIsNotFound(string field, object value, bool exists, string expand,
            IEnumerable<string> changedPropertyNames, out ErrorMessage error)
        {
            error = null;
            // Reports only when the value does not exist and the field is among the changed
            // properties; a null list means every field counts.
            if ((changedPropertyNames == null || changedPropertyNames.Contains(field)) && !exists)
            {
                error = ValueIsNotFound(field, value);
                // The trailing "!" is moved after the suffix, so expand "in Suppliers" gives "The
                // SUPPLIER_ID 5 was not found in Suppliers!".
                if (!string.IsNullOrWhiteSpace(expand))
                    error.Message = error.Message.TrimEnd('!') + $" {expand}!";
            }
            // Returns true exactly when an error was built, so callers can write if
            // (ValueIsNotFound(..., out var error)).
            return error != null;
        }

        public static ErrorMessage ValueIsNotAllowed(string field, object value = null)
        {
            // With value omitted, "The value  is not allowed" is collapsed to single spaces.
            return new ErrorMessage { Code = "203", Message = $"The value {value} is not allowed for {field}!".Replace("  ", " ") };
        }

        public static ErrorMessage ValueIsTooLong(string field, int length)
        {
            return new ErrorMessage { Code = "204", Message = $"The value of {field} is longer than {length} characters!" };
        }

        public static ErrorMessage ValueExists(string field, string entity)
        {
            // An empty entity leaves "exists !", which Replace turns into "exists!".
            return new ErrorMessage { Code = "205", Message = $"The value of {field} already exists {entity}!".Replace(" !", "!") };
        }
    }
}
