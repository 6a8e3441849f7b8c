/*
 * Holds what a client posts to add an apartment; validation rejects it when Name, Unit or
 * ForwardList is missing, or when either string is empty.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebAPI.Controllers.IntercomService
{
    public class AddApartmentRequest
    {
        [Required]
        public string Name { get; set; }
        [Required]
        public string Unit { get; set; }
        [Required]
        public int Floor { get; set; }
        public string Extension { get; set; }
        [Required]
        public int SiteId { get; set; }
        /// <summary>
        /// Not marked Required, so either id list may be null.
        /// </summary>
        public List<int> Intercoms { get; set; }
        public List<int> Users { get; set; }
        [Required]
        public ForwardListRequest ForwardList { get; set; }
    }
}
