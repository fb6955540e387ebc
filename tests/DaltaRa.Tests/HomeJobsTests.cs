/*
 * Covers the logged-in home as user 101. This includes the news carousel with likes, refresh and
 * swipes, the message and link lists, the side menu with its collapsible groups, the messages tab
 * and the credential image page. It also covers MainPage's routing of menu items sent over
 * MessagingCenter. Tests compare rendered screen text with the store's data, and some change the
 * store first to make a download or a page load fail. Route sends one item and returns to the
 * tabbed root, so its calls don't depend on each other's screens.
 */
using System;
using System.Linq;
using DaltaRa.Platform;
using DaltaRa.Structure;
using DaltaRa.Views;
using Xamarin.Forms;
using Xunit;

namespace DaltaRa.Tests
{
    public class HomeJobsTests : AppTest
    {
        [Fact]
        public void Home_shows_carousel_messages_and_links_likes_refreshes_and_opens_news_and_messages()
        {
            Store.User(101)["foto"] = Server.Urls.First() + "/files/uploads/perdida.png";   // a photo that fails to download
            string home = Start(userId: 101);
            // The failed photo download doesn't break the page; the toolbar falls back to the
            // user_icon image.
            Assert.Contains("TOOLBAR user_icon", home);
            Assert.Contains("Inauguramos el nuevo edificio institucional", home);
            // The first carousel item is dated today, shown as dd MMM - yyyy.
            Assert.Contains(DateTime.Today.ToString("dd MMM - yyyy"), home);
            // Item 1 starts unliked by user 101 with 2 likes; the icon and the count render on
            // separate lines.
            Assert.Contains("IMAGE dislike\n2\n", home);
            Assert.Contains("Nuevo horario del casino", home);
            Assert.Contains("files/boton_casino.png", home);

            // Each tap toggles the like, from 2 to 3 and back to 2, and the store follows every
            // time.
            Assert.Contains("IMAGE like\n3\n", Do("tap topLikeIcon"));
            Assert.True(Likes(1, 101));
            Assert.Contains("IMAGE dislike\n2\n", Do("tap topLikeIcon"));
            Assert.False(Likes(1, 101));

            // Swiping to the second carousel position shows the next news item, and refreshing
            // brings the first one back.
            Assert.Contains("Campaña de vacunación de invierno", Do("swipe 1"));
            Assert.Contains("Inauguramos el nuevo edificio institucional", Do("refresh"));

            Assert.Contains("PAGE Noticia", Do("tap Inauguramos el nuevo edificio institucional"));
            Do("back");
            // Newlines are replaced so a wrapped message body still matches.
            Assert.Contains("El casino amplía su horario de almuerzo.", Do("tap Nuevo horario del casino").Replace("\n", " "));
            Do("back");
            // The link button opens the configured URL in a web view.
            Assert.Contains("WEB " + Server.Urls.First() + "/files/sitio_web.html", Do("tap boton_sitio.png"));
        }

        [Fact]
        public void Side_menu_shows_the_servers_items_and_each_funcionalidad_opens_its_screen()
        {
            Start(userId: 101);
            string menu = Do("menu");
            // Groups start collapsed: the group row carries an expand icon, and its children, such
            // as Institucionales, are hidden.
            Assert.Contains("Noticias por categoría\nIMAGE expand_icon", menu);
            Assert.DoesNotContain("Institucionales", menu);
            // Opening the menu a second time toggles it shut before the loop.
            Do("menu");

            var cases = new (string parent, string item, string shown)[]
            {
                (null, "Noticias", "Capacitación en atención de público"),        // 2
                (null, "Mensajes", "PAGE Mensajes Recientes\nNAV"),                 // 10
                ("Noticias por categoría", "Bienestar", "PAGE Bienestar"),         // 80
                (null, "Nuestra institución", "files/institucion.jpg"),            // 20
                (null, "Calendario", "PAGE Calendario institucional"),             // 30
                (null, "Documentos", "PAGE Documentos"),                           // 60
                ("Mi información", "Vacaciones", "PAGE Vacaciones"),               // 70
                ("Mi información", "Credencial", "PAGE Credencial"),               // 100
                (null, "Casino", "PAGE Vales de Casino"),                          // 400
                ("Solicitudes", "Nueva solicitud", "Permiso sin goce de sueldo"),  // 500
                ("Solicitudes", "Solicitudes por aprobar", "PAGE Solicitudes\n"),  // 501
                ("Solicitudes", "Mis solicitudes", "PAGE Mis Solicitudes"),        // 502
                (null, "Sitio web", "PAGE Sitio web"),                             // external
                (null, "Contactos", "[tabbed_contacts.png]"),                     // 40
            };
            // For an item inside a group, opening the menu also reveals whether the group is
            // already expanded, and the group is tapped only when the item isn't listed on its own
            // line. Top-level items just need the menu opened.
            foreach (var (parent, item, shown) in cases)
            {
                if (parent != null && !Do("menu").Contains("\n" + item + "\n"))
                    Do("tap " + parent);
                else if (parent == null)
                    Do("menu");
                string screen = Do("tap " + item);
                Assert.True(screen.Contains(shown), item + ":\n" + screen);
                // Items that land on a tab of the root page show TABS and need no back step.
                if (!screen.Contains("TABS"))
                    Do("back");
            }

            Store.Contenido(30)["fechaPublicacion"] = "pronto";   // the page no longer reads
            Do("menu");
            Do("tap Nuestra institución");
            // With its publication date unreadable, the institution page shows the generic error
            // alert; the ?. makes a missing alert fail the assertion instead of throwing.
            Assert.Equal("Se ha producido un error inesperado", TextScreen.LastAlert?.Title);
        }

        [Fact]
        public void Messages_tab_lists_messages_and_a_message_opens_its_see_more_link()
        {
            Store.User(101)["foto"] = Server.Urls.First() + "/files/uploads/perdida.png";   // a photo that fails to download
            Start(userId: 101);
            string tab = Do("tab Mensajes Recientes");
            // The failing profile photo must not put an error on this tab either.
            Assert.DoesNotContain("ERROR", tab);
            Assert.Contains("TOOLBAR user_icon", tab);
            // Row 1 is the pinned message, marked by fijado_icon before its title.
            Assert.Contains("#1 IMAGE fijado_icon | Corte programado de energía", tab);
            Assert.Contains("files/emoji_comida.png", tab);

            string mensaje = Do("tap #1");
            Assert.Contains("PAGE Mensaje", mensaje);
            Assert.Contains("El sábado entre 9:00 y 13:00.", mensaje);
            Assert.Contains("files/emoji_alerta.png", mensaje);

            // The message's see-more link opens the news item on top of the message, as the
            // navigation path shows.
            string noticia = Do("tap Ver la noticia del edificio");
            Assert.Contains("NAV Mensajes Recientes > Mensaje > Noticia", noticia);
            Assert.Contains("Inauguramos el nuevo edificio institucional", noticia);
        }

        [Fact]
        public void Image_page_puts_the_users_rut_in_its_url()
        {
            Start(userId: 101);
            Do("menu");
            Do("tap Mi información");
            // The credential image URL is built from the user's rut, dots and dash included.
            Assert.Contains("IMAGE " + Server.Urls.First() + "/files/credencial/12.345.678-5.png", Do("tap Credencial"));
        }

        static string Route(string tipo, int funcionalidad, string link)
        {
            // The message is sent through Phone.Invoke with the app as sender. Every item is named
            // Destino, so a page it opens shows that title.
            Phone.Invoke(() => MessagingCenter.Send(Application.Current, "ActionSent",
                new ItemInterno(new ItemMenu { tipoItem = tipo, funcionalidad = funcionalidad, link = link, nombre = "Destino" })));
            string screen = TextScreen.Render();
            // Returns to the root unless the item landed on the tabbed root, so the next call
            // starts from the same place.
            if (!screen.Contains("TABS"))
                Do("back");
            return screen;
        }

        [Fact]
        public void MainPage_routes_internal_items_by_code_and_opens_external_links_only_with_http()
        {
            Start(userId: 101);
            // Upper-casing the scheme checks that http is recognised regardless of case.
            string url = Server.Urls.First().Replace("http://", "HTTP://") + "/files/sitio_web.html";
            Assert.Contains("WEB " + url, Route("Externo", 0, url));
            // A mailto link, or a missing link, opens nothing and stays on the tabs.
            Assert.Contains("TABS", Route("Externo", 0, "mailto:rrhh@example.com"));
            Assert.Contains("TABS", Route("Externo", 10, null));

            // Code 70 opens a page when it has a link and does nothing with an empty one.
            Assert.Contains("PAGE Destino", Route("Interno", 70, "Vacaciones"));
            Assert.Contains("TABS", Route("Interno", 70, ""));
            // Code 20 needs a numeric link, and code 0 opens nothing even with an http link.
            Assert.Contains("TABS", Route("Interno", 20, "no-es-numero"));
            Assert.Contains("TABS", Route("Interno", 0, url));
            // Codes 10 and 400 open their screens whatever the link holds.
            Assert.Contains("PAGE Mensajes Recientes\nNAV", Route("Interno", 10, ""));
            Assert.Contains("PAGE Vales de Casino", Route("Interno", 400, "cualquiera"));
            // Code 40 picks the tab from its link: an empty link keeps the home icon bracketed,
            // while "1" brackets the contacts icon.
            Assert.Contains("TABS [tabbed_home.png]", Route("Interno", 40, ""));
            Assert.Contains("[tabbed_contacts.png]", Route("Interno", 40, "1"));
        }
    }
}
