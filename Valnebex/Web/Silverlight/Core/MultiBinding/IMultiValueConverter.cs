using System;
using System.Globalization;

namespace Valnebex.Web.Silverlight.Core.MultiBinding
{
    /// <summary>
    /// Describes an object, that is capable of converting a multitude of sources
    /// to a single destination object
    /// </summary>
    public interface IMultiValueConverter
    {
        /// <summary>
        /// Converts a collection of source objects to a single destination object
        /// </summary>
        /// <param name="values">Source objects</param>
        /// <param name="targetType">Type of the destination object</param>
        /// <param name="parameter">Additional parameter, using which the conversion takes place</param>
        /// <param name="culture">Culture, using which the conversion takes place</param>
        /// <returns></returns>
        object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);

        /// <summary>
        /// Converts a single destination object to a set of sources
        /// </summary>
        /// <param name="value">Destination object</param>
        /// <param name="targetTypes">Types of sources</param>
        /// <param name="parameter">Additional parameter, using which the conversion takes place</param>
        /// <param name="culture">Culture, using which the conversion takes place</param>
        /// <returns></returns>
        object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture);
    }
}
