// Stand-in for Xamarin.Essentials' FilePicker (the phone's file chooser): a pick waits until the host
// answers it with a file path (FilePicker.Answer), or with null for a cancelled pick.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FilePicker
    {
        private static readonly object locker = new object();
        private static TaskCompletionSource<FileResult> pending;

        // A pick made while one is waiting shares that one's answer.
        public static Task<FileResult> PickAsync()
        {
            lock (locker)
            {
                if (pending == null)
                {
                    pending = new TaskCompletionSource<FileResult>();
                    Console.WriteLine("pick: waiting for a file");
                }
                return pending.Task;
            }
        }

        /// <summary>
        /// Host only: answers the waiting pick with the file at path (null: the pick is cancelled).
        /// Returns false when no pick is waiting.
        /// </summary>
        public static bool Answer(string path)
        {
            TaskCompletionSource<FileResult> request;
            lock (locker)
            {
                request = pending;
                pending = null;
            }
            if (request == null)
            {
                return false;
            }
            request.SetResult(path == null ? null : new FileResult(path));
            return true;
        }
    }

    public class FileResult
    {
        private readonly string fullPath;

        public FileResult(string fullPath)
        {
            this.fullPath = fullPath;
        }

        public string FileName => Path.GetFileName(fullPath);

        public Task<Stream> OpenReadAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(fullPath));
        }
    }
}
