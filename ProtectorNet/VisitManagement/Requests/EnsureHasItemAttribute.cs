/*
 * Validation attribute that accepts only lists holding at least one element.
 */
using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.VisitManagement.Requests
{
    public class EnsureHasItemAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            var valueList = value as IList;
            // Null and non-IList values fail too.
            return valueList is not null && valueList.Count > 0;
        }
    }
}
