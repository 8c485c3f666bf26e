/*
 * Serves patient records over OData: an unfiltered collection, a read by key, and a POST action
 * that turns a nested And/Or search into one LINQ filter over PatientsModel. SensitiveSearch walks
 * the search tree and hands each leaf to an AddAndPredicate or AddOrPredicate overload, chosen by
 * whether the leaf carries a string, number or date predicate. The growing expression is passed
 * into each call and returned with one more clause. Each overload maps a case-insensitive property
 * name to a fixed column, or throws a BadRequest OData error for names it does not accept.
 * ShowAllProperties widens the set of columns a search may use, and the request's OData query
 * options are applied last.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Common.ErrorHandling;
using SolneLia.Models;
using Microsoft.AspNet.OData.Query;
using System.Linq.Expressions;
using SolneLia.Utils;

namespace SolneLia.Controllers
{
    public partial class PatientsController : BaseODataController
    {
        /// <summary>
        /// Gate for the wider search surface, read on every SensitiveSearch call. When false, only
        /// GIVEN and SURNAME string searches and BIRTHDATE date searches are accepted; double
        /// predicates and the other string columns are refused.
        /// </summary>
        private bool ShowAllProperties { get; set; }

        /// <summary>
        /// Returns the unfiltered patient query from GetPatientsData. Nothing runs against the data
        /// here, so callers such as Get can compose further operators before it executes.
        /// </summary>
        public IQueryable<PatientsModel> GetPatients()
        {
            return GetPatientsData();
        }

        /// <summary>
        /// Reads one patient by key. It composes an ID equality filter onto GetPatients and wraps
        /// the result in SingleResult, so the caller gets zero or one row rather than a list.
        /// </summary>
        public SingleResult<PatientsModel> Get([FromODataUri] long key)
        {
            return SingleResult.Create(GetPatients().Where(p => p.ID.Equals(key)));
        }

        /// <summary>
        /// OData action that filters patients by a caller-built search tree. The top level is
        /// either an And list or an Or list, and each item is a leaf predicate or one nested group
        /// of the opposite kind. The tree therefore reaches at most two levels deep, for example A
        /// AND (B OR C) or A OR (B AND C). Any malformed part ends the request with a BadRequest
        /// OData error before the query runs.
        /// </summary>
        [HttpPost]
        public IHttpActionResult SensitiveSearch(ODataActionParameters parameters, ODataQueryOptions<PatientsModel> options)
        {
            // The base query is fetched first; the sensitive filter and then the OData options are
            // layered onto it.
            IQueryable<PatientsModel> patientQuery = GetPatientsData();
            object odataParameters;
            // A null parameter set and a missing "Search" entry get the same
            // MissingSearchParameter error.
            if ((parameters == null) || !parameters.TryGetValue("Search", out odataParameters))
            {
                throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.MissingSearchParameter());
            }

            // This is a direct cast, so a Search value of another type raises InvalidCastException
            // instead of an OData error. A null value passes the cast and is caught by the check
            // below.
            SensitiveSearchModel search = (SensitiveSearchModel)odataParameters;
            if (search == null)
            {
                throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.MissingSearchParameter());
            }

            // And takes precedence: when the top-level And list has items, any top-level Or list
            // is ignored entirely. Or is used only when And is null or empty.
            if ((search.And != null) && search.And.Any())
            {
                // The AND chain starts from PredicateBuilder.True, and each accepted leaf is ANDed
                // onto it. For [GIVEN equals "Ann", SURNAME contains "Li"] the result is GIVEN
                // equals "Ann" AND SURNAME contains "Li".
                Expression<Func<PatientsModel, bool>> andFilter = PredicateBuilder.True<PatientsModel>();
                foreach (AndPredicate predicate in search.And)
                {
                    // Only the first populated predicate kind is used, checked in the order
                    // string, double, date. A leaf that sets both a string and a date predicate
                    // filters on the string predicate alone.
                    if (predicate.StringPredicate != null)
                    {
                        // ShowAllProperties is passed down because the string overload decides for
                        // itself which column names are allowed. The double and date overloads
                        // take no such flag.
                        andFilter = this.AddAndPredicate(andFilter, predicate.PropertyName, predicate.StringPredicate, ShowAllProperties);
                    }
                    else if ((predicate.DoublePredicate != null) && ShowAllProperties)
                    {
                        // A double predicate counts only when ShowAllProperties is true. When it
                        // is false, the leaf falls through to the nested Or check below and,
                        // without an Or list, is rejected as InvalidPredicate rather than
                        // InvalidProperty.
                        andFilter = this.AddAndPredicate(andFilter, predicate.PropertyName, predicate.DoublePredicate);
                    }
                    else if (predicate.DatePredicate != null)
                    {
                        // Date leaves are always allowed, but the date overload accepts only
                        // BIRTHDATE.
                        andFilter = this.AddAndPredicate(andFilter, predicate.PropertyName, predicate.DatePredicate);
                    }
                    else
                    {
                        // A leaf with no usable value predicate must be a nested Or group. Items
                        // of that group must be value leaves themselves: their own And lists are
                        // never read, so nesting cannot go deeper.
                        if ((predicate.Or != null) && predicate.Or.Any())
                        {
                            // The inner group starts from PredicateBuilder.False and is built up
                            // with OR. The Any check above guarantees at least one disjunct is
                            // added before it is used.
                            Expression<Func<PatientsModel, bool>> orFilter = PredicateBuilder.False<PatientsModel>();
                            foreach (OrPredicate orPredicate in predicate.Or)
                            {
                                if (orPredicate.StringPredicate != null)
                                {
                                    orFilter = this.AddOrPredicate(orFilter, orPredicate.PropertyName, orPredicate.StringPredicate, ShowAllProperties);
                                }
                                else if ((orPredicate.DoublePredicate != null) && ShowAllProperties)
                                {
                                    orFilter = this.AddOrPredicate(orFilter, orPredicate.PropertyName, orPredicate.DoublePredicate);
                                }
                                else if (orPredicate.DatePredicate != null)
                                {
                                    orFilter = this.AddOrPredicate(orFilter, orPredicate.PropertyName, orPredicate.DatePredicate);
                                }
                                else
                                {
                                    // An Or item with no usable predicate fails the whole request.
                                    // This includes a double predicate sent while
                                    // ShowAllProperties is false.
                                    throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.InvalidPredicate());
                                }
                            }
                            // The finished group joins the outer chain as one AND term. Example:
                            // [GIVEN equals "Ann", {Or: [SURNAME equals "Li", SURNAME equals
                            // "Lee"]}] gives GIVEN equals "Ann" AND (SURNAME equals "Li" OR
                            // SURNAME equals "Lee").
                            andFilter = andFilter.And(orFilter);
                        }
                        else
                        {
                            // Reached when an And item has no value predicate and no non-empty Or
                            // list; an empty nested group is rejected here rather than ignored.
                            throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.InvalidPredicate());
                        }
                    }
                }
                // Where composes the filter onto the query; nothing executes until the OData
                // options have been applied and the reply is serialized.
                patientQuery = patientQuery.Where(andFilter);
            }
            else if ((search.Or != null) && search.Or.Any())
            {
                // Mirror of the And branch with the roles swapped: the top-level OR chain starts
                // from PredicateBuilder.False and every item is ORed onto it.
                Expression<Func<PatientsModel, bool>> orFilter = PredicateBuilder.False<PatientsModel>();
                foreach (OrPredicate orPredicate in search.Or)
                {
                    if (orPredicate.StringPredicate != null)
                    {
                        // Same precedence as in the And branch: string first, then double when
                        // ShowAllProperties is true, then date.
                        orFilter = this.AddOrPredicate(orFilter, orPredicate.PropertyName, orPredicate.StringPredicate, ShowAllProperties);
                    }
                    else if ((orPredicate.DoublePredicate != null) && ShowAllProperties)
                    {
                        orFilter = this.AddOrPredicate(orFilter, orPredicate.PropertyName, orPredicate.DoublePredicate);
                    }
                    else if (orPredicate.DatePredicate != null)
                    {
                        orFilter = this.AddOrPredicate(orFilter, orPredicate.PropertyName, orPredicate.DatePredicate);
                    }
                    else
                    {
                        // An Or item with no usable value predicate must carry a non-empty nested
                        // And list. Items inside it are value leaves only; their own Or lists are
                        // never read.
                        if ((orPredicate.And != null) && orPredicate.And.Any())
                        {
                            // The nested group starts from PredicateBuilder.True, so its leaves
                            // are ANDed together before the group is ORed into the outer chain.
                            Expression<Func<PatientsModel, bool>> andFilter = PredicateBuilder.True<PatientsModel>();
                            foreach (AndPredicate predicate in orPredicate.And)
                            {
                                if (predicate.StringPredicate != null)
                                {
                                    andFilter = this.AddAndPredicate(andFilter, predicate.PropertyName, predicate.StringPredicate, ShowAllProperties);
                                }
                                else if ((predicate.DoublePredicate != null) && ShowAllProperties)
                                {
                                    andFilter = this.AddAndPredicate(andFilter, predicate.PropertyName, predicate.DoublePredicate);
                                }
                                else if (predicate.DatePredicate != null)
                                {
                                    andFilter = this.AddAndPredicate(andFilter, predicate.PropertyName, predicate.DatePredicate);
                                }
                                else
                                {
                                    // A nested And item with no usable predicate rejects the whole
                                    // request, not just its group.
                                    throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.InvalidPredicate());
                                }
                            }
                            // Example: Or = [GIVEN equals "Ann", {And: [SURNAME equals "Li",
                            // BIRTHDATE on or after a given day]}] gives GIVEN equals "Ann" OR
                            // (SURNAME equals "Li" AND BIRTHDATE on or after that day).
                            orFilter = orFilter.Or(andFilter);
                        }
                        else
                        {
                            // Raised for an Or item that has neither a usable value predicate nor
                            // a non-empty nested And list.
                            throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.InvalidPredicate());
                        }
                    }
                }
                // At least one disjunct exists here, since search.Or had items and each item
                // either added a clause or threw.
                patientQuery = patientQuery.Where(orFilter);
            }
            else
            {
                // Reached when both And and Or are null or empty; a search with no conditions is
                // refused rather than returning every patient.
                throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.MissingAndOrConstruct());
            }

            // The OData query options ($filter, $orderby, $top and so on) are applied after the
            // sensitive filter. They can therefore only narrow or reorder the rows that the filter
            // already selected. With $select the rows are wrappers of PatientsModel, so the reply
            // is made for the type ApplyTo returns.
            IQueryable result = options.ApplyTo(patientQuery);
            // OkNegotiatedContentResult<T> is closed over the runtime type of the query that
            // ApplyTo returned. The constructor is picked by the two arguments, the content and
            // this controller.
            return (IHttpActionResult) Activator.CreateInstance(typeof(System.Web.Http.Results.OkNegotiatedContentResult<>).MakeGenericType(result.GetType()), result, this);
        }

        /// <summary>
        /// Adds one string clause to an AND chain and returns the extended expression. Within a
        /// leaf, EqualsVal wins over ContainsVal, which wins over InVals. A leaf that sets none of
        /// the three leaves the chain unchanged, so it matches as if absent. Every clause requires
        /// the column to be non-null, so rows with a null value never match, even when InVals holds
        /// a null.
        /// </summary>
        private Expression<Func<PatientsModel, bool>> AddAndPredicate(Expression<Func<PatientsModel, bool>> andFilter, string propertyName, StringPredicate predicate, bool showAllProperties)
        {
            // Null, empty and whitespace-only names all give MissingPropertyName before any
            // lookup.
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.MissingPropertyName());
            }
            // The name is upper-cased once per switch, so "given", "Given" and "GIVEN" all reach
            // the same case.
            switch (propertyName.ToUpper())
            {
                // GIVEN and SURNAME are accepted whatever showAllProperties says.
                case "GIVEN":
                    if (predicate.EqualsVal != null)
                    {
                        // The lambda captures the predicate object, not a copy of its value, so
                        // EqualsVal is read when the query runs. Changing the predicate between
                        // building and executing the query changes the result.
                        andFilter = andFilter.And(p => (p.GIVEN != null) && p.GIVEN.Equals(predicate.EqualsVal));
                    }
                    else if (predicate.ContainsVal != null)
                    {
                        // ContainsVal is a substring test: "nn" matches GIVEN "Ann" and "Lynn" but
                        // never a row whose GIVEN is null.
                        andFilter = andFilter.And(p => (p.GIVEN != null) && p.GIVEN.Contains(predicate.ContainsVal));
                    }
                    else if (predicate.InVals != null)
                    {
                        // InVals is a list of exact values; the row matches when its GIVEN equals
                        // any entry. An empty list adds a clause that no row satisfies, so the
                        // whole AND chain then matches nothing.
                        andFilter = andFilter.And(p => (p.GIVEN != null) && predicate.InVals.Contains(p.GIVEN));
                    }
                    break;
                case "SURNAME":
                    if (predicate.EqualsVal != null)
                    {
                        andFilter = andFilter.And(p => (p.SURNAME != null) && p.SURNAME.Equals(predicate.EqualsVal));
                    }
                    else if (predicate.ContainsVal != null)
                    {
                        andFilter = andFilter.And(p => (p.SURNAME != null) && p.SURNAME.Contains(predicate.ContainsVal));
                    }
                    else if (predicate.InVals != null)
                    {
                        andFilter = andFilter.And(p => (p.SURNAME != null) && predicate.InVals.Contains(p.SURNAME));
                    }
                    break;
                // Every name other than GIVEN and SURNAME lands here, and only showAllProperties
                // decides whether it is looked up further.
                default:
                    if (showAllProperties)
                    {
                        // Second lookup over the wider column set. Each case follows the same
                        // pattern as GIVEN: equals, then contains, then in-list, with a non-null
                        // guard on the column.
                        switch (propertyName.ToUpper())
                        {
                            case "NICKNAME":
                                if (predicate.EqualsVal != null)
                                {
                                    andFilter = andFilter.And(p => (p.NICKNAME != null) && p.NICKNAME.Equals(predicate.EqualsVal));
                                }
                                else if (predicate.ContainsVal != null)
                                {
                                    andFilter = andFilter.And(p => (p.NICKNAME != null) && p.NICKNAME.Contains(predicate.ContainsVal));
                                }
                                else if (predicate.InVals != null)
                                {
                                    andFilter = andFilter.And(p => (p.NICKNAME != null) && predicate.InVals.Contains(p.NICKNAME));
                                }
                                break;
                            case "MOBILE_PHONE":
                                if (predicate.EqualsVal != null)
                                {
                                    andFilter = andFilter.And(p => (p.MOBILE_PHONE != null) && p.MOBILE_PHONE.Equals(predicate.EqualsVal));
                                }
                                else if (predicate.ContainsVal != null)
                                {
                                    andFilter = andFilter.And(p => (p.MOBILE_PHONE != null) && p.MOBILE_PHONE.Contains(predicate.ContainsVal));
                                }
                                else if (predicate.InVals != null)
                                {
                                    andFilter = andFilter.And(p => (p.MOBILE_PHONE != null) && predicate.InVals.Contains(p.MOBILE_PHONE));
                                }
                                break;
                            case "EMAIL":
                                if (predicate.EqualsVal != null)
                                {
                                    andFilter = andFilter.And(p => (p.EMAIL != null) && p.EMAIL.Equals(predicate.EqualsVal));
                                }
                                else if (predicate.ContainsVal != null)
                                {
                                    andFilter = andFilter.And(p => (p.EMAIL != null) && p.EMAIL.Contains(predicate.ContainsVal));
                                }
                                else if (predicate.InVals != null)
                                {
                                    andFilter = andFilter.And(p => (p.EMAIL != null) && predicate.InVals.Contains(p.EMAIL));
                                }
                                break;
                            case "MEMBER_NUMBER":
                                if (predicate.EqualsVal != null)
                                {
                                    andFilter = andFilter.And(p => (p.MEMBER_NUMBER != null) && p.MEMBER_NUMBER.Equals(predicate.EqualsVal));
                                }
                                else if (predicate.ContainsVal != null)
                                {
                                    andFilter = andFilter.And(p => (p.MEMBER_NUMBER != null) && p.MEMBER_NUMBER.Contains(predicate.ContainsVal));
                                }
                                else if (predicate.InVals != null)
                                {
                                    andFilter = andFilter.And(p => (p.MEMBER_NUMBER != null) && predicate.InVals.Contains(p.MEMBER_NUMBER));
                                }
                                break;
                            case "MEDICARE_NUMBER":
                                if (predicate.EqualsVal != null)
                                {
                                    andFilter = andFilter.And(p => (p.MEDICARE_NUMBER != null) && p.MEDICARE_NUMBER.Equals(predicate.EqualsVal));
                                }
                                else if (predicate.ContainsVal != null)
                                {
                                    andFilter = andFilter.And(p => (p.MEDICARE_NUMBER != null) && p.MEDICARE_NUMBER.Contains(predicate.ContainsVal));
                                }
                                else if (predicate.InVals != null)
                                {
                                    andFilter = andFilter.And(p => (p.MEDICARE_NUMBER != null) && predicate.InVals.Contains(p.MEDICARE_NUMBER));
                                }
                                break;
                            case "DVA_NUMBER":
                                if (predicate.EqualsVal != null)
                                {
                                    andFilter = andFilter.And(p => (p.DVA_NUMBER != null) && p.DVA_NUMBER.Equals(predicate.EqualsVal));
                                }
                                else if (predicate.ContainsVal != null)
                                {
                                    andFilter = andFilter.And(p => (p.DVA_NUMBER != null) && p.DVA_NUMBER.Contains(predicate.ContainsVal));
                                }
                                else if (predicate.InVals != null)
                                {
                                    andFilter = andFilter.And(p => (p.DVA_NUMBER != null) && predicate.InVals.Contains(p.DVA_NUMBER));
                                }
                                break;
                            case "SOURCE":
                                if (predicate.EqualsVal != null)
                                {
                                    andFilter = andFilter.And(p => (p.SOURCE != null) && p.SOURCE.Equals(predicate.EqualsVal));
                                }
                                else if (predicate.ContainsVal != null)
                                {
                                    andFilter = andFilter.And(p => (p.SOURCE != null) && p.SOURCE.Contains(predicate.ContainsVal));
                                }
                                else if (predicate.InVals != null)
                                {
                                    andFilter = andFilter.And(p => (p.SOURCE != null) && predicate.InVals.Contains(p.SOURCE));
                                }
                                break;
                            case "HEALTHFUND_IDENTIFIER":
                                if (predicate.EqualsVal != null)
                                {
                                    andFilter = andFilter.And(p => (p.HEALTHFUND_IDENTIFIER != null) && p.HEALTHFUND_IDENTIFIER.Equals(predicate.EqualsVal));
                                }
                                else if (predicate.ContainsVal != null)
                                {
                                    andFilter = andFilter.And(p => (p.HEALTHFUND_IDENTIFIER != null) && p.HEALTHFUND_IDENTIFIER.Contains(predicate.ContainsVal));
                                }
                                else if (predicate.InVals != null)
                                {
                                    andFilter = andFilter.And(p => (p.HEALTHFUND_IDENTIFIER != null) && predicate.InVals.Contains(p.HEALTHFUND_IDENTIFIER));
                                }
                                break;
                            case "REFERENCE":
                                if (predicate.EqualsVal != null)
                                {
                                    andFilter = andFilter.And(p => (p.REFERENCE != null) && p.REFERENCE.Equals(predicate.EqualsVal));
                                }
                                else if (predicate.ContainsVal != null)
                                {
                                    andFilter = andFilter.And(p => (p.REFERENCE != null) && p.REFERENCE.Contains(predicate.ContainsVal));
                                }
                                else if (predicate.InVals != null)
                                {
                                    andFilter = andFilter.And(p => (p.REFERENCE != null) && predicate.InVals.Contains(p.REFERENCE));
                                }
                                break;
                            case "NHI_NUMBER":
                                if (predicate.EqualsVal != null)
                                {
                                    andFilter = andFilter.And(p => (p.NHI_NUMBER != null) && p.NHI_NUMBER.Equals(predicate.EqualsVal));
                                }
                                else if (predicate.ContainsVal != null)
                                {
                                    andFilter = andFilter.And(p => (p.NHI_NUMBER != null) && p.NHI_NUMBER.Contains(predicate.ContainsVal));
                                }
                                else if (predicate.InVals != null)
                                {
                                    andFilter = andFilter.And(p => (p.NHI_NUMBER != null) && predicate.InVals.Contains(p.NHI_NUMBER));
                                }
                                break;
                            default:
                                // A name unknown even to the wider set is refused, and the error
                                // names StringPredicate as the predicate kind.
                                throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.InvalidProperty("StringPredicate", propertyName));
                        }
                    }
                    else
                    {
                        // With showAllProperties false, a wider column such as EMAIL gets the same
                        // InvalidProperty error as a name that does not exist, so the reply does
                        // not reveal which names exist.
                        throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.InvalidProperty("StringPredicate", propertyName));
                    }
                    break;
            }

            // Returned whether or not a clause was added; the caller always reassigns its filter
            // from this value.
            return andFilter;
        }

        /// <summary>
        /// Adds one numeric clause to an AND chain for MEDICARE_REFNO or HEALTHFUND_REFNO. There is
        /// no showAllProperties parameter, since SensitiveSearch calls this overload only when that
        /// flag is true. EqualsVal wins over InVals, and a leaf with neither leaves the chain
        /// unchanged.
        /// </summary>
        private Expression<Func<PatientsModel, bool>> AddAndPredicate(Expression<Func<PatientsModel, bool>> andFilter, string propertyName, DoublePredicate predicate)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.MissingPropertyName());
            }
            // Names are matched case-insensitively, as in the string overload.
            switch (propertyName.ToUpper())
            {
                case "MEDICARE_REFNO":
                    if (predicate.EqualsVal.HasValue)
                    {
                        // Exact double equality is used, so a stored 12.0 matches EqualsVal 12 but
                        // a value off in the last binary digit does not. Rows whose column is null
                        // never match.
                        andFilter = andFilter.And(p => p.MEDICARE_REFNO.HasValue && p.MEDICARE_REFNO.Value.Equals(predicate.EqualsVal.Value));
                    }
                    else if (predicate.InVals != null)
                    {
                        // The row matches when its value is in InVals; an empty list matches no
                        // row.
                        andFilter = andFilter.And(p => p.MEDICARE_REFNO.HasValue && predicate.InVals.Contains(p.MEDICARE_REFNO.Value));
                    }
                    break;
                case "HEALTHFUND_REFNO":
                    if (predicate.EqualsVal.HasValue)
                    {
                        andFilter = andFilter.And(p => p.HEALTHFUND_REFNO.HasValue && p.HEALTHFUND_REFNO.Value.Equals(predicate.EqualsVal.Value));
                    }
                    else if (predicate.InVals != null)
                    {
                        andFilter = andFilter.And(p => p.HEALTHFUND_REFNO.HasValue && predicate.InVals.Contains(p.HEALTHFUND_REFNO.Value));
                    }
                    break;
                default:
                    // Any other name, including the string and date columns, gets InvalidProperty
                    // with DoublePredicate as the kind.
                    throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.InvalidProperty("DoublePredicate", propertyName));
            }

            return andFilter;
        }


        /// <summary>
        /// Adds a birth-date condition to an AND chain; BIRTHDATE is the only name accepted.
        /// EqualsVal, when set, is used alone and the bounds are ignored. Otherwise each bound that
        /// is set adds its own clause.
        /// </summary>
        private Expression<Func<PatientsModel, bool>> AddAndPredicate(Expression<Func<PatientsModel, bool>> andFilter, string propertyName, DatePredicate predicate)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.MissingPropertyName());
            }
            // The comparison is case-insensitive, so "birthDate" is accepted.
            if (propertyName.ToUpper().Equals("BIRTHDATE"))
            {
                if (predicate.EqualsVal.HasValue)
                {
                    // An exact match of the stored value against EqualsVal; rows with no birth
                    // date never match.
                    andFilter = andFilter.And(p => p.BIRTHDATE.HasValue && p.BIRTHDATE.Value == predicate.EqualsVal.Value);
                }
                else
                {
                    // With both bounds set, the two clauses are ANDed into an inclusive range:
                    // lower A and upper B keep rows with A <= BIRTHDATE <= B. If A is after B, no
                    // row matches. With neither bound set, nothing is added.
                    if (predicate.GreaterOrEqualVal.HasValue)
                    {
                        // Inclusive lower bound; a birth date equal to GreaterOrEqualVal matches.
                        andFilter = andFilter.And(p => p.BIRTHDATE.HasValue && p.BIRTHDATE.Value >= predicate.GreaterOrEqualVal.Value);
                    }
                    if (predicate.LessOrEqualVal.HasValue)
                    {
                        // Inclusive upper bound; this is a separate AND term, so on its own it
                        // keeps every row on or before LessOrEqualVal.
                        andFilter = andFilter.And(p => p.BIRTHDATE.HasValue && p.BIRTHDATE.Value <= predicate.LessOrEqualVal.Value);
                    }
                }
            }
            else
            {
                // Any other property name is refused with DatePredicate as the kind.
                throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.InvalidProperty("DatePredicate", propertyName));
            }

            return andFilter;
        }

        /// <summary>
        /// OR counterpart of the string AND overload, with the same name rules and the same order
        /// of equals, contains and in-list. Each clause is ORed onto the chain, so a leaf setting
        /// none of the three values adds nothing. In a chain that began with
        /// PredicateBuilder.False, an Or list whose every leaf is empty then matches no row.
        /// </summary>
        private Expression<Func<PatientsModel, bool>> AddOrPredicate(Expression<Func<PatientsModel, bool>> orFilter, string propertyName, StringPredicate predicate, bool showAllProperties)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.MissingPropertyName());
            }
            // Upper-casing makes the lookup case-insensitive, as in the AND overload.
            switch (propertyName.ToUpper())
            {
                case "GIVEN":
                    if (predicate.EqualsVal != null)
                    {
                        // As in the AND overload, the lambda captures the predicate object, and
                        // rows with a null GIVEN fail this disjunct.
                        orFilter = orFilter.Or(p => (p.GIVEN != null) && p.GIVEN.Equals(predicate.EqualsVal));
                    }
                    else if (predicate.ContainsVal != null)
                    {
                        orFilter = orFilter.Or(p => (p.GIVEN != null) && p.GIVEN.Contains(predicate.ContainsVal));
                    }
                    else if (predicate.InVals != null)
                    {
                        orFilter = orFilter.Or(p => (p.GIVEN != null) && predicate.InVals.Contains(p.GIVEN));
                    }
                    break;
                case "SURNAME":
                    if (predicate.EqualsVal != null)
                    {
                        orFilter = orFilter.Or(p => (p.SURNAME != null) && p.SURNAME.Equals(predicate.EqualsVal));
                    }
                    else if (predicate.ContainsVal != null)
                    {
                        orFilter = orFilter.Or(p => (p.SURNAME != null) && p.SURNAME.Contains(predicate.ContainsVal));
                    }
                    else if (predicate.InVals != null)
                    {
                        orFilter = orFilter.Or(p => (p.SURNAME != null) && predicate.InVals.Contains(p.SURNAME));
                    }
                    break;
                default:
                    // Only GIVEN and SURNAME are open without this flag; the wider columns below
                    // are refused unless it is true.
                    if (showAllProperties)
                    {
                        switch (propertyName.ToUpper())
                        {
                            case "NICKNAME":
                                if (predicate.EqualsVal != null)
                                {
                                    orFilter = orFilter.Or(p => (p.NICKNAME != null) && p.NICKNAME.Equals(predicate.EqualsVal));
                                }
                                else if (predicate.ContainsVal != null)
                                {
                                    orFilter = orFilter.Or(p => (p.NICKNAME != null) && p.NICKNAME.Contains(predicate.ContainsVal));
                                }
                                else if (predicate.InVals != null)
                                {
                                    orFilter = orFilter.Or(p => (p.NICKNAME != null) && predicate.InVals.Contains(p.NICKNAME));
                                }
                                break;
                            case "MOBILE_PHONE":
                                if (predicate.EqualsVal != null)
                                {
                                    orFilter = orFilter.Or(p => (p.MOBILE_PHONE != null) && p.MOBILE_PHONE.Equals(predicate.EqualsVal));
                                }
                                else if (predicate.ContainsVal != null)
                                {
                                    orFilter = orFilter.Or(p => (p.MOBILE_PHONE != null) && p.MOBILE_PHONE.Contains(predicate.ContainsVal));
                                }
                                else if (predicate.InVals != null)
                                {
                                    orFilter = orFilter.Or(p => (p.MOBILE_PHONE != null) && predicate.InVals.Contains(p.MOBILE_PHONE));
                                }
                                break;
                            case "EMAIL":
                                if (predicate.EqualsVal != null)
                                {
                                    orFilter = orFilter.Or(p => (p.EMAIL != null) && p.EMAIL.Equals(predicate.EqualsVal));
                                }
                                else if (predicate.ContainsVal != null)
                                {
                                    orFilter = orFilter.Or(p => (p.EMAIL != null) && p.EMAIL.Contains(predicate.ContainsVal));
                                }
                                else if (predicate.InVals != null)
                                {
                                    orFilter = orFilter.Or(p => (p.EMAIL != null) && predicate.InVals.Contains(p.EMAIL));
                                }
                                break;
                            case "MEMBER_NUMBER":
                                if (predicate.EqualsVal != null)
                                {
                                    orFilter = orFilter.Or(p => (p.MEMBER_NUMBER != null) && p.MEMBER_NUMBER.Equals(predicate.EqualsVal));
                                }
                                else if (predicate.ContainsVal != null)
                                {
                                    orFilter = orFilter.Or(p => (p.MEMBER_NUMBER != null) && p.MEMBER_NUMBER.Contains(predicate.ContainsVal));
                                }
                                else if (predicate.InVals != null)
                                {
                                    orFilter = orFilter.Or(p => (p.MEMBER_NUMBER != null) && predicate.InVals.Contains(p.MEMBER_NUMBER));
                                }
                                break;
                            case "MEDICARE_NUMBER":
                                if (predicate.EqualsVal != null)
                                {
                                    orFilter = orFilter.Or(p => (p.MEDICARE_NUMBER != null) && p.MEDICARE_NUMBER.Equals(predicate.EqualsVal));
                                }
                                else if (predicate.ContainsVal != null)
                                {
                                    orFilter = orFilter.Or(p => (p.MEDICARE_NUMBER != null) && p.MEDICARE_NUMBER.Contains(predicate.ContainsVal));
                                }
                                else if (predicate.InVals != null)
                                {
                                    orFilter = orFilter.Or(p => (p.MEDICARE_NUMBER != null) && predicate.InVals.Contains(p.MEDICARE_NUMBER));
                                }
                                break;
                            case "DVA_NUMBER":
                                if (predicate.EqualsVal != null)
                                {
                                    orFilter = orFilter.Or(p => (p.DVA_NUMBER != null) && p.DVA_NUMBER.Equals(predicate.EqualsVal));
                                }
                                else if (predicate.ContainsVal != null)
                                {
                                    orFilter = orFilter.Or(p => (p.DVA_NUMBER != null) && p.DVA_NUMBER.Contains(predicate.ContainsVal));
                                }
                                else if (predicate.InVals != null)
                                {
                                    orFilter = orFilter.Or(p => (p.DVA_NUMBER != null) && predicate.InVals.Contains(p.DVA_NUMBER));
                                }
                                break;
                            case "SOURCE":
                                if (predicate.EqualsVal != null)
                                {
                                    orFilter = orFilter.Or(p => (p.SOURCE != null) && p.SOURCE.Equals(predicate.EqualsVal));
                                }
                                else if (predicate.ContainsVal != null)
                                {
                                    orFilter = orFilter.Or(p => (p.SOURCE != null) && p.SOURCE.Contains(predicate.ContainsVal));
                                }
                                else if (predicate.InVals != null)
                                {
                                    orFilter = orFilter.Or(p => (p.SOURCE != null) && predicate.InVals.Contains(p.SOURCE));
                                }
                                break;
                            case "HEALTHFUND_IDENTIFIER":
                                if (predicate.EqualsVal != null)
                                {
                                    orFilter = orFilter.Or(p => (p.HEALTHFUND_IDENTIFIER != null) && p.HEALTHFUND_IDENTIFIER.Equals(predicate.EqualsVal));
                                }
                                else if (predicate.ContainsVal != null)
                                {
                                    orFilter = orFilter.Or(p => (p.HEALTHFUND_IDENTIFIER != null) && p.HEALTHFUND_IDENTIFIER.Contains(predicate.ContainsVal));
                                }
                                else if (predicate.InVals != null)
                                {
                                    orFilter = orFilter.Or(p => (p.HEALTHFUND_IDENTIFIER != null) && predicate.InVals.Contains(p.HEALTHFUND_IDENTIFIER));
                                }
                                break;
                            case "REFERENCE":
                                if (predicate.EqualsVal != null)
                                {
                                    orFilter = orFilter.Or(p => (p.REFERENCE != null) && p.REFERENCE.Equals(predicate.EqualsVal));
                                }
                                else if (predicate.ContainsVal != null)
                                {
                                    orFilter = orFilter.Or(p => (p.REFERENCE != null) && p.REFERENCE.Contains(predicate.ContainsVal));
                                }
                                else if (predicate.InVals != null)
                                {
                                    orFilter = orFilter.Or(p => (p.REFERENCE != null) && predicate.InVals.Contains(p.REFERENCE));
                                }
                                break;
                            case "NHI_NUMBER":
                                if (predicate.EqualsVal != null)
                                {
                                    orFilter = orFilter.Or(p => (p.NHI_NUMBER != null) && p.NHI_NUMBER.Equals(predicate.EqualsVal));
                                }
                                else if (predicate.ContainsVal != null)
                                {
                                    orFilter = orFilter.Or(p => (p.NHI_NUMBER != null) && p.NHI_NUMBER.Contains(predicate.ContainsVal));
                                }
                                else if (predicate.InVals != null)
                                {
                                    orFilter = orFilter.Or(p => (p.NHI_NUMBER != null) && predicate.InVals.Contains(p.NHI_NUMBER));
                                }
                                break;
                            default:
                                throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.InvalidProperty("StringPredicate", propertyName));
                        }
                    }
                    else
                    {
                        // Same single error for hidden and unknown names as in the AND overload.
                        throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.InvalidProperty("StringPredicate", propertyName));
                    }
                    break;
            }

            return orFilter;
        }

        /// <summary>
        /// OR counterpart of the double AND overload, for MEDICARE_REFNO and HEALTHFUND_REFNO only.
        /// The caller applies the showAllProperties gate. EqualsVal wins over InVals, and a leaf
        /// with neither adds no disjunct.
        /// </summary>
        private Expression<Func<PatientsModel, bool>> AddOrPredicate(Expression<Func<PatientsModel, bool>> orFilter, string propertyName, DoublePredicate predicate)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.MissingPropertyName());
            }
            switch (propertyName.ToUpper())
            {
                case "MEDICARE_REFNO":
                    if (predicate.EqualsVal.HasValue)
                    {
                        // Exact double equality; a row with a null MEDICARE_REFNO does not satisfy
                        // this disjunct.
                        orFilter = orFilter.Or(p => p.MEDICARE_REFNO.HasValue && p.MEDICARE_REFNO.Value.Equals(predicate.EqualsVal.Value));
                    }
                    else if (predicate.InVals != null)
                    {
                        orFilter = orFilter.Or(p => p.MEDICARE_REFNO.HasValue && predicate.InVals.Contains(p.MEDICARE_REFNO.Value));
                    }
                    break;
                case "HEALTHFUND_REFNO":
                    if (predicate.EqualsVal.HasValue)
                    {
                        orFilter = orFilter.Or(p => p.HEALTHFUND_REFNO.HasValue && p.HEALTHFUND_REFNO.Value.Equals(predicate.EqualsVal.Value));
                    }
                    else if (predicate.InVals != null)
                    {
                        orFilter = orFilter.Or(p => p.HEALTHFUND_REFNO.HasValue && predicate.InVals.Contains(p.HEALTHFUND_REFNO.Value));
                    }
                    break;
                default:
                    // Other names are refused with DoublePredicate as the kind.
                    throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.InvalidProperty("DoublePredicate", propertyName));
            }

            return orFilter;
        }

        /// <summary>
        /// OR counterpart of the date AND overload; BIRTHDATE is the only accepted name. Unlike the
        /// AND overload, both bounds must go into one disjunct, because two separate OR terms would
        /// match almost every row.
        /// </summary>
        private Expression<Func<PatientsModel, bool>> AddOrPredicate(Expression<Func<PatientsModel, bool>> orFilter, string propertyName, DatePredicate predicate)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.MissingPropertyName());
            }
            // Case-insensitive name match, as in the other overloads.
            if (propertyName.ToUpper().Equals("BIRTHDATE"))
            {
                if (predicate.EqualsVal.HasValue)
                {
                    // EqualsVal, when set, is the whole disjunct and the bounds are ignored.
                    orFilter = orFilter.Or(p => p.BIRTHDATE.HasValue && p.BIRTHDATE.Value == predicate.EqualsVal.Value);
                }
                else
                {
                    // In an OR chain, both bounds together are ORed in as one disjunct, so
                    // setting both matches only rows inside the range, as in the AND overload.
                    if (predicate.GreaterOrEqualVal.HasValue)
                    {
                        // When LessOrEqualVal is unset, the inner check is true for every row, so
                        // only the lower bound applies. With both set, lower A and upper B give
                        // one disjunct that is true only for A <= BIRTHDATE <= B.
                        orFilter = orFilter.Or(p => p.BIRTHDATE.HasValue && p.BIRTHDATE.Value >= predicate.GreaterOrEqualVal.Value && (!predicate.LessOrEqualVal.HasValue || p.BIRTHDATE.Value <= predicate.LessOrEqualVal.Value));
                    }
                    else if (predicate.LessOrEqualVal.HasValue)
                    {
                        // Upper bound alone, reached only when no lower bound was given. With no
                        // bounds and no EqualsVal, nothing is ORed in.
                        orFilter = orFilter.Or(p => p.BIRTHDATE.HasValue && p.BIRTHDATE.Value <= predicate.LessOrEqualVal.Value);
                    }
                }
            }
            else
            {
                throw ODataErrorException(HttpStatusCode.BadRequest, ErrorGeneratorLocal.InvalidProperty("DatePredicate", propertyName));
            }

            // Returned unchanged when the leaf carried no date values, so the caller's chain keeps
            // its previous disjuncts.
            return orFilter;
        }
    }
}
