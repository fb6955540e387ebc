/*
 * Contract to resize an image, given as bytes or a file path, returning the resized bytes.
 */
namespace DaltaRa.Interfaces
{
    public interface IMediaService
    {
        byte[] ResizeImage(byte[] imageData, float width, float height);

        byte[] ResizeImage(string imagePath, float width, float height);
    }
}
