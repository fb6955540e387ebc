using DaltaRa.Manager;
using Xunit;

namespace DaltaRa.Tests
{
    public class PublicJobsTests : AppTest
    {
        [Fact]
        public void First_start_shows_three_slides_and_the_last_opens_the_public_area()
        {
            Assert.Contains("intro_1", Start(introDone: false));
            Do("tap Ingresa aquí y sorpréndete");
            Assert.False(FileManager.IntroduccionOk());
            Do("swipe 2");
            string screen = Do("tap Ingresa aquí y sorpréndete");
            Assert.True(FileManager.IntroduccionOk());
            Assert.Contains("Noticias Recientes", screen);
        }
    }
}
