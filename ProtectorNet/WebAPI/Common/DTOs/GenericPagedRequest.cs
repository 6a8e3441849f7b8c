/*
 * Paged request DTO whose OrderBy text is parsed into OrderByDefinition entries each time it is
 * set; the paging code then reads those entries through OrderByDefintion.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ProtectorNet.WebAPI.Common.DTOs
{
    public class GenericPagedRequest<T> : IPagedRequest<T>
    {
        public int PageNumber { get; set; }

        /// <summary>
        /// Zero passes this range check, and BaseController later treats it as no page limit.
        /// </summary>
        [Range(0, 500, ErrorMessageResourceName = "AttributeRange", ErrorMessageResourceType = typeof(Lang.Validation))]
        public int PerPage { get; set; }

        private string orderBy;
        public string OrderBy
        {
            get => orderBy;
            set
            {
                orderBy = value;
                // Setting OrderBy replaces OrderByDefintion, but assigning OrderByDefintion
                // directly does not update the OrderBy text.
                OrderByDefintion = UpdateOrderByDefinition(value);
            }
        }

        [IgnoreDataMember]
        public List<OrderByDefinition> OrderByDefintion { get; set; }

        public string? Filter { get; set; }

        /// <summary>
        /// Splits the text on commas, then each entry on spaces. The first word is the member name,
        /// and only a second word equal to Desc, ignoring case, makes the entry descending. For
        /// example, "Name desc, Id" yields Name descending then Id ascending. Null or empty text
        /// yields an empty list.
        /// </summary>
        protected List<OrderByDefinition> UpdateOrderByDefinition(string value)
        {
            var ret = new List<OrderByDefinition>();
            if (string.IsNullOrEmpty(value))
                return ret;

            var list = value.Split(',');

            foreach (var i in list)
            {
                var def = i.Trim().Split(' ');
                if (def.Length == 1)
                {
                    ret.Add(new OrderByDefinition(OrderByDirection.Asc, def[0].Trim()));
                }
                else
                {
                    var direciton = def[1].Equals("Desc", System.StringComparison.CurrentCultureIgnoreCase) ? OrderByDirection.Desc : OrderByDirection.Asc;
                    ret.Add(new OrderByDefinition(direciton, def[0].Trim()));
                }
            }

            return ret;
        }
    }
}
