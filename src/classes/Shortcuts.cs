namespace Photooptimizer.classes
{
    /// <summary>
    /// Names of the shortcuts that the main window registers and hands to the editors'
    /// ExecuteShortCut.
    /// </summary>
    public static class Shortcuts
    {
        public const string SHRTCT_A = "A";
        public const string SHRTCT_S = "S";
        public const string SHRTCT_Plus = "Plus";
        public const string SHRTCT_Minus = "Minus";
        public const string SHRTCT_F1 = "F1";
        public const string SHRTCT_F5 = "F5";
        public const string SHRTCT_OpenFile = "OpenFile";
    }
}
