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

        public ParameterPriorityAttribute(int priority, bool visible = false, bool trackChanges = false)
        {
            this.TrackChanges = trackChanges;

            this.Priority = priority;

            this.Visible = visible;
        }

        public int Priority { get; set; }


        public bool Visible { get; set; }

        /// <summary>The parameter's changes are followed by the plan editor.</summary>
        public bool TrackChanges { get; set; }
    }

}
