using System.Reflection;

namespace Backend.Tests.Status
{
    /// <summary>
    /// Stands for a service the hub and the controllers take that the web server does not register
    /// yet (alarm panels, recordings, raw card reads, licences, vendor features, privileges):
    /// each call does nothing and answers a completed task (of the default) or the default.
    /// </summary>
    public class Unjoined<T> : DispatchProxy where T : class
    {
        public static T Create() => DispatchProxy.Create<T, Unjoined<T>>();

        protected override object? Invoke(MethodInfo? method, object?[]? args) =>
            method!.ReturnType == typeof(Task) ? Task.CompletedTask
            : method.ReturnType.IsGenericType && method.ReturnType.GetGenericTypeDefinition() == typeof(Task<>) ? Completed(method.ReturnType.GetGenericArguments()[0])
            : Default(method.ReturnType);

        private static object? Default(Type type) => type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;

        private static object Completed(Type result) =>
            typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(result).Invoke(null, [Default(result)])!;
    }
}
