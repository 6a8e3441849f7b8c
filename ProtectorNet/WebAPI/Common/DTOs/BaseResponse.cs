using System.Collections.Generic;

namespace ProtectorNet.WebAPI.Common.DTOs
{
    // respone class for base API services like delete,add,update,arvhive,history,etc 
    public class BaseResponse
    {
        /// <summary>
        /// Null unless the handler sets it, so callers must check before reading ErrorCode or
        /// Errors.
        /// </summary>
        public ResponseStatus ResponseStatus { get; set; }

        public BaseResponse() { }
    }

    // generic standard responesestatus class to be used in all API responses
    public class ResponseStatus
    {
        public string ErrorCode { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Per-field failures, each with its own code; this list is null unless filled in.
        /// </summary>
        public List<ValidationError> Errors { get; set; }

        public ResponseStatus()
        {
        }
    }

    // generic standard class to return validation error in all API responses
    public class ValidationError
    {
        public string ErrorCode { get; set; }
        public string FieldName { get; set; }
        public string Message { get; set; }

        public ValidationError() { }
    }
}
