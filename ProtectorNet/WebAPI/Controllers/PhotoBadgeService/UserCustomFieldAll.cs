/*
 * A custom field for badge printing (GET /api/Users/CustomFields/all[/{id}]): its name, the
 * values the given user holds and its options.
 */
using System.Collections.Generic;
using ProtectorNet.Db;

namespace ProtectorNet.WebAPI.Controllers.PhotoBadgeService
{
    public class UserCustomFieldAll
    {
        public string Name { get; set; }
        public List<UserDescriptionFieldValue> FieldValues { get; set; }
        public List<UserDescriptionFieldOption> FieldOptions { get; set; }
    }
}
