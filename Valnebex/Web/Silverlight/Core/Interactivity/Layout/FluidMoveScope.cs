namespace Valnebex.Web.Silverlight.Core.Interactivity.Layout
{
    /// <summary>
    /// Describes choices of the types of elements that are taken into account
    /// while applying animation when changing the layout
    /// </summary>
    public enum FluidMoveScope
    {
        /// <summary>
        /// Animation is applied to the current element
        /// </summary>
        Self,

        /// <summary>
        /// Animation is applied to all children objects within the current one
        /// </summary>
        Children
    }
}
