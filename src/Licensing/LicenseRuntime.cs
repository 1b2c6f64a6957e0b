/*
 * Keeps a static busy flag that Release clears but nothing here sets.
 */
namespace LicenseRuntime
{
    internal static class LicenseState
    {
        internal static bool IsBusy;

        internal static void Release()
        {
            IsBusy = false;
        }
    }
}
