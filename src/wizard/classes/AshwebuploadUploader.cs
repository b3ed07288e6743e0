/*
 * Implements IUploader for the "ashformupload" portal. It has no client credentials and no albums.
 * An upload sends the file through the Ashupload portal and returns the link given in the response
 * body.
 */
using System;
using Photooptimizer.classes;
using Common;
using Portal.Types;
using Portal.Ashupload;
using Peru;

namespace Photooptimizer.wizard.classes
{
    // Ashupload uploader
    class AshwebuploadUploader : IUploader
    {
        String IUploader.PortalName { get { return "ashformupload"; } }

        String IUploader.ClientID { get { return string.Empty; } }

        String IUploader.ClientSecret { get { return string.Empty; } }

        String IUploader.ClientScope { get { return string.Empty; } }

        /// <summary>
        /// The upload worker copies this value into data.MailMaxPixels before it resizes pictures.
        /// </summary>
        int IUploader.MaxImageSize { get { return 1024; } }

        Portal.Album IUploader.getOrCreateAlbum(Portal.Portal portal, string albumname)
        {
            return null;
        }

        Peru.Uri IUploader.UploadPhoto(Portal.Portal portal, Peru.Uri uri, String title, String description, String albumId)
        {
            // The cast throws if the given portal is not an Ashupload instance.
            Portal.Classes.HttpResponse hresp = ((Portal.Ashupload.Ashupload) portal).UploadPhoto(uri.ToString());
            // A response counts as a success only with HTTP 200 and a body that starts with
            // "http". Anything else throws with the status code and the body, and the worker
            // catches that and records a null result for the item.
            if(hresp.GetStatusCode() != (int) System.Net.HttpStatusCode.OK || !hresp.GetResponseAsString().StartsWith("http"))
                throw new Exception("upload filed: StatusCode: " + hresp.GetStatusCode() + " responseString:\n" + hresp.GetResponseAsString());
            // The response text itself becomes the resulting link.
            return new Peru.Uri(hresp.GetResponseAsString());
        }

        String IUploader.CallbackURL { get { return string.Empty; } }

        Portal.AlbumList IUploader.getAlbumList(Portal.Portal Portal) { return null; }
        System.Uri IUploader.IconUri { get { return new System.Uri("/" + System.Reflection.Assembly.GetExecutingAssembly().FullName + ";component/Resources/mein_export_icon_pelmerel.png", UriKind.Relative); } }

        string IUploader.HelpTopic
        {
            get { return Globals.HelpIDExportAshupload; }
        }
    }
}
