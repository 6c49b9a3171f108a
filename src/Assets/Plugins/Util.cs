using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Assets.Plugins
{
    public class Util
    {
        /// <summary>
        /// Unzips every entry of the zip stream into the folder, making sub-folders and replacing
        /// files, and closes the stream.
        /// </summary>
        public static void DecompressToDirectory(Stream zipStream, string targetDirectory)
        {
            new FastZip().ExtractZip(zipStream, targetDirectory, FastZip.Overwrite.Always, null, null, null, false, true);
        }
    }
}
