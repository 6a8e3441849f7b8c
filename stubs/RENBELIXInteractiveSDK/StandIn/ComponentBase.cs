// Stands in for the IComponent plumbing that the vendor SDK's native wrappers (094 *NativeBase) carried.
namespace BRAVEBEX.RENBELIX_InteractiveSDK.StandIn
{
	internal abstract class ComponentBase : IComponent
	{
		public ISite Site { get; set; }
		public event EventHandler Disposed;

		public virtual void Dispose()
		{
			Disposed?.Invoke(this, EventArgs.Empty);
		}
	}
}
