/*
 * Identifies one directory group by name, full name, path and GUID.
 */
namespace ProtectorNet.AD
{
    public class ADGroupInfo
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public string Path { get; set; }
        public System.Guid Id { get; set; }
    }
}
