/*
 * Defines an exception type whose constructors pass any message and inner exception straight to
 * Exception.
 */
using System;

namespace ProtectorNet.WebServices {
    
    public class ProductNotLicensedException : Exception {
        /// <summary>
        /// With no message, Message falls back to the default text from Exception.
        /// </summary>
        public ProductNotLicensedException() { }
        public ProductNotLicensedException(string message) : base(message) { }
        public ProductNotLicensedException(string message, Exception innerException) : base(message, innerException) { }
    }

}
