/*
 * Checks the HTML-to-label conversion. One test covers how paragraphs, block quotes, line breaks
 * and comments split the text into runs. The other covers how bold, italic, headings and links
 * style each word. Each test parses a literal with HtmlAgilityPack and converts the document node
 * with black as the default text colour, and link taps are observed through Phone.OpenedUris.
 */
using System.Collections.Generic;
using System.Linq;
using DaltaRa.Converters;
using DaltaRa.Models;
using DaltaRa.Platform;
using HtmlAgilityPack;
using Xamarin.Forms;
using Xunit;

namespace DaltaRa.Tests
{
    public class ConverterTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so Phone.Init runs before every test.
        /// </summary>
        public ConverterTests() => Phone.Init();

        static List<FlexContent> Html(string html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html);
            // Black is passed as the default colour, so words outside links are expected to stay
            // black.
            return HtmlConverter.ToLabels(doc.DocumentNode, Color.Black);
        }

        /// <summary>
        /// Joins a run's word texts and trims the result, so leading and trailing spaces don't
        /// affect comparisons.
        /// </summary>
        static string Words(FlexContent run) => string.Concat(run.Words.Select(w => w.Text)).Trim();

        [Fact]
        public void HtmlConverter_starts_a_run_per_paragraph_and_marks_block_quotes()
        {
            // The sample holds a double space inside a paragraph, an HTML comment, a quoted
            // paragraph followed by bare text, an entity and a <br>.
            var runs = Html("<p>Uno  dos</p><!-- nota --><blockquote><p>Cita <b>aquí</b></p>sigue</blockquote><p>Fin &amp; ya<br>otra</p>");
            // Whitespace collapses to one space and the comment produces nothing. The quoted
            // paragraph and the trailing "sigue" become separate runs, &amp; decodes to &, and
            // <br> starts a new run.
            Assert.Equal(new[] { "Uno dos", "Cita aquí", "sigue", "Fin & ya", "otra" }, runs.Select(Words));
            // Both runs inside the blockquote carry the flag; the paragraphs after it don't.
            Assert.Equal(new[] { false, true, true, false, false }, runs.Select(r => r.inBlockQuote));
        }

        [Fact]
        public void HtmlConverter_carries_bold_italic_and_links_to_the_words_inside_them()
        {
            // Words are keyed by their trimmed text, so every word in the sample must be unique or
            // ToDictionary throws.
            var words = Html("<p>a <b>b <i>c</i></b> <em>d</em> <h2>e</h2><a href='http://x.example/y'>f <strong>g</strong></a> h</p>")
                .SelectMany(r => r.Words).ToDictionary(w => w.Text.Trim());
            Assert.Equal(FontAttributes.None, words["a"].FontAttributes);
            Assert.Equal(FontAttributes.Bold, words["b"].FontAttributes);
            // Nested tags add up: c, inside <i> inside <b>, is both bold and italic.
            Assert.Equal(FontAttributes.Bold | FontAttributes.Italic, words["c"].FontAttributes);
            Assert.Equal(FontAttributes.Italic, words["d"].FontAttributes);
            // A heading's words come out bold; <em> counts as italic and <strong> as bold.
            Assert.Equal(FontAttributes.Bold, words["e"].FontAttributes);
            Assert.Equal(FontAttributes.Bold, words["g"].FontAttributes);

            // Only words inside the link turn blue; h, after it, keeps the default black and has
            // no tap handler.
            Assert.Equal(Color.Blue, words["f"].TextColor);
            Assert.Equal(Color.Black, words["h"].TextColor);
            Assert.Empty(words["h"].GestureRecognizers);
            ((TapGestureRecognizer)words["g"].GestureRecognizers.Single()).Command.Execute(null);
            // Tapping g, a bold word inside the link, opens the link's href, so nested formatting
            // keeps the link.
            Assert.Equal("http://x.example/y", Phone.OpenedUris.Single().ToString());
        }
    }
}
