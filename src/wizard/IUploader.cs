using System;
using Peru;
using Portal;

namespace Photooptimizer.wizard
{
    /// <summary>
    /// Contract for uploading to one web album service through OAuth-style client credentials.
    /// </summary>
    public interface IUploader
    {
        /// <summary>
        ///  Name des Portals
        /// </summary>
        string PortalName
        {
            get;
        }

        /// <summary>
        ///  Client-ID
        /// </summary>
        string ClientID
        {
            get;
        }

        /// <summary>
        ///  Client-Secret
        /// </summary>
        string ClientSecret
        {
            get;
        }

        /// <summary>
        ///  Client-Scope
        /// </summary>
        string ClientScope
        {
            get;
        }

        /// <summary>
        ///  Maximale Bildgröße
        /// </summary>
        int MaxImageSize
        {
            get;
        }

        /// <summary>
        /// holt bzw. erzeugt die angegebene Portal-Galerie.
        /// </summary>
        Album getOrCreateAlbum(Portal.Portal portal, string albumname);

        /// <summary>
        /// lädt das angegebene Bild und den Titel auf das angegebene Portal.
        /// gibt die URL zum Bild zurück
        /// </summary>
        Peru.Uri UploadPhoto(Portal.Portal portal, Peru.Uri uri, string title, string description, string albumId);

        /// <summary>
        ///  meldet die CallbackURL.
        /// </summary>
        string CallbackURL
        {
            get;
        }

        /// <summary>
        ///  liefert die Galerieliste.
        /// </summary>
        AlbumList getAlbumList(Portal.Portal Portal);

        /// <summary>
        /// liefert die URI des Icons.
        /// </summary>
        System.Uri IconUri
        {
            get;
        }

        /// <summary>
        ///  meldet das Hilffethema.
        /// </summary>
        string HelpTopic
        {
            get;
        }
    }
}
