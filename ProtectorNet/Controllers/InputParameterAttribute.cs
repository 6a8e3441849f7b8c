/*
 * Marks a property as a command input parameter, recording a declared type and an integer position
 * called SerializationOrder. AttributeUsage limits it to properties, and it can appear once per
 * property because AllowMultiple defaults to false.
 */
using System;

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Input Params for a <see cref="ServerCommand"/>
    /// </summary>
    /// <seealso cref="System.Attribute" />
    /// <seealso cref="System.Attribute" />
    [AttributeUsage(AttributeTargets.Property)]
    public class InputParameterAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InputParameterAttribute"/> class.
        /// </summary>
        /// <param name="paramaterType">Type of the paramater.</param>
        /// <param name="order">The order.</param>
        public InputParameterAttribute(Type paramaterType, int order)
        {
            // Both values are only stored; the declared type is not checked against the property's
            // own type.
            this.ParamaterType = paramaterType;
            this.SerializationOrder = order;
        }

        /// <summary>
        /// Gets or sets the type of the paramater.
        /// </summary>
        /// <value>
        /// The type of the paramater.
        /// </value>
        public Type ParamaterType { get; set; }

        /// <summary>
        /// Gets or sets the order.
        /// </summary>
        /// <value>
        /// The order.
        /// </value>
        public int SerializationOrder { get; set; }
    }
}
