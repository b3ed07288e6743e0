using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using Peru;
using Uri = Peru.Uri;

namespace Photooptimizer.classes
{
	/// <summary>
	/// Supplies the file list with thumbnails and the current item scale.
	/// </summary>
	public interface IFileListInfoProvider
	{
        /// <summary>
        ///  Lädt das Thumbnail für eines Datei, slle es nicht im internen Cache sein.
        ///  und gibt den Fehlercode zurein, wenn das Thumbnail nicht geladen werden konnte.
        ///  das übergebene Bitmap kann null sein, wenn nErrorcode einen Fehler anzeigt.
        ///  maxSize gibt die maximale Größe des Thumbnails an. 
        /// </summary>
        BitmapSource LoadThumbnail(Uri uri, int maxSize, ref int nErrorCode);
        /// <summary>
        ///  liefert den Skalenwert der Dateilistenelemente.
        /// </summary>
        double GetFileListItemScaleValue();
	}
}
