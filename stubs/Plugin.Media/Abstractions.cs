// Stand-in for the Plugin.Media package's Plugin.Media.Abstractions: the media interface, its file and options.
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }

    public class MediaFile
    {
        public MediaFile(string path) => Path = AlbumPath = path;
        public string Path { get; }
        public string AlbumPath { get; }
        public Stream GetStream() => File.OpenRead(Path);
    }

    /// <summary>
    /// Plugin.Media also defines Large, Full, Custom and MaxWidthHeight; this stub has only these
    /// two.
    /// </summary>
    public enum PhotoSize { Small, Medium }

    public class StoreCameraMediaOptions
    {
        public string Name { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int CustomPhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class PickMediaOptions
    {
        public int CustomPhotoSize { get; set; }
    }
}
