// Part of the host stand-in (the phone's Xamarin.Forms platform): the app's isolated storage, a
// folder of its data folder, where Xamarin.Forms keeps the pictures it fetched (UriImageSource).
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Host
{
    sealed class Almacen : IIsolatedStorageFile
    {
        static string Ruta(string ruta) => Path.Combine(Telefono.CarpetaDatos, "almacen", ruta);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Ruta(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Ruta(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Ruta(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Ruta(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Ruta(path), mode, access, share));
    }
}
