/*
 * Process-wide mutable settings; DEBUG is switched on by the -debug argument.
 */
namespace CarbApp
{
    public static partial class GlobalVar
    {
        public static bool DEBUG = false;
        public static int CUTOFFstructs = 10;
    }
}
