/*
 * DTOs that list enum members as id and description pairs, either one enum per EnumResponse<T> or
 * several keyed by type name in EnumsResponse, with the names taken from DescriptiveEnumHelper.
 */
using ProtectorNet.CommonActors;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.WebAPI.Common.DTOs
{
    public class EnumInfo
    {
        public string Name { get; set; }
        public int Id { get; set; }
    }

    public class EnumResponse<T>
    {
        public List<EnumInfo> Results { get; } = new();

        public EnumResponse()
        {
            // T must be an enum whose underlying type is int, because the unboxing cast (int)s
            // throws for any other underlying type.
            Results = System.Enum.GetValues(typeof(T)).Cast<object>().Select(s => new EnumInfo
            {
                Id = (int)s,
                Name = DescriptiveEnumHelper.GetDescriptionForEnum<T>(s)
            }).ToList();
        }
    }

    public class EnumsResponse
    {
        public Dictionary<string, List<EnumInfo>> Results { get; } = new();

        public EnumsResponse(params System.Type[] types)
        {
            Results = new();
            foreach (var item in types.Distinct())
            {
                var el = System.Enum.GetValues(item).Cast<object>().Select(s => new EnumInfo
                {
                    Id = (int)s,
                    Name = DescriptiveEnumHelper.GetDescriptionForEnum(s)
                }).ToList();

                // The key is the text after the last dot of the type name. Two enums with the same
                // simple name from different namespaces therefore make Dictionary.Add throw, since
                // Distinct only removes repeats of the same Type.
                Results.Add(item.ToString().Split('.').Last(), el);
            }
        }
    }
}
