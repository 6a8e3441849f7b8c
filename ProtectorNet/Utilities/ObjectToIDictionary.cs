/*
 * Copies an object's public properties that have non-null values into a new dictionary keyed by
 * property name; a null object throws.
 */
using System.Dynamic;
using System.Reflection;

namespace ProtectorNet.Utilities
{
  public static class ObjectToIDictionary {
    public static IDictionary<string, object> ToIDictionary(this object obj) {

      Dictionary<string, object> dict = new Dictionary<string, object>();

      if (obj == null)
        throw new ArgumentNullException(nameof(obj));


      foreach (PropertyInfo prop in obj.GetType().GetProperties()) {
        // A name that is already present is skipped, so the first property seen under that name
        // wins.
        if (prop.GetValue(obj) != null &&
            !dict.ContainsKey(prop.Name)) {
          dict.Add(prop.Name, prop.GetValue(obj));
        }

      }

      return dict;
    }

  }
}
