// Stand-in for the Plugin.XamarinFormsSaveOpenPDFPackage package, which NuGet doesn't serve: it
// saves the PDF into the app's data folder and reports the file the phone's viewer would show.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.XamarinFormsSaveOpenPDFPackage
{
    public static class CrossXamarinFormsSaveOpenPDFPackage
    {
        public static PdfSaver Current { get; } = new PdfSaver();
    }

    public enum PDFOpenContext
    {
        InApp,
        ChooseApp,
    }

    public class PdfSaver
    {
        readonly List<string> shown = new List<string>();

        /// <summary>The folder the files go to: $APPLICACION_DATA/pdf, else {temp}/Applicacion/pdf.</summary>
        public static string Folder
        {
            get
            {
                var data = Environment.GetEnvironmentVariable("APPLICACION_DATA");
                if (string.IsNullOrEmpty(data))
                    data = Path.Combine(Path.GetTempPath(), "Applicacion");
                return Path.Combine(data, "pdf");
            }
        }

        /// <summary>Full path of the last file shown, or null.</summary>
        public string LastFile { get { lock (shown) return shown.Count == 0 ? null : shown[shown.Count - 1]; } }

        /// <summary>Full paths of every file shown, oldest first.</summary>
        public IReadOnlyList<string> ShownFiles { get { lock (shown) return shown.ToArray(); } }

        /// <summary>Writes all of the stream's bytes to fileName in Folder and shows it.</summary>
        public Task SaveAndView(string fileName, string contentType, MemoryStream stream, PDFOpenContext context)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            Directory.CreateDirectory(Folder);
            var path = Path.Combine(Folder, fileName);
            File.WriteAllBytes(path, stream.ToArray());
            lock (shown)
                shown.Add(path);
            Console.WriteLine($"[PDF] showing {path} ({contentType}, {context})");
            return Task.CompletedTask;
        }

        /// <summary>Forgets the files shown (the files stay on disk).</summary>
        public void ClearShown()
        {
            lock (shown)
                shown.Clear();
        }
    }
}
