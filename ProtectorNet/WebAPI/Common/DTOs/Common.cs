/*
 * Holds the data shapes shared by the API's requests and responses: enum listings; id, find, list
 * and update replies; paged requests and results; and the ResponseStatus error shape. A paged
 * request parses its OrderBy string into OrderByDefinition items. PagedResultSet.Create feeds
 * those items, with a query, through HandlePagination and records them as JSON in OrderedBy.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.Common.DTOs
{
    public class EnumInfo
    {
        public string Name { get; set; }
        public int Id { get; set; }
        public string Key { get; set; }
    }

    /// <summary>
    /// Lists every member of enum T with its numeric id, its member name as Key, and a description
    /// looked up for the given culture.
    /// </summary>
    public class EnumResponse<T>
    {
        public List<EnumInfo> Results { get; } = new();

        public EnumResponse(System.Globalization.CultureInfo cultureInfo = null)
        {
            // The unbox to int only succeeds for enums whose underlying type is int; other enums
            // throw InvalidCastException here.
            Results = System.Enum.GetValues(typeof(T)).Cast<object>()
                .Select(s => new EnumInfo { Id = (int)s, Name = DescriptiveEnumHelper.GetDescriptionForEnum<T>(s, cultureInfo), Key = s.ToString() }).ToList();
        }
    }

    public class EnumsResponse
    {
        public Dictionary<string, List<EnumInfo>> Results { get; } = new();

        /// <summary>
        /// Maps each distinct enum type to its members, keyed by the type's simple name taken after
        /// the last dot. Key is not filled here, and descriptions are looked up without an explicit
        /// culture.
        /// </summary>
        public EnumsResponse(params System.Type[] types)
        {
            Results = new();
            foreach (var type in types.Distinct())
            {
                var members = System.Enum.GetValues(type).Cast<object>().Select(s => new EnumInfo { Id = (int)s, Name = DescriptiveEnumHelper.GetDescriptionForEnum(s) }).ToList();
                // Two distinct types with the same simple name would collide on this key, and
                // Dictionary.Add then throws ArgumentException.
                Results.Add(type.ToString().Split('.').Last(), members);
            }
        }
    }

    public class GenericActor
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class SplitNamedActor
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    public class GenericAddResponse
    {
        public int Id { get; set; }
        public string Message { get; set; }
    }

    public class GenericGUIDAddResponse
    {
        public System.Guid Id { get; set; }
        public string Message { get; set; }
    }

    public class GenericMultiAddResponse
    {
        public IEnumerable<int> Ids { get; set; }
        public string Message { get; set; }
    }

    public class GenericDeleteResponse
    {
        public int Id { get; set; }

        public GenericDeleteResponse() { }
        public GenericDeleteResponse(int id)
        {
            Id = id;
        }
    }

    public class GenericGUIDDeleteResponse
    {
        public System.Guid Id { get; set; }
    }

    public class GenericFindResponse<T>
    {
        public T Result { get; set; }
        public GenericFindResponse(T result)
        {
            Result = result;
        }
    }

    public class GenericValueResponse<T>
    {
        public T Value { get; set; }
        public GenericValueResponse(T value)
        {
            Value = value;
        }
    }

    public class GenericListResponse<T>
    {
        public IEnumerable<T> Results { get; set; }

        public GenericListResponse(IEnumerable<T> results)
        {
            Results = results;
        }
    }

    /// <summary>
    /// Paged list request made of a page number, a page size, a comma-separated sort string and a
    /// free-form filter. Setting OrderBy also rebuilds OrderByDefintion, so the parsed list always
    /// matches the last string assigned. If OrderBy is never set, the list stays null.
    /// </summary>
    public class GenericPagedRequest<T> : IPagedRequest<T>
    {
        public int PageNumber { get; set; }

        /// <summary>
        /// A value of 0 passes validation and means all rows once HandlePagination runs.
        /// </summary>
        [Range(0, 1000, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Validation))]
        public int PerPage { get; set; }

        private string orderBy;

        public string OrderBy
        {
            get => orderBy;
            set
            {
                orderBy = value;
                OrderByDefintion = UpdateOrderByDefinition(value);
            }
        }

        /// <summary>
        /// Excluded from data-contract and System.Text.Json serialization; it is only ever filled
        /// from OrderBy.
        /// </summary>
        [IgnoreDataMember, System.Text.Json.Serialization.JsonIgnore]
        public List<OrderByDefinition> OrderByDefintion { get; set; }

        public string Filter { get; set; }

        /// <summary>
        /// Parses "Name desc, Id" into Name descending, then Id ascending. Entries are split on
        /// commas, then each is trimmed and split on a space. Any second word other than "desc", in
        /// any letter case, gives ascending. Null or empty input gives an empty list.
        /// </summary>
        protected List<OrderByDefinition> UpdateOrderByDefinition(string value)
        {
            var result = new List<OrderByDefinition>();
            if (string.IsNullOrEmpty(value))
            {
                return result;
            }
            var arrayOrderBy = value.Split(',');
            foreach (var by in arrayOrderBy)
            {
                var arr = by.Trim().Split(' ');
                if (arr.Length == 1)
                {
                    result.Add(new OrderByDefinition(OrderByDirection.Asc, arr[0].Trim()));
                }
                else
                {
                    var ord = arr[1].Equals("Desc", System.StringComparison.CurrentCultureIgnoreCase) ? OrderByDirection.Desc : OrderByDirection.Asc;
                    result.Add(new OrderByDefinition(ord, arr[0].Trim()));
                }
            }
            return result;
        }
    }

    public class GenericPagedPartitionRequest<T> : GenericPagedRequest<T>
    {
        public int? PartitionId { get; set; }

        public string LogicalOperator { get; set; }

        /// <summary>
        /// Starts as an empty array, so it is not null when the request leaves it out.
        /// </summary>
        public int[] TagIds { get; set; } = new int[] { };
    }

    public class GenericPagedResponse<T> : IPagedResultSet<T>
    {
        public int TotalRecords { get; set; }

        public List<T> Results { get; set; } = new List<T>();

        public string OrderedBy { get; set; }

        public GenericPagedResponse() { }

        /// <summary>
        /// Copies the total and the sort text, and takes the same Results list instance rather than
        /// a copy.
        /// </summary>
        public GenericPagedResponse(IPagedResultSet<T> results)
        {
            this.TotalRecords = results.TotalRecords;
            this.Results = results.Results;
            this.OrderedBy = results.OrderedBy;
        }
    }

    public class GenericUpdateRequest : IPatchRequest
    {
        [Required]
        public PatchPropertyUpdate[] Properties { get; set; }
    }

    public class GenericGUIDUpdateRequest
    {
        [Required]
        public PatchPropertyUpdate[] Properties { get; set; }
    }

    public class GenericUpdateResponse : IPatchResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public int Id { get; set; }
        public int Changes { get; set; }

        public GenericUpdateResponse() { }
        public GenericUpdateResponse(int id, int changes)
        {
            this.Id = id;
            this.Changes = changes;
        }
    }

    public class GenericGUIDUpdateResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public System.Guid Id { get; set; }
        public int Changes { get; set; }
    }

    public class GenericLongUpdateResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
        public long Id { get; set; }
        public int Changes { get; set; }
    }

    public class GenericLiveUpdateResponse : GenericUpdateResponse
    {
        public System.Guid? ConfigId { get; set; }
    }

    public class PagedResultSet<T> : IPagedResultSet<T>
    {
        public PagedResultSet()
        {
        }

        public int TotalRecords { get; set; }

        public List<T> Results { get; set; }

        public string OrderedBy { get; set; }

        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// totalRecords is stored exactly as passed. Only the page itself is queried:
        /// HandlePagination sorts and cuts it, and ToListAsync reads it while observing ct.
        /// </summary>
        public static async Task<PagedResultSet<T>> Create(
           int totalRecords,
           IQueryable<T> results,
           int pageNum,
           int perPage,
           List<OrderByDefinition> orderedBy,
           CancellationToken ct = default)
        {
            var page = results.HandlePagination(pageNum, perPage, orderedBy);
            // A page of objects already in memory is read as it is; a database query asynchronously.
            var resTask = page.Provider is Microsoft.EntityFrameworkCore.Query.IAsyncQueryProvider ? page.ToListAsync(ct) : Task.FromResult(page.ToList());
            // OrderedBy holds the definitions as JSON with the enum as a number, so Name
            // descending gives [{"Direction":1,"PropertyName":"Name"}]; null stays null.
            return new PagedResultSet<T>
            {
                TotalRecords = totalRecords,
                Results = await resTask,
                OrderedBy = orderedBy == null ? null : System.Text.Json.JsonSerializer.Serialize(orderedBy),
            };
        }
    }

    /// <summary>
    /// A single sort key; the data-contract attributes mark both members for serialization.
    /// </summary>
    [DataContract]
    public class OrderByDefinition
    {
        public OrderByDefinition() { }
        public OrderByDefinition(OrderByDirection direction, string propName)
        {
            this.Direction = direction;
            this.PropertyName = propName;
        }

        [DataMember]
        public OrderByDirection Direction { get; set; }

        [DataMember]
        public string PropertyName { get; set; }
    }

    public class BaseResponse
    {
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Error block carried by responses; the exception middleware's general branch writes JSON with
    /// these same field names.
    /// </summary>
    public class ResponseStatus
    {
        public string ErrorCode { get; set; }
        public string Message { get; set; }

        public List<ValidationError> Errors { get; set; }
    }

    /// <summary>
    /// One failed rule, together with the field it concerns.
    /// </summary>
    public class ValidationError
    {
        public string ErrorCode { get; set; }
        public string FieldName { get; set; }
        public string Message { get; set; }
    }
}
