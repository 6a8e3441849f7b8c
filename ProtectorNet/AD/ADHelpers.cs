/*
 * Turns a directory entry or a search result into a dictionary keyed by the lowercased attribute
 * name. Most attributes keep only their first value, and every "member" value is kept as a list of
 * strings. A "user" or "group" attribute is stored only when its value matches exactly. The entry
 * overload also takes the matching search result, because it reads accountexpires from the search
 * result and skips values of COM type. When a property read fails, the entry overload adds a
 * deleted marker instead of throwing. Neither method keeps state between calls.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
 
namespace ProtectorNet.AD
{
    public static class ADHelpers
    {

        private const string FIELD_GROUP_MEMBER = "member";
        private const string FIELD_EXPIRES = "accountexpires";
        /// <summary>
        /// Added with the string "true", not a bool, when reading the entry's properties throws one
        /// of the handled COM errors.
        /// </summary>
        private const string FIELD_DELETED = "isdeleted";

        /// <summary>
        /// Expects searchResult to describe the same object as result, because its accountexpires
        /// value is used in place of the entry's own value. Fields read before an exception stay in
        /// the returned dictionary next to the deleted marker.
        /// </summary>
        public static Dictionary<string, object> Parse(this DirectoryEntry result, SearchResult searchResult, ILogger log)
        {
            Dictionary<string, object> fields = new Dictionary<string, object>();
            List<string> members = new List<string>();
            try
            {
                foreach (string propertyName in result.Properties.PropertyNames)
                {
                    // A fresh list for each property, because the dictionary stores this list by
                    // reference and later values are appended to it in place.
                    members = new List<string>();
                    foreach (var item in result.Properties[propertyName])
                    {
                        // Tested before the COM-object check, so this field is recorded whatever
                        // type the entry's own value has. The value comes from the search result,
                        // or is null when the search result has none.
                        if (string.Equals(propertyName, FIELD_EXPIRES, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // when accountexpires is set to "Never" Active Directory Field does not exist!
                            fields.Add(
                                propertyName.ToLower(),
                                ((ResultPropertyValueCollection)searchResult.Properties[FIELD_EXPIRES]).Count > 0 ? searchResult.Properties[FIELD_EXPIRES][0] : null
                            );
                        }
                        else if (item.GetType().ToString() == "System.__ComObject")
                        {
                            // COM-typed values are dropped, so a property whose values are all COM
                            // objects never gets a key.
                            continue;
                        }
                        else if (string.Equals(propertyName, "user", StringComparison.CurrentCultureIgnoreCase) || string.Equals(propertyName, "group", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Only an exact, case-sensitive "user" or "group" value is stored. Any
                            // other value is passed over and the scan of this property goes on.
                            if (item.ToString() == "user" || item.ToString() == "group")
                            {
                                fields.Add(propertyName.ToLower(), item);
                                break;
                            }
                        }
                        else if (string.Equals(propertyName, FIELD_GROUP_MEMBER, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Every value is collected, but the list is added only on the first
                            // value. For example, a group with members A and B ends with
                            // fields["member"] = [A, B].
                            members.Add(item.ToString());
                            if (!fields.ContainsKey(propertyName)) fields.Add(propertyName.ToLower(), members);
                        }
                        else
                        {
                            // Attributes other than member keep just their first value: values "x"
                            // and "y" give "x".
                            fields.Add(propertyName.ToLower(), item); 
                            break;
                        }
                    }
                }

            }
            catch (DirectoryServicesCOMException e)
            {
                // DirectoryServicesCOMException derives from COMException, so this handler must
                // come first to catch it. Any such failure marks the entry deleted.
                fields.Add(FIELD_DELETED, "true");
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                // Only this exact message text marks the entry deleted; every other COM error goes
                // back to the caller.
                if (e.Message == "Unknown error (0x80005000)") fields.Add(FIELD_DELETED, "true");
                else throw;
            }



            return fields;
        }

        /// <summary>
        /// Follows the same rules as the entry overload, but has no accountexpires or COM-object
        /// handling and catches nothing, so a failing read throws.
        /// </summary>
        public static Dictionary<string, object> Parse(this SearchResult result)
        {
            Dictionary<string, object> fields = new Dictionary<string, object>();
            List<string> members = new List<string>();
            foreach (string propertyName in result.Properties.PropertyNames)
            {
                members = new List<string>();
                foreach (var item in result.Properties[propertyName])
                {
                    if (string.Equals(propertyName, "user", StringComparison.CurrentCultureIgnoreCase) || string.Equals(propertyName, "group", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (item.ToString() == "user" || item.ToString() == "group")
                        {
                            fields.Add(propertyName.ToLower(), item);
                            break;
                        }
                    }
                    else if (string.Equals(propertyName, FIELD_GROUP_MEMBER, StringComparison.CurrentCultureIgnoreCase))
                    {
                        members.Add(item.ToString());
                        if (!fields.ContainsKey(propertyName)) fields.Add(propertyName.ToLower(), members);
                    }
                    else
                    {
                        fields.Add(propertyName.ToLower(), item);
                        break;
                    }
                }
            }

            return fields;
        }

      
    }

  

}
