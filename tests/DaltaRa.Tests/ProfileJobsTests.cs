/*
 * Covers the profile page (name edits, photo from camera and gallery, sign-out), the documents
 * tree, and the HR boxes with their error path, all as user 101. The photo test writes an image
 * file, points DALTARA_PHOTO at it for the picker, and clears the variable in finally because
 * environment variables are process-wide. After each update the test reads the store directly to
 * confirm what the server received.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using DaltaRa.Manager;
using DaltaRa.Platform;
using DaltaRa.Views;
using Xunit;

namespace DaltaRa.Tests
{
    public class ProfileJobsTests : AppTest
    {

        [Fact]
        public void Profile_edits_names_changes_the_photo_from_camera_and_gallery_and_signs_out()
        {
            string photo = Path.Combine(DataFolder, "foto.png");
            byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");
            File.WriteAllBytes(photo, png);
            Environment.SetEnvironmentVariable("DALTARA_PHOTO", photo);
            try
            {
                Start(userId: 101);
                Do("tab 2");
                Do("tap userIcon");
                Do("type NombresEntry Anita");
                Do("type ApellidosEntry Pérez");
                Do("tap select_camera_icon");
                // The chosen photo shows on the page as an image from a stream before anything is
                // saved.
                Assert.Contains("IMAGE (stream)", Do("choose Tomar Fotografía"));
                Do("tap Actualizar Perfil");
                // Updating shows the success alert; the names are replaced while the rut stays the
                // same.
                Assert.Equal("Su información se actualizó satisfactoriamente", TextScreen.LastAlert.Title);
                Do("ok");
                var user = Store.User(101);
                Assert.Equal(("Anita", "Pérez", "12.345.678-5"), ((string)user["nombres"], (string)user["apellidos"], (string)user["rut"]));
                // The single upload holds exactly the bytes written to the file.
                Assert.Equal(png, Store.Uploads.Values.Single());

                Do("tap select_camera_icon");
                Do("choose Galería");
                Do("tap Actualizar Perfil");
                Do("ok");
                // A gallery photo adds a second upload, and the locally stored login info now
                // names the second file for user 101.
                Assert.Equal(2, Store.Uploads.Count);
                Assert.EndsWith("perfil_101_2.png", FileManager.GetInfoUsuario().loginUserInfo.foto);

                Do("tap Cerrar Sesión");
                // Signing out needs the confirmation choice; it then returns to the public news
                // page and clears the stored user info.
                string screen = Do("choose Cerrar Sesión");
                Assert.Contains("PAGE Noticias Recientes", screen);
                Assert.Null(FileManager.GetInfoUsuario());
            }
            finally
            {
                Environment.SetEnvironmentVariable("DALTARA_PHOTO", null);
            }
        }

        [Fact]
        public void Documents_tree_expands_folders_and_a_file_opens_its_url()
        {
            Start(userId: 101);
            Do("menu");
            string screen = Do("tap Documentos");
            Assert.Contains("Recursos Humanos", screen);
            Assert.Contains("Calidad", screen);
            // Folders start collapsed, so a file inside one is hidden.
            Assert.DoesNotContain("Reglamento interno", screen);

            // Tapping a folder expands it, and tapping it again collapses it.
            screen = Do("tap Recursos Humanos");
            Assert.Contains("Reglamento interno", screen);
            Assert.Contains("Formularios | Para imprimir", screen);   // the nested folder, by its name
            Assert.Contains("Declaración de cargas", Do("tap Formularios"));
            Do("tap Declaración de cargas");
            // A file opens its URL through the system, recorded in Phone.OpenedUris.
            Assert.EndsWith("/files/cargas.pdf", Phone.OpenedUris.Single().ToString());
            Assert.DoesNotContain("Reglamento interno", Do("tap Recursos Humanos"));
        }

        [Fact]
        public void Hr_boxes_show_their_items_open_a_link_and_a_server_error_alerts_and_goes_back()
        {
            Start(userId: 101);
            Do("menu");
            Do("tap Mi información");
            string screen = Do("tap Vacaciones");
            Assert.Contains("Feriado legal", screen);
            // Carriage returns are removed so the label and its value compare the same whatever
            // the line-ending style.
            Assert.Contains("Días tomados este año\n3", screen.Replace("\r", ""));
            Do("tap Política de permisos");
            Assert.EndsWith("/files/politica_permisos.pdf", Phone.OpenedUris.Single().ToString());

            Do("back");
            Do("menu");
            // The server returns an error for Certificados here, shown as an alert; closing it
            // returns to Portada.
            Do("tap Certificados");
            Assert.Equal("No se encontraron resultados.", TextScreen.LastAlert.Title);
            Assert.Contains("PAGE Portada", Do("ok"));
        }
    }
}
