// Stand-in for the Plugin.Media package's Plugin.Media.CrossMedia: the camera and the gallery both give the
// image file that DALTARA_PHOTO names, or null (cancelled) when it is unset.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();
    }

    class MediaImplementation : IMedia
    {
        public Task<bool> Initialize() => Task.FromResult(true);
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(Photo());
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Task.FromResult(Photo());

        static MediaFile Photo()
        {
            var path = Environment.GetEnvironmentVariable("DALTARA_PHOTO");
            return string.IsNullOrEmpty(path) ? null : new MediaFile(Path.GetFullPath(path));
        }
    }
}
