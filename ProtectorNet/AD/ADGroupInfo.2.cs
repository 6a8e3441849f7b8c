/*
 * Plain data holder for a directory group's names, path and identifier.
 */
namespace ProtectorNet.AD
{
    public class ADGroupInfo
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public string Path { get; set; }
        public Guid Id { get; set; }
    }
}
