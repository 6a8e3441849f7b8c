/*
 * Holds a directory user's id, first and last name, and distinguished name, filled from a map of
 * queried attribute values.
 */
using System.DirectoryServices;

namespace ProtectorNet.AD
{
    public class ADUserInfo
    {
        /// <summary>
        /// Keys are matched exactly, so the field map must use these lower-case attribute names.
        /// </summary>
        private const string FIRST_NAME_FIELD = "givenname";
        private const string LAST_NAME_FIELD = "sn";
        private const string PATH_FIELD = "distinguishedname";

        public ADUserInfo()
        {
        }

        public ADUserInfo(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Path { get; set; }

        /// <summary>
        /// Builds and returns a new instance rather than changing this one, so callers must use the
        /// return value.
        /// </summary>
        public ADUserInfo UpdateFromQueryData(Guid id, SearchResult searchResult, Dictionary<string, object> fields)
        {
            var ret = new ADUserInfo(id);

            foreach (var field in fields)
            {
                // Unrecognised keys fall through to default and are ignored; matching is
                // case-sensitive.
                switch (field.Key)
                {
                    case FIRST_NAME_FIELD:
                        ret.FirstName = field.Value.ToString();
                        break;
                    case LAST_NAME_FIELD:
                        ret.LastName = field.Value.ToString();
                        break;
                    case PATH_FIELD:
                        ret.Path = field.Value.ToString();
                        break;
                    default:
                        break;
                }
            }

            return ret;
        }
    }
}
