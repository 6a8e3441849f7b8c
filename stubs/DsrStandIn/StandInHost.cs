/*
 * The HTTP side of the DSR stand-in: POST /dsr/AccessControl and /dsr/Management, each SOAP request
 * read into its message contract, answered by StandInDsr, and written back (a SOAP fault when the
 * stand-in refuses it).
 */
using System.Text;

namespace ProtectorNet.Stubs.DsrStandIn;

public static class StandInHost
{
    public static async Task<WebApplication> StartAsync(StandInDsr dsr, string url)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();
        app.MapPost("/dsr/{service}", async (string service, HttpRequest http) =>
        {
            var (body, soap, messageId) = SoapCodec.Open(await new StreamReader(http.Body).ReadToEndAsync());
            try
            {
                var contract = SoapCodec.ContractType("Dsr" + service, body.Name.LocalName)
                    ?? throw new NotSupportedException($"{service}/{body.Name.LocalName} is not an operation of the DSR");
                var answer = dsr.Handle(SoapCodec.Read(contract, body));
                var reply = SoapCodec.Write(answer, soap, messageId, $"{SoapCodec.DsrNamespace}/{service}Interface/{body.Name.LocalName}Response");
                return Results.Text(reply, SoapCodec.ContentType(soap), Encoding.UTF8);
            }
            catch (Exception e)
            {
                Console.WriteLine($"! {e.Message}");
                return Results.Text(SoapCodec.Fault(e.Message, soap, messageId), SoapCodec.ContentType(soap), Encoding.UTF8, 500);
            }
        });
        await app.StartAsync();
        return app;
    }
}
