using System;
using System.Windows;
using System.Windows.Controls;
using Valnebex.Web.Silverlight.Core.Interactivity.Layout;
using Valnebex.Web.Silverlight.Core.Interactivity.Input;
using Valnebex.Web.Silverlight.Core.Interactivity.Media;

namespace Valnebex.Web.Silverlight.Core.Interactivity
{
    /// <summary>
    /// Describes an object that can act as a class attached to UI Element
    /// </summary>
    public interface IAttachedObject
    {
        /// <summary>
        /// Associates the provided UI object to the Attached Object
        /// </summary>
        /// <param name="dependencyObject">Object, to which the filter will be attached</param>
        void Attach(DependencyObject dependencyObject);

        /// <summary>
        /// Detaches the object
        /// </summary>
        void Detach();

        /// <summary>
        /// Gets a UI object, this filter is attached to
        /// </summary>
        DependencyObject AssociatedObject { get; }
   }
}
