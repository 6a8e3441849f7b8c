/*
 * Holds a directory user's GUID, first and last name, and distinguished name, filled from a
 * dictionary of attribute values keyed by lowercase attribute name.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace ProtectorNet.AD
{
    public class ADUserInfo
    {
        private const string FIRST_NAME_FIELD = "givenname";
        private const string LAST_NAME_FIELD = "sn";
        private const string PATH_FIELD = "distinguishedname";

        public Guid Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Path { get; set; }

        public ADUserInfo()
        {
        }

        public ADUserInfo(Guid id)
        {
            Id = id;
        }

        /// <summary>
        /// Returns a new object and leaves this one unchanged; the search result is never read.
        /// Keys must match exactly, so "givenName" with a capital N is skipped, and a null value
        /// under a matched key throws.
        /// </summary>
        public ADUserInfo UpdateFromQueryData(Guid id, SearchResult searchResult, Dictionary<string, object> fields)
        {
            var userInfo = new ADUserInfo(id);

            foreach (var f in fields)
            {
                switch (f.Key)
                {
                    case FIRST_NAME_FIELD:
                        userInfo.FirstName = f.Value.ToString();
                        break;

                    case LAST_NAME_FIELD:
                        userInfo.LastName = f.Value.ToString();
                        break;

                    case PATH_FIELD:
                        userInfo.Path = f.Value.ToString();
                        break;
                }
            }
            return userInfo;
        }
    }
}
