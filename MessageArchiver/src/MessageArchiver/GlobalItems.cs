/*
 * Static state shared by the program and the tests: current server, backup folder path, last .eml
 * file name and cancel flag.
 */
namespace MessageArchiver
{
    static class GlobalItems
    {
        internal static Calranex.Unity.Connection.ConnectionServer CurrentConnectionServer { get; set; }
        internal static string CurrentEMLFoldrePath { get; set; }
        internal static string CurrentEMLFileName { get; set; }
        internal static bool UserCancelationRequested { get; set; }
    }
}
