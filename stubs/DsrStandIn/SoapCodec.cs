/*
 * The SOAP side of the DSR stand-in: reads a request envelope (SOAP 1.1 or 1.2, with or without
 * WS-Addressing) into the operation's message contract of stubs/DsrContracts, and writes the reply
 * contract back in the envelope the client used, as WCF's XmlSerializer format lays them out
 * (wrapper element in the DSR namespace, unqualified parts).
 */
using System.Reflection;
using System.ServiceModel;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace ProtectorNet.Stubs.DsrStandIn;

public static class SoapCodec
{
    public const string DsrNamespace = "http://xml.assaabloy.com/dsr/2.0";
    private const string Soap12 = "http://www.w3.org/2003/05/soap-envelope";
    private const string Addressing = "http://www.w3.org/2005/08/addressing";
    private static readonly Dictionary<Type, XmlSerializer> Serializers = new();

    /// <summary>The message contract class of an operation of one of the two DSR interfaces.</summary>
    public static Type? ContractType(string service, string name) =>
        typeof(ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl.Entity).Assembly
            .GetType($"ProtectorNet.Locksets.SolriRex.Services.{service}.{name}");

    private static FieldInfo[] Parts(Type contract) => contract.GetFields()
        .Where(f => f.GetCustomAttribute<MessageBodyMemberAttribute>() != null)
        .OrderBy(f => f.GetCustomAttribute<MessageBodyMemberAttribute>()!.Order).ToArray();

    private static XmlSerializer SerializerOf(Type contract)
    {
        lock (Serializers)
        {
            if (Serializers.TryGetValue(contract, out var found)) return found;
            var wrapper = contract.GetCustomAttribute<MessageContractAttribute>()!;
            var members = Parts(contract).Select(f =>
            {
                var attributes = new XmlAttributes(f);
                foreach (XmlElementAttribute element in attributes.XmlElements)
                    element.ElementName = string.IsNullOrEmpty(element.ElementName) ? f.Name : element.ElementName;
                return new XmlReflectionMember { MemberName = f.Name, MemberType = f.FieldType, XmlAttributes = attributes };
            }).ToArray();
            var mapping = new XmlReflectionImporter().ImportMembersMapping(wrapper.WrapperName, wrapper.WrapperNamespace, members, true);
            return Serializers[contract] = XmlSerializer.FromMappings(new XmlMapping[] { mapping }, contract)[0];
        }
    }

    /// <summary>The envelope's body element, its SOAP namespace and WS-Addressing message id.</summary>
    public static (XElement Body, string SoapNamespace, string? MessageId) Open(string envelope)
    {
        var document = XDocument.Parse(envelope);
        var soap = document.Root!.Name.Namespace;
        var body = document.Root.Element(soap + "Body")!.Elements().First();
        // Only the WS-Addressing MessageID is read from the header, and every other header is
        // ignored, including any marked mustUnderstand; WCF's own SOAP stack would instead reply
        // with a MustUnderstand fault for a header it does not understand.
        var messageId = document.Root.Element(soap + "Header")?.Element(XName.Get("MessageID", Addressing))?.Value;
        return (body, soap.NamespaceName, messageId);
    }

    public static object Read(Type contract, XElement body)
    {
        using var reader = body.CreateReader();
        var values = (object?[])SerializerOf(contract).Deserialize(reader)!;
        var request = Activator.CreateInstance(contract)!;
        var parts = Parts(contract);
        for (var i = 0; i < parts.Length && i < values.Length; i++) parts[i].SetValue(request, values[i]);
        return request;
    }

    public static string Write(object reply, string soapNamespace, string? relatesTo, string action)
    {
        var values = Parts(reply.GetType()).Select(f => f.GetValue(reply)).ToArray();
        var body = new XDocument();
        using (var writer = body.CreateWriter()) SerializerOf(reply.GetType()).Serialize(writer, values);
        return Envelope(body.Root!, soapNamespace, relatesTo, action);
    }

    /// <summary>A SOAP fault (DoorServiceRouterException's message) in the client's envelope.</summary>
    public static string Fault(string message, string soapNamespace, string? relatesTo)
    {
        XNamespace s = soapNamespace;
        var fault = soapNamespace == Soap12
            ? new XElement(s + "Fault", new XElement(s + "Code", new XElement(s + "Value", "s:Receiver")),
                new XElement(s + "Reason", new XElement(s + "Text", new XAttribute(XNamespace.Xml + "lang", "en"), message)))
            : new XElement(s + "Fault", new XElement("faultcode", "s:Server"), new XElement("faultstring", message));
        return Envelope(fault, soapNamespace, relatesTo, "http://www.w3.org/2005/08/addressing/soap/fault");
    }

    private static string Envelope(XElement content, string soapNamespace, string? relatesTo, string action)
    {
        XNamespace s = soapNamespace;
        XNamespace a = Addressing;
        var header = new XElement(s + "Header");
        if (relatesTo != null)
        {
            header.Add(new XElement(a + "Action", new XAttribute(s + "mustUnderstand", "1"), action));
            header.Add(new XElement(a + "RelatesTo", relatesTo));
        }
        var envelope = new XElement(s + "Envelope", new XAttribute(XNamespace.Xmlns + "s", soapNamespace),
            new XAttribute(XNamespace.Xmlns + "a", Addressing), header, new XElement(s + "Body", content));
        return envelope.ToString(SaveOptions.DisableFormatting);
    }

    public static string ContentType(string soapNamespace) =>
        soapNamespace == Soap12 ? "application/soap+xml; charset=utf-8" : "text/xml; charset=utf-8";
}
