/*
 * Replaces listed characters with '?' in strings, and replaces the first case-insensitive match of
 * a substring.
 */
using System;

namespace ProtectorNet.Utilities
{

  public static class ProtectorNetStringExtensions {

    public static string Sanitize(this string val) {

      if (val == null)
        return null;

      char[] BlackList = { '?', '#', '$', '%', '^', '&', '*',  '(', ')', '@', '!', '<', '>', '+', '=', '\\', '/', ':', ';', '"', '~', ',' };

      foreach ( char c in BlackList ) {
        if ( val.Contains( c, StringComparison.OrdinalIgnoreCase) )
          val = val.Replace( c, '?');
      }

      return val;
    }

    public static string ReplaceFirst( this string text, string search, string replace) {
      int pos = text.IndexOf(search, StringComparison.OrdinalIgnoreCase);

      if (pos < 0)
        return text;
      
      // For "Hello hello" with search "HELLO" and replace "x", pos is 0 and the result is "x
      // hello".
      return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
    }

    /// <summary>
    /// Upper-cases the first character and leaves the rest as it is ("open" gives "Open").
    /// </summary>
    public static string Capitalize(this string val) {

      if (string.IsNullOrEmpty(val))
        return val;

      return char.ToUpper(val[0], System.Globalization.CultureInfo.InvariantCulture) + val.Substring(1);
    }

    public static string Sanitize( this string val, params char[] disallowed ) {

      if (val == null)
        return null;

      // Works like the fixed-list overload, but with a character set supplied by the caller.
      foreach (char c in disallowed) {
        if (val.Contains(c, StringComparison.OrdinalIgnoreCase))
          val = val.Replace(c, '?');
      }

      return val;
    }

  }
}
