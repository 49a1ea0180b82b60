using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using UnityEngine;
using Component = UnityEngine.Component;

namespace GarleVel.Utils {

    public static class ZipUtils {

        public static void ExtractZipToFolder (string archiveFilenameIn, string outFolder, string password = null)
        {
            using (FileStream fsin = File.OpenRead (archiveFilenameIn)) {
                ZipFile zf = null;
                try {
                    zf = new ZipFile (fsin);
                    if (password != null) {
                        zf.Password = password;     // AES encrypted entries are handled automatically
                    }
                    // An empty or null outFolder means the current directory, so Path.Combine
                    // below resolves relative to it.
                    string baseFolder = Path.GetFullPath (string.IsNullOrEmpty (outFolder) ? "." : outFolder);
                    // The trailing separator keeps the prefix check from matching a sibling
                    // folder, e.g. base "/out" would otherwise accept "/out2/x".
                    if (!baseFolder.EndsWith (Path.DirectorySeparatorChar.ToString ()) && !baseFolder.EndsWith (Path.AltDirectorySeparatorChar.ToString ())) {
                        baseFolder += Path.DirectorySeparatorChar;
                    }
                    foreach (ZipEntry zipEntry in zf) {
                        if (!zipEntry.IsFile) {
                            continue; // Ignore directories
                        }
                        String entryFileName = zipEntry.Name;

                        String fullZipToPath = Path.Combine (outFolder, entryFileName);
                        // Entry names containing ".." or rooted paths can resolve outside the
                        // target folder; those entries are logged and skipped rather than written.
                        if (!Path.GetFullPath (fullZipToPath).StartsWith (baseFolder, StringComparison.Ordinal)) {
                            Debug.LogWarning ("Skipping zip entry outside of target folder: " + entryFileName);
                            continue;
                        }

                        byte[] buffer = new byte[4096];
                        Stream zipStream = zf.GetInputStream (zipEntry);

                        // A bare file name in the current directory yields an empty directory
                        // name, so creation is skipped.
                        string directoryName = Path.GetDirectoryName (fullZipToPath);
                        if (directoryName.Length > 0)
                            Directory.CreateDirectory (directoryName);

                        // Unzip file in buffered chunks. This is just as fast as unpacking to a buffer the full size
                        // of the file, but does not waste memory.
                        // The "using" will close the stream even if an exception occurs.
                        using (FileStream streamWriter = File.Create (fullZipToPath)) {
                            StreamUtils.Copy (zipStream, streamWriter, buffer);
                        }
                    }
                } finally {
                    if (zf != null) {
                        // The archive was opened on fsin, so closing it here also closes fsin
                        // before the outer using disposes it again.
                        zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                        zf.Close(); // Ensure we release resources
                    }
                }
            }
        }
    }
}
