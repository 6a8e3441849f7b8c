/*
 * One custom field of a report row: the field's name and the value shown for it. A multiple-option
 * field shows the name of the chosen option, any other field its stored text.
 */
using System.Linq;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;

namespace ProtectorNet.Database.SQL
{
    public class CustomFieldView
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public static CustomFieldView Convert(UserDescriptionFieldValue cf)
        {
            return new CustomFieldView()
            {
                Name = cf.DescriptionField.Name,
                Value = cf.DescriptionField.Type == UserDescriptionType.Dropdown
                    ? cf.DescriptionField.FieldOptions.Where(o => o.Id.ToString() == cf.Value).Select(o => o.Name).FirstOrDefault()
                    : cf.Value
            };
        }
    }
}
