/*
 * Covers the app before login: the three intro slides and the public area. Start without a user
 * shows only news marked public, and clearing an item's publico flag in the store makes it fail to
 * load. FileManager.IntroduccionOk reports whether the intro has been completed.
 */
using System.Linq;
using DaltaRa.Manager;
using Xamarin.Forms;
using Xunit;

namespace DaltaRa.Tests
{
    public class PublicJobsTests : AppTest
    {
        [Fact]
        public void First_start_shows_three_slides_and_the_last_opens_the_public_area()
        {
            Assert.Contains("intro_1", Start(introDone: false));
            // The button on the first slide doesn't complete the intro; only the third slide's
            // does.
            Do("tap Ingresa aquí y sorpréndete");
            Assert.False(FileManager.IntroduccionOk());
            Do("swipe 2");
            string screen = Do("tap Ingresa aquí y sorpréndete");
            Assert.True(FileManager.IntroduccionOk());
            Assert.Contains("Noticias Recientes", screen);
        }

        [Fact]
        public void Public_area_lists_public_news_opens_an_external_menu_link_in_the_web_view_and_a_news_item()
        {
            string screen = Start();
            // Only public news is listed, and Semana de la vida sana isn't among it.
            Assert.Contains("Inauguramos el nuevo edificio institucional", screen);
            Assert.DoesNotContain("Semana de la vida sana", screen);
            Do("menu");
            // An external menu link opens in the in-app web view.
            screen = Do("tap Sitio web");
            Assert.Contains("PAGE Sitio web", screen);
            Assert.Contains("files/sitio_web.html", screen);
            Do("back");
            screen = Do("tap #2");
            Assert.Contains("NAV Noticias Recientes > Noticia", screen);
            // The item's time shows as HH:mm followed by a dash.
            Assert.Contains("08:30 - ", screen);
            Assert.Contains("Vacúnate en el policlínico sin salir del trabajo.", screen);

            // a closed news item no longer follows the player
            Do("back");
            Do("tap #1");
            // Keeps item 1's play icon from its first opening so it can be checked after that page
            // is closed.
            var cerrada = All<Image>(Application.Current.MainPage).Single(i => i.StyleId == "PlayIcon");
            Do("back");
            Do("tap #1");
            // The reopened item's player toggles while the closed page's icon stays on play.
            Assert.Contains("IMAGE pause_icon", Do("tap PlayIcon"));
            Assert.Equal("play_icon", ((FileImageSource)cerrada.Source).File);

            // a news item that cannot be loaded says so
            Do("back");
            Store.Contenido(3)["publico"] = false;
            // Item 3 is no longer public, so opening it gives the generic error alert.
            Assert.Contains("ALERT Se ha producido un error inesperado", Do("tap #3"));
        }
    }
}
