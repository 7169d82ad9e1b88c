/*
 * Turns a user-given path into a PGDATA directory. An existing directory is returned as its full
 * path without further checks. A zip file is unpacked into a sibling folder named after the
 * archive, and that folder must then hold PG_VERSION.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace PgBackuperCore
{
    public static class PhysicalBackupPathHelper
    {
        /// <summary>
        /// Возвращает полный путь к PGData. Если задан zip-архив копии — распаковывает рядом с архивом
        /// (имя подпапки = имя файла без .zip) и возвращает путь к распакованной PGData.
        /// </summary>
        public static string ResolvePgDataDirectory(string pathOrZip)
        {
            if (string.IsNullOrWhiteSpace(pathOrZip))
                throw new Exception("Укажите путь к PGDATA или zip-архиву копии.");

            string p = pathOrZip.Trim();
            if (Directory.Exists(p))
                return Path.GetFullPath(p);

            string full = Path.GetFullPath(p);
            if (!File.Exists(full))
                throw new Exception("Не найдено: " + p);
            if (!full.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                throw new Exception("Ожидается zip-архив копии или каталог PGDATA.");

            // For C:\backups\base_01.zip the target is C:\backups\base_01. An existing target
            // folder is reused without extracting again, and it is rejected only if it lacks
            // PG_VERSION.
            string folder = Path.GetDirectoryName(full);
            if (string.IsNullOrEmpty(folder))
                folder = Directory.GetCurrentDirectory();
            string stem = Path.GetFileNameWithoutExtension(full);
            string dest = Path.Combine(folder, stem);
            dest = Path.GetFullPath(dest);

            if (!Directory.Exists(dest))
            {
                ZipFile.ExtractToDirectory(full, dest);
            }
            else if (!File.Exists(Path.Combine(dest, "PG_VERSION"))) {
                throw new Exception(string.Format("В папке распаковки нет PG_VERSION: {0}", dest));
            }

            // After a fresh extraction, this catches an archive whose files sit under an extra
            // top-level folder instead of at its root.
            if (!File.Exists(Path.Combine(dest, "PG_VERSION")))
                throw new Exception(string.Format("В PGData нет файла PG_VERSION: {0}", dest));

            return dest;
        }
    }
}
