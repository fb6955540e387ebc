using System.IO;
using DaltaRa.Interfaces;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;

namespace DaltaRa.Droid.Services
{
    /// <summary>
    /// Shrinks an image to fit width x height, keeping its proportions, and gives it back as JPEG.
    /// </summary>
    public class MediaService : IMediaService
    {
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            using (var image = Image.Load(imageData))
            using (var output = new MemoryStream())
            {
                image.Mutate(x => x.Resize(new ResizeOptions { Size = new Size((int)width, (int)height), Mode = ResizeMode.Max }));
                image.SaveAsJpeg(output);
                return output.ToArray();
            }
        }

        public byte[] ResizeImage(string imagePath, float width, float height)
        {
            return ResizeImage(File.ReadAllBytes(imagePath), width, height);
        }
    }
}
