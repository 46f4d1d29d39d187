// Stand-in for Plugin.Media (camera). Taking a photo copies the image file named by the
// EVSARIX_CAMERA environment variable to a temporary file named after the requested photo; when
// the variable is unset the user is taken to have cancelled (null).
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new CameraFromFile();

        private class CameraFromFile : IMedia
        {
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                // The camera is another app: while it is open the app's page is hidden, and it
                // appears again when the camera returns, as Xamarin.Forms does on Android.
                var page = Application.Current?.MainPage;
                Device.BeginInvokeOnMainThread(() => page?.SendDisappearing());
                return Task.Run(() =>
                {
                    var source = Environment.GetEnvironmentVariable("EVSARIX_CAMERA");
                    MediaFile photo = null;
                    if (!string.IsNullOrEmpty(source))
                    {
                        var folder = Path.Combine(Path.GetTempPath(), "EvsaRixCamera");
                        Directory.CreateDirectory(folder);
                        var path = Path.Combine(folder, (options.Name ?? "photo") + Path.GetExtension(source));
                        File.Copy(source, path, true);
                        photo = new MediaFile(path);
                    }
                    Device.InvokeOnMainThreadAsync(() => page?.SendAppearing()).Wait();
                    return photo;
                });
            }
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    public class MediaFile
    {
        public string Path { get; }

        public MediaFile(string path)
        {
            Path = path;
        }

        public Stream GetStream()
        {
            return new MemoryStream(File.ReadAllBytes(Path));
        }
    }

    public enum PhotoSize
    {
        MaxWidthHeight
    }

    public class StoreCameraMediaOptions
    {
        public string Name { get; set; }
        public bool AllowCropping { get; set; }
        public bool RotateImage { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int MaxWidthHeight { get; set; }
        public int CompressionQuality { get; set; }
    }
}
