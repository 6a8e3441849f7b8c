/*
 * Describes a map area as a colour and an ordered list of integer points. Points compare by value:
 * both operators and both Equals overloads match exactly when X and Y are equal.
 */
using System.Collections.Generic;

namespace ProtectorNet.WebServices.MapsService
{
    public class AreaDetails
    {
        public struct AreaPoint : IEquatable<AreaPoint>
        {
            public int X;
            public int Y;
            public bool Equals(AreaPoint obj)
            {
                if (obj.X == this.X && obj.Y == this.Y)
                    return true;
                else
                    return false;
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

            /// <summary>
            /// Unboxes obj without a type check, so a non-AreaPoint argument throws
            /// InvalidCastException and null throws NullReferenceException.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (((AreaPoint)obj).X == this.X && ((AreaPoint)obj).Y == this.Y)
                    return true;
                else
                    return false;
            }
        }


        public string Color { get; set; }

        /// <summary>
        /// Get-only and created empty, so callers fill this same list instead of assigning a new
        /// one.
        /// </summary>
        public List<AreaPoint> Points { get; } = new List<AreaPoint>();
    }
}
