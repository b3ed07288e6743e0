/*
 * Represents one picture in a wizard. It holds the source Uri, a display name taken from the file
 * name without its last extension, an optional upload result Uri, and a thumbnail loaded on first
 * use with size argument 256 that may be read from several threads.
 */
using System.Windows.Media;
using Photooptimizer.Interop.classes;
using Peru;
using System;
using System.IO;

namespace Photooptimizer.wizard.classes
{
    public class PictureNamingItem
    {
        public Peru.Uri PhotoURI { get; set; }
        public string ItemName { get; set; }
        public Peru.Uri ResultingUploadUri { get; set; }

        private ImageSource _previewImage = null;

        private Object _previewImageLock = new Object();

        /// <summary>
        /// Returns an empty string rather than null when no upload result is set.
        /// </summary>
        public string ResultingUploadUriString
        {
            get
            {
                if (null != ResultingUploadUri)
                {
                    return ResultingUploadUri.ToString();
                }
                return string.Empty;
            }
        }

        public PictureNamingItem(Peru.Uri uri)
        {
            PhotoURI = uri;

            var nativePath = Pathes.UriToNativePath(uri);
            // The name starts after the last separator. With no separator, LastIndexOf gives -1,
            // so the whole path is used; a trailing separator leaves the name empty.
            int nFileNamePos = nativePath.LastIndexOf(Path.DirectorySeparatorChar) + 1;
            string strFileName = "";

            if (nFileNamePos < nativePath.Length)
            {
                strFileName = nativePath.Substring(nFileNamePos);
            }

            int nExtensionPos = strFileName.LastIndexOf('.');

            // Only a dot after the first character counts: "a.b.jpg" gives "a.b", while ".hidden"
            // stays whole.
            if (nExtensionPos > 0)
            {
                ItemName = strFileName.Substring(0, nExtensionPos);
            }
            else
            {
                ItemName = strFileName;
            }
        }

        public ImageSource PreviewImage
        {
            get        
            {
                // The lock ensures only one caller loads the thumbnail; freezing lets the cached
                // ImageSource be used from threads other than the one that loaded it.
                lock(_previewImageLock)
                { 
                    if (null == _previewImage)
                    {
                        int nStatus = -1;
                        _previewImage = PoApp.Instance.LoadThumbnail(PhotoURI, 256, ref nStatus);
                        if (_previewImage.CanFreeze)
                        {
                            _previewImage.Freeze();
                        }
                    }

                    return _previewImage;
                }
            }
            set
            {
            }
        }
    }
}
