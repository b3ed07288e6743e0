namespace Photooptimizer.export.classes
{
    /// <summary>
    /// Der Exportmodus kann einem einzelnen 
    /// </summary>
    public enum ExportDialogMode
    {
        /// <summary>
        /// einzelne Erweiterung 
        /// </summary>
        SingleExtension,

        /// <summary>
        /// min. zwei Erweiterungen untersützt
        /// </summary>
        MultipleExtensions,
    }

    /// <summary>
    /// unterstützte Formate
    /// </summary>
    public enum ExportFormat
    {
        /// <summary>
        /// None means no format was chosen.
        /// </summary>
        None    = 0,
        jpg     = 1,
        png     = 2,
        webp    = 3,
        /// <summary>
        /// max_value is one past the last format and is used as a range end, so new formats go
        /// before it.
        /// </summary>
        max_value
    }
}
