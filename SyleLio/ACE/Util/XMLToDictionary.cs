namespace ProtectorNet.ACE.Util
{
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    ///     Turns an XML element into an ExpandoObject that action-plan expressions can walk: its
    ///     attributes and child elements become members (children sharing a name become a list;
    ///     leaf children their text), and the element's own text is kept as "Value".
    /// </summary>
    public static class XMLToDictionary
    {
        public static dynamic ToDynamic(XElement element)
        {
            IDictionary<string, object> result = new ExpandoObject();
            foreach (XAttribute attribute in element.Attributes())
            {
                result[attribute.Name.LocalName] = attribute.Value;
            }

            foreach (var group in element.Elements().GroupBy(a => a.Name.LocalName))
            {
                List<object> items = group.Select(a => a.HasElements || a.HasAttributes ? (object)ToDynamic(a) : a.Value).ToList();
                result[group.Key] = items.Count == 1 ? items[0] : items;
            }

            if (!element.HasElements)
            {
                result["Value"] = element.Value;
            }

            return result;
        }
    }
}
