namespace Photooptimizer
{
    internal static class Codeman
    {
        public static string ProductNumber = "2857";
        public static string ObjectName = "Photooptimizerpro26";
        public static string ModuleName = "Photooptimizer";
        public static string VersionShort = "26.0.4";
        /// <summary>
        /// The long form adds a fourth version part to the short version and appends the product
        /// number in parentheses.
        /// </summary>
        public static string VersionLong = "26.0.4.1 (2857)";
        public static string UpdateVersionShort = "26.0.4";
        public static string DisplayVersionShort = "26.0.4";
        public static string DisplayVersionLong = "26.0.4.1 (2857)";
        public static string WindowsRegistryKey = "Software\\Pelmerel\\Pelmerel Photo Optimizer Pro 26";
        /// <summary>
        /// Same path as WindowsRegistryKey without its leading Software segment.
        /// </summary>
        public static string WindowsRegistryKeyNoSoftware = "Pelmerel\\Pelmerel Photo Optimizer Pro 26";
        public static string ApplicationName = "Pelmerel Photo Optimizer Pro 26";
        public static string ApplicationNameNoSpace = "PelmerelPhotoOptimizerPro26";
        public static string ApplicationCompany = "Pelmerel";
        public static string ApplicationCopyright = "Copyright (C) 2008-2026 Pelmerel Technology GmbH & Co. KG";
    }
}
