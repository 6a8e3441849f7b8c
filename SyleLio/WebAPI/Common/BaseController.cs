/*
 * Base controller that gives API controllers shared paging, validation and error-reply helpers.
 * Paging counts the full query, then passes it to PagedResultSet with a normalized page number,
 * page size and ordering, and wraps the page in a GenericPagedResponse. Validation either checks a
 * model against its data annotations, keeping any failures in LastValidationResults, or turns
 * ModelState errors into a 400 reply. The 400 and 404 replies share one body shape: a valError
 * object with an error code, a top-level message and a list of per-field errors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebAPI.Common;


public class BaseController
:
ControllerBase
{

    /// <summary>
    /// Reads the remote address from the current HttpContext, so it is only meaningful while a
    /// request is being handled.
    /// </summary>
    protected string GetRequestIPAddress ()
    {
        return HttpContext.Connection.RemoteIpAddress.ToString();
    }



    /// <summary>
    /// Starts as an empty list and is replaced by Validate only when a model fails, so it then
    /// holds every failed rule from that call.
    /// </summary>
    public IEnumerable<ValidationResult> LastValidationResults { get; private set; } = new List<ValidationResult>();







    #region Paging helpers
    /// <summary>
    /// Counts the whole query first so the response can report the total, then asks PagedResultSet
    /// for one page. A page number of zero or less becomes 1, and a page size of zero or less
    /// becomes Int32.MaxValue so all rows come back on one page. The request's ordering is used
    /// unless it is null or empty, in which case defaultOrderBy applies. Example: PageNumber 0,
    /// PerPage 0 and no ordering give page 1 holding every row in the default order.
    /// </summary>
    [System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
    protected async Task<GenericPagedResponse<T>> DefaultPagedResponse<T> (IQueryable<T> query, IPagedRequest<T> request, CancellationToken ct, params OrderByDefinition[] defaultOrderBy)
    {
        // A query over objects already in memory (the lock gateways with their connection state) is counted as it is.
        return new GenericPagedResponse<T>(
            await PagedResultSet<T>.Create(
                query.Provider is Microsoft.EntityFrameworkCore.Query.IAsyncQueryProvider ? await query.CountAsync() : query.Count(),
                query,
                request.PageNumber <= 0 ? 1 : request.PageNumber,
                request.PerPage <= 0 ? Int32.MaxValue : request.PerPage,
                request.OrderByDefintion == null || request.OrderByDefintion.Count() == 0 ? defaultOrderBy.ToList() : request.OrderByDefintion,
                ct));
    }

    /// <summary>
    /// Same normalization as the overload above, but passes a default cancellation token to the
    /// page fetch.
    /// </summary>
    [System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
    protected async Task<GenericPagedResponse<T>> DefaultPagedResponse<T> (IQueryable<T> query, IPagedRequest<T> request, params OrderByDefinition[] defaultOrderBy)
    {
        // A query over objects already in memory (the map objects with their live state) has no
        // database behind it and is counted as it is.
        return new GenericPagedResponse<T>(
            await PagedResultSet<T>.Create(
                query.Provider is Microsoft.EntityFrameworkCore.Query.IAsyncQueryProvider ? await query.CountAsync() : query.Count(),
                query,
                request.PageNumber <= 0 ? 1 : request.PageNumber,
                request.PerPage <= 0 ? Int32.MaxValue : request.PerPage,
                request.OrderByDefintion == null || request.OrderByDefintion.Count() == 0 ? defaultOrderBy.ToList() : request.OrderByDefintion,
                default(CancellationToken)));
    }

    /// <summary>
    /// Lets the request be typed for TR while the query yields T, so a projected query can be paged
    /// with the same page, size and ordering rules.
    /// </summary>
    protected async Task<GenericPagedResponse<T>> DefaultPagedResponse<T, TR> (IQueryable<T> query, IPagedRequest<TR> request, CancellationToken ct, params OrderByDefinition[] defaultOrderBy)
    {
        return new GenericPagedResponse<T>(
            await PagedResultSet<T>.Create(
                await query.CountAsync(),
                query,
                request.PageNumber <= 0 ? 1 : request.PageNumber,
                request.PerPage <= 0 ? Int32.MaxValue : request.PerPage,
                request.OrderByDefintion == null || request.OrderByDefintion.Count() == 0 ? defaultOrderBy.ToList() : request.OrderByDefintion,
                ct));
    }

    protected async Task<GenericPagedResponse<T>> DefaultPagedResponse<T, TR> (IQueryable<T> query, IPagedRequest<TR> request, params OrderByDefinition[] defaultOrderBy)
    {
        return new GenericPagedResponse<T>(
            await PagedResultSet<T>.Create(
                await query.CountAsync(),
                query,
                request.PageNumber <= 0 ? 1 : request.PageNumber,
                request.PerPage <= 0 ? Int32.MaxValue : request.PerPage,
                request.OrderByDefintion == null || request.OrderByDefintion.Count() == 0 ? defaultOrderBy.ToList() : request.OrderByDefintion,
                default(CancellationToken)));
    }
    #endregion









    /// <summary>
    /// Validator.TryValidateObject runs every data-annotation attribute on the model's own
    /// properties, not only Required ones, and does not walk into nested objects. On failure it
    /// stores the results and returns false; on success it returns true and leaves
    /// LastValidationResults as it was.
    /// </summary>
    protected virtual bool Validate <T>(T model)
    {
        var properties = typeof(T).GetProperties();
        var ctx = new ValidationContext(model, serviceProvider: null, items: null);
        var validationResults = new List<ValidationResult>();
        var valid = Validator.TryValidateObject(model, ctx, validationResults, validateAllProperties: true);

        if (!valid)
        {
            LastValidationResults = validationResults;
            return false;
        }

        return true;
    }




    /// <summary>
    /// When ModelState is valid, result is null and the method returns true. Otherwise each error
    /// under each key becomes one ValidationResult tagged with that key. result then becomes a 400
    /// whose top-level Message is the first error and whose Errors list names the field of every
    /// error.
    /// </summary>
    protected virtual bool ValidateModelState (out ActionResult result)
    {
        if (ModelState.IsValid)
        {
            result = null;
            return true;
        }

        var errors = new List<ValidationResult>();
        foreach (var pair in ModelState)
        {
            foreach (var error in pair.Value.Errors)
                errors.Add(new ValidationResult(error.ErrorMessage, new List<string>() {pair.Key}));

        }

        result = new BadRequestObjectResult(new { valError = new { ErrorCode = "valError", Message = errors.Select(a => a.ErrorMessage).FirstOrDefault(), Errors = errors.Select(a => new { ErrorCode = "valError", FieldName = a.MemberNames.FirstOrDefault(), Message = a.ErrorMessage }) } });
        return false;
    }






    /// <summary>
    /// Builds the same 400 body as ValidateModelState; each result's first member name becomes its
    /// FieldName. With no results, Message is null and Errors is empty.
    /// </summary>
    protected static async Task<ActionResult> ReturnValidationError (object requestDto, params ValidationResult[] errors)
    {
        return new BadRequestObjectResult(new { valError = new { ErrorCode = "valError", Message = errors.Select(a => a.ErrorMessage).FirstOrDefault(), Errors = errors.Select(a => new { ErrorCode = "valError", FieldName = a.MemberNames.FirstOrDefault(), Message = a.ErrorMessage }) } });        
    }




    /// <summary>
    /// Wraps one message in a ValidationResult whose member name is an empty string, so the single
    /// error has an empty FieldName.
    /// </summary>
    protected virtual async Task<ActionResult> ReturnValidationError (string errMsg)
    {
        return await ReturnValidationError(null, new System.ComponentModel.DataAnnotations.ValidationResult(errMsg, new List<string>() { "" }));
    }








    /// <summary>
    /// Returns a 404 with the same valError layout. Lang.Validation.NotFound is formatted with
    /// value as argument 0, and that message is used both at the top level and for the single error
    /// on the named parameter.
    /// </summary>
    protected static ActionResult ReturnNotFoundError (string parameter, object value)
    {
        return new NotFoundObjectResult(new
        {
            valError = new ResponseStatus
            {
                ErrorCode = "valError",
                Message = string.Format(Lang.Validation.NotFound, value),
                Errors = new List<ValidationError>()
                {
                    new ValidationError
                    {
                        ErrorCode = "valError",
                        FieldName = parameter,
                        Message = string.Format(Lang.Validation.NotFound, value)
                    }
                }
            }
        });
    }






    protected string ValidateHTTPAddress (string addr)
    {
        var trimmed = addr.Trim();
        if (!trimmed.StartsWith("http://") && !trimmed.StartsWith("https://")) trimmed = "http://"+trimmed;
        if (trimmed.EndsWith("/")) trimmed = trimmed.Substring(0, trimmed.Length - 1);
        try
        {
            var uri = new Uri(trimmed);
            if (uri.Scheme != "http" && uri.Scheme != "https") throw new ValidationErrorException(new ValidationResult("Address must be HTTP or HTTPS", new List<string>() { "Address" }));
            return trimmed;
        }
        catch (Exception e)
        {
            // Any exception from parsing, including the one thrown by the scheme check above,
            // leaves here as a ValidationErrorException on the Address field.
            throw new ValidationErrorException(new ValidationResult(e.Message, new List<string>() { "Address" }));
        }
    }



}
