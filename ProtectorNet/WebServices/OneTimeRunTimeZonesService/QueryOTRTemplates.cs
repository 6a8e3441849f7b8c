/*
 * Requests a page of OTRTemplate records, using the paging fields inherited from
 * GenericPagedRequest and OTRType to name the template type.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{
    public class QueryOTRTemplates : GenericPagedRequest<OTRTemplate>
    {
        public OTRTemplateType OTRType { get; set; }
        public QueryOTRTemplates() : base() { }
    }
}
