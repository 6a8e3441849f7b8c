/*
 * Document filter that reorders the generated API description's tag list alphabetically by tag
 * name, so the documentation groups appear sorted.
 */
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.Linq;

namespace ProtectorNet.WebAPI.Common
{
    public class OrderTagsDocumentFilter : IDocumentFilter
    {
        public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
        {
            swaggerDoc.Tags = swaggerDoc.Tags.OrderBy(x => x.Name).ToList();
        }
    }
}
