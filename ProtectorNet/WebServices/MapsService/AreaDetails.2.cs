/*
 * Describes an area as a color string plus an ordered list of integer points. Its point struct's
 * equality operators and both Equals overloads compare only the X and Y coordinates.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.WebServices.MapsService
{
    public class AreaDetails
    {
        public string Color { get; set; }
        /// <summary>
        /// Mutable value type, so a point read from the list is a copy: edit it, then store it back
        /// to change the list.
        /// </summary>
        public struct AreaPoint  : IEquatable<AreaPoint>
        {
            public int X;
            public int Y;

            /// <summary>
            /// Both == and != route through this overload.
            /// </summary>
            public bool Equals(AreaPoint obj)
            {
                if(obj.X == X && obj.Y == Y) return true; else return false;
            }
            public override int GetHashCode()
            {
                
                return base.GetHashCode();
            }
            public static bool operator ==(AreaPoint left, AreaPoint right)
            {
                return left.Equals(right);
            }
            public static bool operator !=(AreaPoint left, AreaPoint right)
            {
                return !(left == right);
            }
            public override bool Equals(object obj)
            {
                if(((AreaPoint)obj).X == X && ((AreaPoint)obj).Y == Y) return true; else return false;
            }
        }
        
        /// <summary>
        /// Getter-only and created empty with each instance, so callers fill or edit this list in
        /// place.
        /// </summary>
        public List<AreaPoint> Points { get; } = new List<AreaPoint>();
    }
}
