using System;
using System.Collections.Generic;
using System.Globalization;
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using Xamarin.Forms;

namespace DaltaRa.Converters
{
    /// <summary>
    /// A message's links as its icon: the value of its emoji link (link type 7), or null.
    /// </summary>
    public class Link7ValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as List<Link>)?.Find(l => l.idTipoLink == TipoLink.EMOJI)?.valor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
