/*
 * Shared state for one wizard run, used as the window's DataContext and passed to pages and
 * background workers. Every notifying setter stores the value and raises PropertyChanged with the
 * property name, even when the value is unchanged. The static name fields let listeners compare
 * names without literal strings, as UploadBackgroundWorker does for IsAborted. The constructor
 * prepares a default album that starts as the selected one, and the album list is fetched once
 * from the Uploader and Portal on first read and then cached.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System;
using Portal;
using Peru;
using Ash_Lang2.Interop;
using Photooptimizer.classes;
using Photooptimizer.Dialogs;
using Photooptimizer.Interop.classes;

namespace Photooptimizer.wizard.classes
{
    public class WizardWindowData : INotifyPropertyChanged
    {
        public static readonly string IsBottombarVisiblePropertyName = "IsBottombarVisible";
        public static readonly string IsAbortedPropertyName = "IsAborted";
        public static readonly string IsMaxSizePropertyName = "IsMaxSize";

        // Management
        private string _headerText = null;
        private string _headerDescription = null;
        private string _UploadFinishedCaption = null;
        private string _UploadFinishedMessage = null;
        private string _UploadingMessage = null;
        /// <summary>
        /// Starts as an empty list, so Items is not null unless a caller assigns null.
        /// </summary>
        private List<PictureNamingItem> _items = new List<PictureNamingItem>();
        private AlbumItem _album = null;
        private List<AlbumItem> _albumList = null;
        private string _albumEditText = null;
        private AlbumItem _defaultAlbum = null;
        private bool _isBottombarVisible = true;
        private bool _isAborted = false;
        private int _nResult = 0;

        // mail
        private string _mailTo = "";
        private string _mailSubject = "";

        // settings
        private bool _isConvertJpeg = false;
        private bool _isMaxSize = false;
        /// <summary>
        /// Default maximum pixel size for mail pictures until a caller changes it.
        /// </summary>
        private int _mailMaxPixels = 800;
        private bool _isKeepMetadata = true;

        private System.Uri _headerImage;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The default album gets an empty id and MustBeCreated set, and it becomes both the
        /// selected album and the edit text.
        /// </summary>
        public WizardWindowData()
        {
            _defaultAlbum = createDefaultAlbum();
            _album = _defaultAlbum;
            _albumEditText = _defaultAlbum.Name;
            _isBottombarVisible = true;
            _isAborted = false;
            _nResult = 0;
        }

        public System.Uri HeaderImage
        {
            get { return _headerImage; }
            set
            {
                _headerImage = value;
                notifyPropertyChanged("HeaderImage");
            }
        }

        /// <summary>
        /// Gets and sets whether to convert the resulting jpeg to max size. Use the MailMaxPixels property for defining the max size in pixel. Only takes effect if IsConvertJpeg is also true.
        /// </summary>
        public bool IsMaxSize
        {
            get
            {
                return _isMaxSize;
            }
            set
            {
                _isMaxSize = value;
                notifyPropertyChanged(IsMaxSizePropertyName);
            }
        }

        /// <summary>
        /// Gets and sets whether to convert the resulting jpeg. Use the MailMaxPixels property for defining the max size in pixel. If IsMaxSize is false, the size is not altered but the image will be converted to the jpeg file format.
        /// </summary>
        public bool IsConvertJpeg
        {
            get
            {
                return _isConvertJpeg;
            }
            set
            {
                _isConvertJpeg = value;
                notifyPropertyChanged("IsConvertJpeg");
            }
        }

        /// <summary>
        /// No range check: any int is stored and passed on as is.
        /// </summary>
        public int MailMaxPixels
        {
            get
            {
                return _mailMaxPixels;
            }
            set
            {
                _mailMaxPixels = value;
                notifyPropertyChanged("MailMaxPixels");
            }
        }

        public string MailTo
        {
            get
            {
                return _mailTo;
            }
            set
            {
                _mailTo = value;
                notifyPropertyChanged("MailTo");
            }
        }

        public string MailSubject
        {
            get
            {
                return _mailSubject;
            }
            set
            {
                _mailSubject = value;
                notifyPropertyChanged("MailSubject");
            }
        }

        /// <summary>
        /// Holds the send return code written by MailUploadBackgroundWorker; it stays 0 until a
        /// send attempt sets it.
        /// </summary>
        public int Result
        {
            get
            {
                return _nResult;
            }
            set
            {
                _nResult = value;
                notifyPropertyChanged("Result");
            }
        }
        /// <summary>
        /// Setting this to true makes every UploadBackgroundWorker built on this data call
        /// CancelAsync; setting it back to false does not resume anything.
        /// </summary>
        public bool IsAborted
        {
            get { return _isAborted; }
            set 
            {
                _isAborted = value;
                notifyPropertyChanged(IsAbortedPropertyName);
            }
        }

        public bool IsBottombarVisible
        {
            get { return _isBottombarVisible; }
            set
            {
                _isBottombarVisible = value;
                notifyPropertyChanged(IsBottombarVisiblePropertyName);
            }
        }

        public string AlbumEditText
        {
            get { return _albumEditText; }
            set
            {
                _albumEditText = value;
                notifyPropertyChanged("AlbumEditText");
            }
        }

        public AlbumItem Album
        {
            get { return _album; }
            set
            {
                _album = value;
                notifyPropertyChanged("Album");
            }
        }

        private AlbumItem createDefaultAlbum()
        {
            // The name comes from the stored static string, with "Album" as the default when it is
            // missing.
            string strAlbumName = PoApp.Instance.LoadStaticString("APP_PROGRAM_NAME_FULL", "Album");
            var album = new AlbumItem("", strAlbumName);
            album.MustBeCreated = true;
            return album;
        }

        /// <summary>
        /// Builds a new two-item list on every read: the default album plus a placeholder entry
        /// with an empty id, usable while the real list is not yet loaded.
        /// </summary>
        public List<AlbumItem> StillLoadingAlbumList
        {
            get
            {
                var albumlist = new List<AlbumItem>();
                albumlist.Add(_defaultAlbum);
                var loading = new AlbumItem("", Lang._("Photooptimizer.wizard.WizardWindowData.CurrentlyLoading", "Loading album list..."));
                albumlist.Add(loading);
                return albumlist;
            }
        }

        /// <summary>
        /// Fetched once on first read and cached without notification, so later reads never refresh
        /// it; Uploader and Portal must be set before that first read.
        /// </summary>
        public List<AlbumItem> Albumlist
        {
            get
            {
                if (_albumList == null)
                {
                    _albumList = new List<AlbumItem>();
                    bool bDefaultIsInListAlready = false;
                    var albumlist = Uploader.getAlbumList(Portal);
                    // Each fetched album is copied into a new AlbumItem with its id and name;
                    // names are compared with ordinal, case-sensitive string equality.
                    foreach (var album in albumlist)
                    {
                        if (album.Name == _defaultAlbum.Name)
                        {
                            // default album is already in list
                            bDefaultIsInListAlready = true;
                        }
                        _albumList.Add(new AlbumItem(album.Id, album.Name));
                    }

                    // The default album is put first only when no fetched album has its name. With
                    // the default named "Album", fetched [Trips, Album] stays as two copies, while
                    // fetched [Trips] becomes [default, Trips].
                    if (!bDefaultIsInListAlready)
                    {
                        // default album is not in list
                        _albumList.Insert(0, _defaultAlbum);
                    }
                }
                return _albumList;
            }
        }

        public bool IsKeepMetadata
        {
            get { return _isKeepMetadata; }
            set
            {
                _isKeepMetadata = value;
                notifyPropertyChanged("IsKeepMetadata");
            }
        }

        public string HeaderText
        {
            get { return _headerText; }
            set
            {
                _headerText = value;
                notifyPropertyChanged("HeaderText");
            }
        }

        public string HeaderDescription
        {
            get { return _headerDescription; }
            set
            {
                _headerDescription = value;
                notifyPropertyChanged("HeaderDescription");
            }
        }

        public string UploadFinishedCaption
        {
            get { return _UploadFinishedCaption; }
            set
            {
                _UploadFinishedCaption = value;
                notifyPropertyChanged("UploadFinishedCaption");
            }
        }

        public string UploadFinishedMessage
        {
            get { return _UploadFinishedMessage; }
            set
            {
                _UploadFinishedMessage = value;
                notifyPropertyChanged("UploadFinishedMessage");
            }
        }

        public string UploadingMessage
        {
            get { return _UploadingMessage; }
            set
            {
                _UploadingMessage = value;
                notifyPropertyChanged("UploadingMessage");
            }
        }

        /// <summary>
        /// Replacing the list notifies, but adding to it does not, because List&lt;T&gt; raises no
        /// change events.
        /// </summary>
        public List<PictureNamingItem> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                notifyPropertyChanged("Items");
            }
        }

        /// <summary>
        /// Handlers run on the thread that calls the setter, e.g. the worker thread when the mail
        /// worker sets Result or the finished texts.
        /// </summary>
        private void notifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Plain auto-properties with no notification; the web upload flows set them and Albumlist
        /// reads them.
        /// </summary>
        public Portal.Portal Portal { get; set; }
        public IUploader Uploader { get; set; }
    }
}
