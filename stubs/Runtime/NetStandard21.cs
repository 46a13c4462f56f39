// Stand-in for what Unity's runtime profile (.NET Standard 2.1) has and net48 lacks, used by the
// game's code.
namespace System
{
    public static class NetStandard21
    {
        public static string[] Split(this string text, char separator, StringSplitOptions options) => text.Split(new[] { separator }, options);
    }
}
