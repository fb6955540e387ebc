// Stand-in for Xamarin.Essentials' FilePicker: the picked file is the one DALTARA_FILE names, or none
// (cancelled) when it is unset.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FilePicker
    {
        public static Task<FileResult> PickAsync(PickOptions options = null)
        {
            var path = Environment.GetEnvironmentVariable("DALTARA_FILE");
            // The options are ignored, so PickerTitle and FileTypes neither show nor filter
            // anything, unlike Xamarin.Essentials' picker.
            return Task.FromResult(string.IsNullOrEmpty(path) ? null : new FileResult(Path.GetFullPath(path)));
        }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }
        public FilePickerFileType FileTypes { get; set; }
    }

    public class FilePickerFileType
    {
        public static FilePickerFileType Pdf { get; } = new FilePickerFileType();
    }

    public class FileBase
    {
        public FileBase(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath) { }
    }
}
