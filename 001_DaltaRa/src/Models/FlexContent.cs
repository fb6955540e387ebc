using System.Collections.Generic;
using Xamarin.Forms;

namespace DaltaRa.Models
{
    /// <summary>
    /// Layout settings for one run of word labels; Justify starts at Start and Words at an empty
    /// list.
    /// </summary>
    public class FlexContent
    {
        public bool inBlockQuote { get; set; }

        public FlexDirection Direction { get; set; }

        public FlexJustify Justify { get; set; } = FlexJustify.Start;

        public List<Label> Words { get; set; } = new List<Label>();

        //Wrap as default is a must with all flexlayout
        public FlexWrap Wrap { get; set; } = FlexWrap.Wrap;
    }
}
