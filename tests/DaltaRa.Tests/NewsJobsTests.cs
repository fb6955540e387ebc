/*
 * Covers the news screens as user 101. This includes the recent list with paging and likes, the
 * category list, and a single news item with its image rotator, audio, video, PDF and web links,
 * comments and internal links. Later steps change the store's contents, such as a link's type or a
 * removed item, and then check how the screens cope. CrossMediaManager.Current is one shared
 * player, so the test checks that reloading one item leaves another's audio stopped.
 */
using System.Linq;
using DaltaRa.Platform;
using MediaManager;
using MediaManager.Player;
using Xunit;

namespace DaltaRa.Tests
{
    public class NewsJobsTests : AppTest
    {
        [Fact]
        public void Recent_news_pages_on_the_last_row_likes_and_unlikes_and_news_by_category_lists_one_category()
        {
            Start(userId: 101);
            Do("menu");
            string lista = Do("tap Noticias");
            // Row 12 and the older Aniversario item in the list show that a further page was
            // loaded.
            Assert.Contains("#12 ", lista);
            Assert.Contains("Aniversario institucional", lista);

            // A row renders as image, date, like icon and count separated by bars; tapping the
            // dislike icon likes the item, raising 2 to 3.
            Assert.Contains("#1 IMAGE " + Server.Urls.First() + "/files/noticia1.jpg | " + System.DateTime.Today.ToString("dd MMM yyyy") + " | IMAGE like | 3 |", Do("tap dislike"));
            Assert.True(Likes(1, 101));
            // Tapping like undoes it and the count returns to 2.
            Assert.Contains("#1 IMAGE " + Server.Urls.First() + "/files/noticia1.jpg | " + System.DateTime.Today.ToString("dd MMM yyyy") + " | IMAGE dislike | 2 |", Do("tap like"));
            Assert.False(Likes(1, 101));

            Do("back");
            Do("menu");
            Do("tap Noticias por categoría");
            string bienestar = Do("tap Bienestar");
            // The Bienestar category lists six rows and leaves out news of other categories.
            Assert.Contains("#6 ", bienestar);
            Assert.Contains("Aniversario institucional", bienestar);
            Assert.DoesNotContain("Inauguramos el nuevo edificio institucional", bienestar);
        }

        [Fact]
        public void News_item_shows_images_video_audio_pdf_comments_like_see_more_and_takes_a_new_comment()
        {
            Start(userId: 101);
            // Opening item 1 from the home carousel starts its audio, so the pause icon shows.
            string noticia = Do("tap Inauguramos el nuevo edificio institucional");
            Assert.Contains("files/noticia1_b.jpg", noticia);
            // The rotator's second image appears after a swipe.
            Assert.Contains("files/noticia1_c.jpg", Do("swipe 1"));
            Assert.Contains("¡Excelente noticia para todos!", noticia);
            Assert.Contains("IMAGE pause_icon", noticia);
            // PlayIcon toggles between pause and play.
            Assert.Contains("IMAGE play_icon", Do("tap PlayIcon"));
            Assert.Contains("IMAGE pause_icon", Do("tap PlayIcon"));

            Assert.Contains("IMAGE like\n3\n", Do("tap dislike"));
            Assert.True(Likes(1, 101));

            // The PDF link opens a page holding the PDF viewer.
            Assert.Contains("PDF document: ", Do("tap Programa de la inauguración"));
            Do("back");
            Do("tap Ver el proyecto");
            // The see-more link goes to the system browser, recorded in Phone.OpenedUris, not to
            // the web view.
            Assert.Equal(Server.Urls.First() + "/files/proyecto_edificio.html", Phone.OpenedUris.Last().ToString());

            Do("tap Agregar comentario");
            // While the entry is empty, the send icon is disabled.
            Assert.Contains("'send_icon' is disabled", Do("tap send_icon"));
            Do("type ComentarioEntry Muy buena noticia");
            string despues = Do("tap send_icon");
            Assert.Contains("PAGE Noticia", despues);
            Assert.Contains("Muy buena noticia", despues);
            // The comment is stored in item 1's comment list, and the reloaded page shows it.
            Assert.Contains("Muy buena noticia", Store.Contenido(1)["comentario"].ToJsonString());

            Do("back");
            Do("swipe 1");
            // Item 2, the next carousel item, is the video news.
            Assert.Contains("VIDEO " + Server.Urls.First() + "/files/vacunacion.mp4", Do("tap Campaña de vacunación de invierno"));
            // a comment here reloads this news item only: the closed one does not play its podcast again
            Do("tap Agregar comentario");
            Do("type ComentarioEntry Ya me vacuné");
            Do("tap send_icon");
            Assert.Equal(MediaPlayerState.Stopped, CrossMediaManager.Current.State);

            // a single image beside another link shows in the rotator; an internal link of type 10 opens its news item
            Do("back");
            Do("swipe 2");
            // Item 3's second link becomes an internal link of type 10 pointing at item 1.
            Store.Contenido(3)["link"][1]["mime"] = "10";
            Store.Contenido(3)["link"][1]["valor"] = "1";
            Assert.Contains("IMAGE " + Server.Urls.First() + "/files/noticia3.jpg", Do("tap Nuevo calendario de actividades"));
            Assert.Contains("Inauguramos el nuevo edificio institucional", Do("tap Ver el calendario"));

            // after a failed reload, like and see more do nothing
            Do("back");
            // Removing item 3 from the store makes the refresh fail with an alert.
            Store.Arr("contenidos").Remove(Store.Contenido(3));
            Do("refresh");
            Do("ok");
            // After that failure, the like and see-more taps must not produce an error screen.
            Assert.DoesNotContain("ERROR", Do("tap dislike"));
            Assert.DoesNotContain("ERROR", Do("tap Ver el calendario"));
        }
    }
}
