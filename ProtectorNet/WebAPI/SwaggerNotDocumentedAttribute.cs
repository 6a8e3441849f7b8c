namespace ProtectorNet.WebAPI;

/// <summary>
/// Forces actions to be excluded from Swagger.
/// </summary>
public class SwaggerNotDocumentedAttribute : System.Attribute
{
}
