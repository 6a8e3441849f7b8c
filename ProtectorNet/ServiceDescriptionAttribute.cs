namespace ProtectorNet
{
    /// <summary>
    /// Names and describes a web service (a controller) for the API documentation. The pieces of a
    /// partial controller may each carry it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ServiceDescriptionAttribute : Attribute
    {
        public string Name { get; }
        public string Description { get; }

        public ServiceDescriptionAttribute(string name, string description = null)
        {
            Name = name;
            Description = description;
        }
    }
}
