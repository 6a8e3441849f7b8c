/*
 * Base class for API controllers that turns IQueryable sources into paged responses, validates
 * models and builds the error bodies sent to clients. Each DefaultPagedResponse overload counts
 * the query, normalises page number, page size and sort order from the request, passes them to
 * PagedResultSet<T>.Create and wraps the outcome in GenericPagedResponse<T>. Validate stores its
 * failures in LastValidationResults for the caller to read afterwards. ValidateModelState and
 * ReturnValidationError both produce a 400 result with the code "valError", the first message as
 * the summary and one detail per error.
 */
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.WebAPI.Common.DTOs;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Lang;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.Common
{
    /// <summary>
    /// Wrapper Class for APIControllers
    /// </summary>
    public class BaseController : ControllerBase
    {
        /// <summary>
        /// Holds the results of the most recent failed Validate call; a successful call leaves the
        /// previous value in place, so read it only after Validate returns false.
        /// </summary>
        public IEnumerable<ValidationResult> LastValidationResults { get; private set; } = new List<ValidationResult>();

        /// <summary>
        /// The total is counted on the unpaged query, so TotalRecords covers every matching row. A
        /// page number of zero or less becomes 1, and a page size of zero or less becomes
        /// int.MaxValue, giving one page with everything. The request's sort order is used unless
        /// it is null or empty, in which case defaultOrderBy applies.
        /// </summary>
        protected async Task<GenericPagedResponse<T>> DefaultPagedResponse<T>(IQueryable<T> query, IPagedRequest<T> request, CancellationToken ct, params OrderByDefinition[] defaultOrderBy)
        {
            var count = await query.CountAsync(ct);

            var results = await PagedResultSet<T>.Create(count, query,
                request.PageNumber <= 0 ? 1 : request.PageNumber,
                request.PerPage <= 0 ? int.MaxValue : request.PerPage,
                (request.OrderByDefintion != null && request.OrderByDefintion.Count > 0) ? request.OrderByDefintion : defaultOrderBy.ToList(), ct);

            return new GenericPagedResponse<T>(results);
        }

        /// <summary>
        /// Retrieve the IP Address the HTTP request came from
        /// </summary>
        /// <returns></returns>
        protected string GetRequestIPAddress()
        {
            var ip = HttpContext.Connection.RemoteIpAddress!.ToString();
            return ip;
        }

        /// <summary>
        /// Works like the single-type overload, but the request's type argument TR may differ from
        /// the queried T, so a request typed for one model can page a query over another.
        /// </summary>
        protected async Task<GenericPagedResponse<T>> DefaultPagedResponse<T, TR>(IQueryable<T> query, IPagedRequest<TR> request, CancellationToken ct, params OrderByDefinition[] defaultOrderBy)
        {
            var count = await query.CountAsync();

            var results = await PagedResultSet<T>.Create(count, query,
                request.PageNumber <= 0 ? 1 : request.PageNumber,
                request.PerPage <= 0 ? int.MaxValue : request.PerPage,
                (request.OrderByDefintion != null && request.OrderByDefintion.Count > 0) ? request.OrderByDefintion : defaultOrderBy.ToList(), ct);

            return new GenericPagedResponse<T>(results);
        }

        /// <summary>
        /// Variant without a cancellation token; the count and PagedResultSet&lt;T&gt;.Create run
        /// without one.
        /// </summary>
        protected async Task<GenericPagedResponse<T>> DefaultPagedResponse<T>(IQueryable<T> query, IPagedRequest<T> request, params OrderByDefinition[] defaultOrderBy)
        {
            var count = await query.CountAsync();

            var results = await PagedResultSet<T>.Create(count,query,
                request.PageNumber <= 0 ? 1 : request.PageNumber,
                request.PerPage <= 0 ? int.MaxValue : request.PerPage, 
                (request.OrderByDefintion != null && request.OrderByDefintion.Count > 0) ? request.OrderByDefintion : defaultOrderBy.ToList());

            return new GenericPagedResponse<T>(results);
        }

        /// <summary>
        /// Token-free form of the T/TR overload, with the same page, size and order defaults.
        /// </summary>
        protected async Task<GenericPagedResponse<T>> DefaultPagedResponse<T, TR>(IQueryable<T> query, IPagedRequest<TR> request, params OrderByDefinition[] defaultOrderBy)
        {
            var count = await query.CountAsync();

            var results = await PagedResultSet<T>.Create(count, query,
                request.PageNumber <= 0 ? 1 : request.PageNumber,
                request.PerPage <= 0 ? int.MaxValue : request.PerPage, 
                (request.OrderByDefintion != null && request.OrderByDefintion.Count > 0) ? request.OrderByDefintion : defaultOrderBy.ToList());

            return new GenericPagedResponse<T>(results);
        }

        /// <summary>
        /// Checks the data annotations on every property, since validateAllProperties is true, and
        /// not only Required; on success it returns true without touching LastValidationResults.
        /// </summary>
        protected virtual bool Validate<T>(T model)
        {
            ValidationContext context = new ValidationContext(model, null, null);
            List<ValidationResult> validationResult = new List<ValidationResult>();
            if (!Validator.TryValidateObject(model, context, validationResult, true))
            {
                LastValidationResults = validationResult;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true with a null result when ModelState is valid. Otherwise it turns each error
        /// of each entry into a ValidationResult named by that entry's key, so a key "Name" with
        /// two errors gives two details that both name "Name"; the summary message is the first
        /// error found.
        /// </summary>
        protected virtual bool ValidateModelState(out ActionResult result)
        {
            if (ModelState.IsValid)
            {
                result = null;
                return true;
            }

            List<ValidationResult> validationResult = new List<ValidationResult>();
            foreach (var state in ModelState)
            {
                foreach (var error in state.Value.Errors)
                    validationResult.Add(new ValidationResult(error.ErrorMessage, new List<string>() { state.Key }));
            }

            result = new BadRequestObjectResult(new APIErrorResponse<APIErrorBody<string, string, IEnumerable<APIErrorDetail<string, string, string>>>>(new APIErrorBody<string, string, IEnumerable<APIErrorDetail<string, string, string>>>
            (
                "valError",
                validationResult.Select(a => a.ErrorMessage).FirstOrDefault(),
                validationResult.Select(a => new APIErrorDetail<string, string, string>
                (
                     "valError",
                     a.MemberNames.FirstOrDefault(),
                     a.ErrorMessage
                 ))
                )
            ));
            return false;
        }

        /// <summary>
        /// Builds the same 400 body as ValidateModelState from the given results; with no errors
        /// the summary message is null and the detail list is empty.
        /// </summary>
        protected virtual async Task<ActionResult> ReturnValidationError(object requestDto, params ValidationResult[] errors)
        {
            return new BadRequestObjectResult(new APIErrorResponse<APIErrorBody<string, string, IEnumerable<APIErrorDetail<string, string, string>>>>(new APIErrorBody<string, string, IEnumerable<APIErrorDetail<string, string, string>>>
            (
               "valError",
                errors.Select(a => a.ErrorMessage).FirstOrDefault(),
                errors.Select(a => new APIErrorDetail<string, string, string>
                (
                        "valError",
                     a.MemberNames.FirstOrDefault(),
                     a.ErrorMessage
                 ))
                )
            ));
        }

        /// <summary>
        /// Returns 404 with a ResponseStatus whose message and single field error both format
        /// Validation.NotFound with value; the error names parameter as the field.
        /// </summary>
        protected virtual ActionResult ReturnNotFoundError(string parameter, object value)
        {
            return new NotFoundObjectResult(new APIErrorResponse<ResponseStatus>(new ResponseStatus()
            {
                ErrorCode = "valError",
                Message = string.Format(Validation.NotFound, value),
                Errors = new List<ValidationError>()
                {
                    new ValidationError()
                    {
                        ErrorCode = "valError",
                        FieldName = parameter,
                        Message = string.Format(Validation.NotFound, value),
                    }
                }
            }));
        }
    }
}
