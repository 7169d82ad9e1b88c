using System.IO;
using System.IO.Compression;

namespace PgBackuperCore
{
    public static class BaseBackupArchiveHelper
    {
        /// <summary>
        /// Упаковывает каталог базовой копии в zip рядом с ним и удаляет исходный каталог.
        /// При archive == false возвращает исходный путь.
        /// </summary>
        public static string MaybeArchiveDirectory(string directoryPath, bool archive)
        {
            // Blank or missing paths are returned unchanged, so the caller can pass the result on
            // without checking.
            if (!archive || string.IsNullOrWhiteSpace(directoryPath))
                return directoryPath;
            if (!Directory.Exists(directoryPath))
                return directoryPath;

            // A trailing separator is dropped, so that the zip lands beside the folder, not in it.
            string full = Path.GetFullPath(directoryPath.Trim()).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string zipPath = full + ".zip";
            // An older archive with the same name is replaced instead of failing in
            // CreateFromDirectory.
            if (File.Exists(zipPath))
                File.Delete(zipPath);

            ZipFile.CreateFromDirectory(full, zipPath, CompressionLevel.Fastest, includeBaseDirectory: false);
            // The source directory is deleted only after the zip has been written. An exception
            // leaves it in place.
            Directory.Delete(full, true);
            return zipPath;
        }
    }
}
