/*
 * The background job that uploads the wizard's photos. It picks or creates the target album, then
 * converts and resizes each item and adds up the converted file sizes. It then uploads the files
 * one at a time, and a portal callback turns the byte count of the current transfer into overall
 * progress. Each item gets its resulting link, or null if its conversion or upload failed.
 * Cancellation is checked between the stages and before each upload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Photooptimizer.Dialogs;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Portal;
using Photooptimizer.classes;
using Photooptimizer.classes.utils;
using Photooptimizer.wizard.classes;
using Peru;
using Ash_Lang2.Interop;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Photooptimizer.wizard.classes
{
    public class FileUploadBackgroundWorker : UploadBackgroundWorker
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private Portal.Portal portal = null;
        private IUploader uploader = null;

        public FileUploadBackgroundWorker(WizardWindowData data, Portal.Portal portal, IUploader uploader)
            : base(data)
        {
            this.portal = portal;
            this.uploader = uploader;

            // Hooking DoWork here means the RunWorkerAsync call in StatusPage runs the method
            // below.
            DoWork += new DoWorkEventHandler(FileUploadBackgroundWorker_DoWork);
        }

        private void FileUploadBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (CancellationPending)
            {
                return;
            }

            // A placeholder of 0 out of 100 until the real byte total is known.
            fireUpdateStatus(Lang._("Photooptimizer.wizard.UploadWizardRunner.Initializing", "Initializing") , 0, 100);

            // Pick album
            Portal.Album album = null;
            // If no listed album matches the id, album stays null and the photos are uploaded with
            // an empty album id.
            if (data.Album.MustBeCreated) {
                album = uploader.getOrCreateAlbum(portal, data.Album.Name);
            } else {
                foreach (Portal.Album a in uploader.getAlbumList(portal)) {
                    if (a.Id == data.Album.Id) {
                        album = a;
                        break;
                    }
                }
            }

            // Cancelling?
            if (CancellationPending)
            {
                return;
            }

            // Calculate complete filesize first
            double completeFileSize = 0.0;
            List<Peru.Uri> targetImages = new List<Peru.Uri>();
            List<int> counterindex = new List<int>();
            List<long> fileSizes = new List<long>();

            // These settings are written before conversion so that convertAndResizePicture
            // produces JPEGs within the uploader's size limit.
            data.IsMaxSize = true;
            data.IsConvertJpeg = true;
            data.MailMaxPixels = uploader.MaxImageSize;

            // Items whose conversion fails are left out of the three parallel lists, and
            // counterindex maps each list position back to data.Items. For example, with items 0,
            // 1 and 2 where item 1 fails, targetImages holds [t0, t2] and counterindex holds [0,
            // 2].
            for (int i = 0; i < data.Items.Count; i++)
            {
                int result = 0;
                Peru.Uri targetImage = Photooptimizer.classes.utils.common.convertAndResizePicture(data.Items[i].PhotoURI, data, ref result);
                if (targetImage == null || result != 0)
                {
                    log.Error("could not convert picture: " + data.Items[i].PhotoURI.ToString());
                    data.Items[i].ResultingUploadUri = null;
                    continue;
                }
                targetImages.Add(targetImage);
                counterindex.Add(i);
                long fileSize = Peru.System.GetFileSize(targetImage);
                fileSizes.Add(fileSize);
                completeFileSize += fileSize;
            }

            // Cancelling?
            if (CancellationPending) {
                return;
            }

            // These locals are captured by the callback below, and the upload loop advances index
            // after each file.
            int index = 0;
            int oldIndex = 0;
            double currentFileSize = 0;
            bool uploadsFinished = false;
            portal.Callback += delegate(object s, Portal.Types.PortalCallbackEventArgs e2)
            {
                if (uploadsFinished)
                {
                    return;
                }
                // When the loop has moved on, the finished file's full size is added to the
                // completed total. For example, with sizes 300 and 500 (total 800), 200 bytes into
                // the second file the report is 300 + 200 = 500 of 800.
                if (index != oldIndex)
                {
                    currentFileSize += fileSizes[oldIndex];
                    oldIndex = index;
                }
                fireUpdateStatus(Common.Util.GetFilenameFromUri(targetImages[index]), currentFileSize + e2.Data.CurrentBytes, completeFileSize);

                // Cancelling?
                if (CancellationPending)
                {
                    // The callback answers a pending cancellation by setting e2.Result to false.
                    e2.Result = false;
                }
            };

            // Upload all items
            for (int i = 0; i < targetImages.Count; i++)
            {
                PictureNamingItem item = data.Items[counterindex[i]];

                // The preview is shown before the cancellation check, so the last preview may
                // belong to a file that was not uploaded.
                fireUpdateImage(item.PreviewImage);

                // Cancelling?
                if (CancellationPending) {
                    break;
                }

                try {
                    // The item name is used as both title and description.
                    item.ResultingUploadUri = uploader.UploadPhoto(portal, targetImages[i], item.ItemName /*title*/, item.ItemName /*description*/, (album != null) ? album.Id : String.Empty);
                }
                catch (Exception ex) {
                    // A failed upload is logged, leaves a null link for that item, and the loop
                    // goes on with the next file.
                    log.Exception(ex);

                    item.ResultingUploadUri = null;
                }

                // Advanced after every attempt, including failed ones, so the next callback adds
                // this file's size to the completed total.
                index++;
            }
            // From here on the callback does nothing.
            uploadsFinished = true;
        }
    }
}
