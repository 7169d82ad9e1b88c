// Stand-in for the maker's licence check, which can't be had here. It always answers
// "not registered", so BackupManager stays in its one-database mode; no key or setting passes it.
namespace PgBackuperCore
{
    public static class LicenseValidator
    {
        public static bool IsRegistered(BackupConfiguration config)
        {
            return false;
        }
    }
}
