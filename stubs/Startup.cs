// Stand-in for the protector's start-up hook. With no hidden strings to load, it has nothing
// to do.
namespace Bootstrap
{
    internal static class Startup
    {
        internal static void EnsureLoaded()
        {
        }
    }
}
