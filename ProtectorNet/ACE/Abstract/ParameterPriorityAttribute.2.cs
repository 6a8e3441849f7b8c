/*
 * Property attribute carrying a priority number and a visibility flag.
 */
using System;

namespace ProtectorNet.ACE.Abstract {
    [AttributeUsage(AttributeTargets.Property)]
    public class ParameterPriorityAttribute : Attribute 
    {
        /// <summary>
        /// Without arguments, Priority is 0 and Visible is false, the same result as passing only
        /// priority 0.
        /// </summary>
        public ParameterPriorityAttribute() { }

        public ParameterPriorityAttribute(int priority, bool visible = false)
        {
            Priority = priority;
            Visible = visible;
        }

        public int Priority { get; set; }

        public bool Visible { get; set; }
    }
}
