using DaltaRa.StaticValues;

namespace DaltaRa.Converters
{
    /// <summary>
    /// A message's links as its icon: the value of its emoji link (link type 7), or null.
    /// </summary>
    public class Link7ValueConverter : LinkImagenValueConverter
    {
        protected override int TipoLinkMostrado => TipoLink.EMOJI;
    }
}
