using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DaltaRa.Converters;
using DaltaRa.Models;
using DaltaRa.Platform;
using DaltaRa.Structure;
using DaltaRa.Views;
using HtmlAgilityPack;
using Xamarin.Forms;
using Xunit;

namespace DaltaRa.Tests
{
    public class ConverterTests
    {
        public ConverterTests() => Phone.Init();

        static List<FlexContent> Html(string html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html);
            return HtmlConverter.ToLabels(doc.DocumentNode, Color.Black);
        }

        static string Words(FlexContent run) => string.Concat(run.Words.Select(w => w.Text)).Trim();

        static object Convert(IValueConverter converter, object value) => converter.Convert(value, typeof(object), null, CultureInfo.InvariantCulture);

        [Fact]
        public void HtmlConverter_starts_a_run_per_paragraph_and_marks_block_quotes()
        {
            var runs = Html("<p>Uno  dos</p><!-- nota --><blockquote><p>Cita <b>aquí</b></p>sigue</blockquote><p>Fin &amp; ya<br>otra</p>");
            Assert.Equal(new[] { "Uno dos", "Cita aquí", "sigue", "Fin & ya", "otra" }, runs.Select(Words));
            Assert.Equal(new[] { false, true, true, false, false }, runs.Select(r => r.inBlockQuote));
        }

        [Fact]
        public void HtmlConverter_carries_bold_italic_and_links_to_the_words_inside_them()
        {
            var words = Html("<p>a <b>b <i>c</i></b> <em>d</em> <h2>e</h2><a href='http://x.example/y'>f <strong>g</strong></a> h</p>")
                .SelectMany(r => r.Words).ToDictionary(w => w.Text.Trim());
            Assert.Equal(FontAttributes.None, words["a"].FontAttributes);
            Assert.Equal(FontAttributes.Bold, words["b"].FontAttributes);
            Assert.Equal(FontAttributes.Bold | FontAttributes.Italic, words["c"].FontAttributes);
            Assert.Equal(FontAttributes.Italic, words["d"].FontAttributes);
            Assert.Equal(FontAttributes.Bold, words["e"].FontAttributes);
            Assert.Equal(FontAttributes.Bold, words["g"].FontAttributes);

            Assert.Equal(Color.Blue, words["f"].TextColor);
            Assert.Equal(Color.Black, words["h"].TextColor);
            Assert.Empty(words["h"].GestureRecognizers);
            ((TapGestureRecognizer)words["g"].GestureRecognizers.Single()).Command.Execute(null);
            Assert.Equal("http://x.example/y", Phone.OpenedUris.Single().ToString());
        }

        [Fact]
        public void Like_and_link_converters_pick_the_icon_the_image_and_the_emoji()
        {
            Assert.Equal("like", Convert(new LikeValueConverter(), true));
            Assert.Equal("dislike", Convert(new LikeValueConverter(), false));
            Assert.Equal("dislike", Convert(new LikeValueConverter(), null));

            var links = new List<Link>
            {
                new Link { idTipoLink = 2, valor = "audio.mp3" }, new Link { idTipoLink = 7, valor = "emoji.png" },
                new Link { idTipoLink = 1, valor = "primera.jpg" }, new Link { idTipoLink = 1, valor = "segunda.jpg" },
            };
            Assert.Equal("primera.jpg", Convert(new LinkImagenValueConverter(), links));
            Assert.Equal("emoji.png", Convert(new Link7ValueConverter(), links));
            Assert.Null(Convert(new LinkImagenValueConverter(), links.Take(2).ToList()));
            Assert.Null(Convert(new Link7ValueConverter(), links.Skip(2).ToList()));
            Assert.Null(Convert(new LinkImagenValueConverter(), null));
            Assert.Null(Convert(new Link7ValueConverter(), null));
        }

        [Fact]
        public void Date_converters_show_a_tickets_day_and_an_events_time_or_all_day()
        {
            Assert.Equal("16/12/2026", Convert(new FechaStringValueConverter(), "2026-12-16T00:00:00"));
            Assert.Equal("sin fecha", Convert(new FechaStringValueConverter(), "sin fecha"));

            var evento = new Evento { fechaHoraInicio = new DateTime(2026, 12, 5, 16, 30, 0) };
            Assert.Equal("16:30", Convert(new FechaEventoValueConverter(), new CustomCalendarAppointment { evento = evento }));
            evento.todoDia = true;
            Assert.Equal("Todo el día", Convert(new FechaEventoValueConverter(), new CustomCalendarAppointment { evento = evento }));
            Assert.Equal("", Convert(new FechaEventoValueConverter(), new CustomCalendarAppointment()));
        }
    }
}
