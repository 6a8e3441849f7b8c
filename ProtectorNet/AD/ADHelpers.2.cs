using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.AD;

public static class ADHelpers
{
    private const string FIELD_GROUP_MEMBER = "member";
    private const string FIELD_EXPIRES = "accountexpires";

    /// <summary>
    /// Reads attributes from a bound entry and fetches accountexpires from the search result. A COM
    /// failure while reading is reported as an "isdeleted" entry instead of an exception.
    /// </summary>
    public static Dictionary<string, object> Parse(this System.DirectoryServices.DirectoryEntry result, System.DirectoryServices.SearchResult searchResult,
        ILogger log)
    {
        var retVal = new Dictionary<string, object>();
        var properties = new List<string>();

        try
        {
            foreach (string propertyName in result.Properties.PropertyNames)
            {
                properties = new List<string>();
                foreach (object property in result.Properties[propertyName])
                {
                    if (string.Equals(propertyName, FIELD_EXPIRES, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // accountexpires is taken from the search result rather than the entry,
                        // and is null when the result does not have it.
                        retVal.Add(propertyName.ToLower(),
                            searchResult.Properties[FIELD_EXPIRES].Count > 0
                                ? searchResult.Properties[FIELD_EXPIRES][0]
                                : null);
                    }
                    else if (property.GetType().ToString() == "System.__ComObject")
                    {
                        //Context: User
                        //Error : The server <#> attempted to modify/write an attribute of an object on which
                        //        the property cache is not valid.
                        //        This problem can occur when modifying attributes of an Active Directory object using Windows 2000 shipped ADSI.

                        //The most common cause is a "User Option" on an Exchange server mailbox. 
                        //This is an attribute that contains something weird, unreadable to scripting 
                        //methods due to the schema not matching the data being read or it being bad 
                        //data - corrupted. The query then fails on that user, blowing up your script 
                        //and killing the search. The "GetObject" method will always retrieve the user 
                        //if there is no replication delay of any kind.
                        //
                        // we can safely ignore this type and not write it to the components attribute list
                    }
                    else if (string.Equals(propertyName, "user", StringComparison.CurrentCultureIgnoreCase) ||
                             string.Equals(propertyName, "group", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // For attributes named user or group, only a value equal to that name is
                        // kept; other values are skipped.
                        if (property.ToString() == "user" || property.ToString() == "group")
                        {
                            retVal.Add(propertyName.ToLower(), property);
                            break;
                        }
                    }
                    else if (string.Equals(propertyName, FIELD_GROUP_MEMBER, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // member is the one multi-valued attribute kept whole. The same list
                        // instance is stored once and keeps filling as further values arrive.
                        properties.Add(property.ToString());

                        if (!retVal.ContainsKey(propertyName))
                            retVal.Add(propertyName.ToLower(), properties);
                    }
                    else
                    {
                        // For every other attribute only the first value is kept; the break skips
                        // the rest.
                        retVal.Add(propertyName.ToLower(), property);
                        break;
                    }
                }
            }
        }
        catch (System.DirectoryServices.DirectoryServicesCOMException)
        {
            // could not open user object - item sometimes gets deleted during enumeration - ignore
            retVal.Add("isdeleted", "true");
        }
        catch (System.Runtime.InteropServices.COMException ce)
        {
            // Only this one COM error is treated as a deleted object. Any other COM error is
            // rethrown to the caller.
            if (ce.Message == "Unknown error (0x80005000)")
                retVal.Add("isdeleted", "true");
            else
                throw;
        }

        return retVal;
    }

    /// <summary>
    /// Same flattening as the entry overload but from search results alone. Keys are lower-case,
    /// member maps to a list of strings, and every other attribute maps to its first value.
    /// </summary>
    public static Dictionary<string, object> Parse(this System.DirectoryServices.SearchResult result)
    {
        var retVal = new Dictionary<string, object>();
        var properties = new List<string>();
        foreach (string propertyName in result.Properties.PropertyNames)
        {
            properties = new List<string>();
            foreach (object property in result.Properties[propertyName])
            {
                if (string.Equals(propertyName, "user", StringComparison.CurrentCultureIgnoreCase) ||
                    string.Equals(propertyName, "group", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (property.ToString() == "user" || property.ToString() == "group")
                    {
                        retVal.Add(propertyName.ToLower(), property);
                        break;
                    }
                }
                else if (string.Equals(propertyName, FIELD_GROUP_MEMBER, StringComparison.CurrentCultureIgnoreCase))
                {
                    properties.Add(property.ToString());

                    if (!retVal.ContainsKey(propertyName))
                        retVal.Add(propertyName.ToLower(), properties);
                }
                else
                {
                    retVal.Add(propertyName.ToLower(), property);
                    break;
                }
            }
        }

        return retVal;
    }
}
