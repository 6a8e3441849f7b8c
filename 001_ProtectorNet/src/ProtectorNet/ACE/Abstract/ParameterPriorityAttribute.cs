/*
 * Property attribute that gives an action parameter a priority and a visibility flag. The
 * parameterless constructor leaves Priority at 0 and Visible false.
 */
using System;

namespace ProtectorNet.ACE.Abstract
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ParameterPriorityAttribute : Attribute
    {
        public ParameterPriorityAttribute() { }

        public ParameterPriorityAttribute(int priority, bool visible = false)
        {

            this.Priority = priority;

            this.Visible = visible;
        }

        public int Priority { get; set; }


        public bool Visible { get; set; }
    }

}
