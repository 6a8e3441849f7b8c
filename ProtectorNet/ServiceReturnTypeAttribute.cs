namespace ProtectorNet
{
    /// <summary>
    /// The type an endpoint answers with, for the API documentation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ServiceReturnTypeAttribute : Attribute
    {
        public Type ReturnType { get; }

        public ServiceReturnTypeAttribute(Type returnType)
        {
            ReturnType = returnType;
        }
    }
}
