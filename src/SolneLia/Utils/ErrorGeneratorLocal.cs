/*
 * Builds ErrorMessageLocal values with fixed codes and messages. One method copies a base
 * ErrorMessage, two turn Entity Framework save and validation exceptions into 500 and 501 errors,
 * and five describe bad search requests with codes 600 to 604. Each method returns a new object
 * and leaves ID at 0.
 */
using System;
using System.Data.Entity.Validation;
using System.Linq;
using Common.ErrorHandling;

namespace SolneLia.Utils
{
    public static class ErrorGeneratorLocal
    {
        /// <summary>
        /// Only Code and Message carry over; anything else the base error holds is not copied.
        /// </summary>
        public static ErrorMessageLocal GetErrorFromBase(ErrorMessage error)
        {
            return new ErrorMessageLocal { Code = error.Code, Message = error.Message };
        }

        public static ErrorMessageLocal AppendDbSaveException(Exception exception)
        {
            // Walks the InnerException chain to its end and reports only the last message. An
            // exception A wrapping B wrapping C gives "The record could not be saved: " plus C's
            // message.
            var inner = exception;
            while (inner.InnerException != null)
                inner = inner.InnerException;
            return new ErrorMessageLocal { Code = "500", Message = "The record could not be saved: " + inner.Message };
        }

        public static ErrorMessageLocal AppendDbValidationException(DbEntityValidationException exception)
        {
            // Flattens the errors of every invalid entity into "Property: message" items joined
            // with "; ". Two errors give "NAME: required; CODE: too long" after the 501 prefix.
            var errors = exception.EntityValidationErrors.SelectMany(e => e.ValidationErrors)
                .Select(e => $"{e.PropertyName}: {e.ErrorMessage}");
            return new ErrorMessageLocal { Code = "501", Message = "The record is invalid: " + string.Join("; ", errors) };
        }

        public static ErrorMessageLocal MissingSearchParameter()
        {
            return new ErrorMessageLocal { Code = "600", Message = "The Search parameter is missing!" };
        }

        public static ErrorMessageLocal MissingAndOrConstruct()
        {
            return new ErrorMessageLocal { Code = "601", Message = "The Search parameter needs an And or an Or list!" };
        }

        public static ErrorMessageLocal MissingPropertyName()
        {
            return new ErrorMessageLocal { Code = "602", Message = "A search predicate is missing its PropertyName!" };
        }

        public static ErrorMessageLocal InvalidProperty(string predicate, string propertyName)
        {
            // The predicate kind comes first and the property name second, so swapping the
            // arguments garbles the message.
            return new ErrorMessageLocal { Code = "603", Message = $"The property {propertyName} cannot be searched with a {predicate}!" };
        }

        public static ErrorMessageLocal InvalidPredicate()
        {
            return new ErrorMessageLocal { Code = "604", Message = "A search predicate needs exactly one of StringPredicate, DatePredicate or DoublePredicate!" };
        }
    }
}
