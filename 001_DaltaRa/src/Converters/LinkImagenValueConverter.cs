using System;
using System.Collections.Generic;
using System.Globalization;
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using Xamarin.Forms;

namespace DaltaRa.Converters
{
    /// <summary>
    /// A content's links as its picture: the value of its first image link, or null.
    /// </summary>
    public class LinkImagenValueConverter : IValueConverter
    {
        protected virtual int TipoLinkMostrado => TipoLink.IMAGEN;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as List<Link>)?.Find(l => l.idTipoLink == TipoLinkMostrado)?.valor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
