/*
 * Builds an e-mail with the wizard's pictures attached and hands it to the mail client, as the
 * background work of the mail export wizard. The constructor hooks DoWork. DoWork reads the
 * recipient, subject and Items from the shared WizardWindowData, converts each picture, and
 * attaches either the result or the original file. It then fills a note template with the
 * converted file names and sends the mail. Progress and preview images go out through the base
 * class events, cancellation is checked at the start, per item and just before sending, and the
 * send code (plus error text on failure) is written back into the data object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Common.Logging.Classes;
using Common.Mailer;
using Peru;
using Photooptimizer.classes.utils;
using Photooptimizer.Interop.classes;
using Common.Logging.Interfaces;

namespace Photooptimizer.wizard.classes
{
    public class MailUploadBackgroundWorker : UploadBackgroundWorker
    {
        /// <summary>
        /// Logger for this class; resize failures and every send result are written here.
        /// </summary>
        private ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// The base constructor already stores data and turns IsAborted into CancelAsync, so only
        /// the work handler is added here.
        /// </summary>
        public MailUploadBackgroundWorker(WizardWindowData data) : base(data)
        {
            this.DoWork += MailUploadBackgroundWorker_DoWork;
        }

        /// <summary>
        /// Turns a send return code into a prefixed message. The prefix is the code in decimal, so
        /// 3 gives "(3) ". Codes below -200 are shown in hexadecimal instead, where the X format
        /// prints the 32-bit two's complement, so -256 gives "(0xFFFFFF00) ".
        /// </summary>
        private string GetErrorMessage(int nErrorCode)
        {
            string strError = "(" + nErrorCode + ") ";

            if (nErrorCode < -200)
            {
                strError = String.Format("(0x{0:X}) ", nErrorCode);
            }

            // Each listed MapiError constant maps to its own text; any other code gets the same
            // generic text as MAPI_E_FAILURE.
            switch (nErrorCode)
            {
                case MapiError.MAPI_E_AMBIGUOUS_RECIPIENT:
                    return strError + Ash_Lang2.Interop.Lang._("Photooptimizer.wizard.StatusPage.MailError.AMBIGUOUS_RECIPIENT", "A recipient matched more than one of the recipient descriptor structures.");
                case MapiError.MAPI_E_ATTACHMENT_NOT_FOUND:
                    return strError + Ash_Lang2.Interop.Lang._("Photooptimizer.wizard.StatusPage.MailError.ATTACHMENT_NOT_FOUND", "At least one attached file could not found.");
                case MapiError.MAPI_E_ATTACHMENT_OPEN_FAILURE:
                    return strError + Ash_Lang2.Interop.Lang._("Photooptimizer.wizard.StatusPage.MailError.ATTACHMENT_OPEN_FAILURE", "The specified attachment could not be opened.");
                case MapiError.MAPI_E_BAD_RECIPTYPE:
                    return strError + Ash_Lang2.Interop.Lang._("Photooptimizer.wizard.StatusPage.MailError.BAD_RECIPTYPE", "The type of a recipient was not MAPI_TO, MAPI_CC, or MAPI_BCC.");
                case MapiError.MAPI_E_FAILURE:
                    return strError + Ash_Lang2.Interop.Lang._("Photooptimizer.wizard.StatusPage.MailError.FAILURE", "One or more unspecified errors occurred.");
                case MapiError.MAPI_E_INSUFFICIENT_MEMORY:
                    return strError + Ash_Lang2.Interop.Lang._("photooptimizer.wizard.StatusPage.MailError.INSUFFICIENT_MEMORY", "There was insufficient memory to proceed.");
                case MapiError.MAPI_E_INVALID_RECIPS:
                    return strError + Ash_Lang2.Interop.Lang._("Photooptimizer.wizard.StatusPage.MailError.INVALID_RECIPS", "One or more recipients were invalid or did not resolve to any address.");
                case MapiError.MAPI_E_LOGIN_FAILURE:
                    return strError + Ash_Lang2.Interop.Lang._("Photooptimizer.wizard.StatusPage.MailError.LOGIN_FAILURE", "There was no default logon, and the user failed to log on successfully when the logon dialog box was displayed.");
                case MapiError.MAPI_E_TEXT_TOO_LARGE:
                    return strError + Ash_Lang2.Interop.Lang._("Photooptimizer.wizard.StatusPage.MailError.TEXT_TOO_LARGE", "The message text was too long.");
                case MapiError.MAPI_E_TOO_MANY_FILES:
                    return strError + Ash_Lang2.Interop.Lang._("photooptimizer.wizard.StatusPage.MailError.TOO_MANY_FILES", "There were too many file attachments.");
                case MapiError.MAPI_E_TOO_MANY_RECIPIENTS:
                    return strError + Ash_Lang2.Interop.Lang._("Photooptimizer.wizard.StatusPage.MailError.TOO_MANY_RECIPIENTS", "There were too many recipients.");
                case MapiError.MAPI_E_UNKNOWN_RECIPIENT:
                    return strError + Ash_Lang2.Interop.Lang._("Photooptimizer.wizard.StatusPage.MailError.UNKNOWN_RECIPIENT", "A recipient did not appear in the address list.");
                case MapiError.MAPI_E_USER_ABORT:
                    return strError + Ash_Lang2.Interop.Lang._("Photooptimizer.wizard.StatusPage.MailError.USER_ABORT", "The user canceled one of the dialog boxes.");
                default:
                    return strError + Ash_Lang2.Interop.Lang._("Photooptimizer.wizard.StatusPage.MailError.FAILURE", "One or more unspecified errors occurred.");
            }
        }

        /// <summary>
        /// A cancel that is already pending when this starts returns before any status event, so
        /// data is left untouched and nothing is sent.
        /// </summary>
        void MailUploadBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (this.CancellationPending) return;

            // The maximum is the item count, while the positions reported in the loop run from 0
            // to count - 1, because nItemCount is incremented only after each report.
            fireUpdateStatus(Ash_Lang2.Interop.Lang._("Photooptimizer.wizard.MailUploadBackgroundWorker.Initializing", "Initializing"), 0, data.Items.Count);

            Mailer mail = new Mailer();
            mail.AddTORecipient(data.MailTo);
            mail.SetSubject(data.MailSubject);

            int nItemCount = 0;

            List<string> filenames = new List<string>();

            // Items are processed in list order, and attachments are added to the mail in that
            // same order.
            foreach (PictureNamingItem item in data.Items)
            {
                // Reading PreviewImage here may load and freeze the thumbnail on this worker
                // thread before it is passed to the UpdateImage handlers.
                fireUpdateImage(item.PreviewImage);

                // Breaking out of the loop still builds the note, but the check before Send then
                // returns without sending.
                if (this.CancellationPending) break;

                //before uploading anything we need to resize the image as specified
                int nErrorCode = 0;
                // nErrorCode is set through ref by the conversion; a null or empty Uri or any
                // status other than STATUS_OK counts as a failure.
                var resizedUri = common.convertAndResizePicture(item.PhotoURI, data, ref nErrorCode);
                if (null == resizedUri || resizedUri.IsEmpty || PhotoOptimizerException.STATUS_OK != nErrorCode)
                {
                    log.Error("could not resize image: " + item.PhotoURI);

                    //just send the original image if there was an problem...
                    System.Uri origUri = new System.Uri(item.PhotoURI.ToString());
                    mail.AddAttachmentFile(origUri);
                    fireUpdateStatus(item.ItemName, nItemCount, data.Items.Count);
                }
                else
                {
                    // Only converted files whose Uri has a file name are listed. The name is
                    // shortened by as many characters as the extension string has, so if the
                    // extension comes back as ".jpg", "IMG_1.jpg" is listed as "IMG_1".
                    if (Pathes.HasFilename(resizedUri))
                    {
                        string strFilename = Pathes.GetFilename(resizedUri);
                        string strExt = Pathes.GetFileExtension(resizedUri);
                        filenames.Add(strFilename.Substring(0, strFilename.Length - strExt.Length));
                    }

                    System.Uri tAttachment = new System.Uri(resizedUri.ToString());
                    mail.AddAttachmentFile(tAttachment);
                    fireUpdateStatus(item.ItemName, nItemCount, data.Items.Count);
                }
                nItemCount++;
            }

            // The note template holds %ATTACHMENTS% and %FOOTER% placeholders; %FOOTER% becomes a
            // separator line, the application name and a web address.
            string strMailnote = Ash_Lang2.Interop.Lang._("Photooptimizer.pictureEmail.note", "Your e-mail is ready to be sent including the following attachments:\n\n%ATTACHMENTS%\nPlease note: To protect against computer viruses, e-mail programs may prevent sending or receiving certain types of file attachments. Check your e-mail security settings to determine how attachments are handled.%FOOTER%");
            string strFooter = "\n\n\n------------\n" + Codeman.ApplicationName + "\n";
            strFooter += "https://www.pelmerel.com";
            strMailnote = strMailnote.Replace("%FOOTER%", strFooter);

            // get all files
            string allFiles = "";
            // Each listed name is followed by a newline, so names a and b give "a", newline, "b",
            // newline, and no listed files leave the placeholder replaced by an empty string.
            foreach (string filename in filenames)
            {
                allFiles += filename + "\n";
            }
            strMailnote = strMailnote.Replace("%ATTACHMENTS%", allFiles);

            mail.SetNote(strMailnote);

            // Last cancel check: an abort during the loop or note building stops here, leaving
            // Result unchanged and no mail sent.
            if (this.CancellationPending) return;

            // The return code is stored in Result whether or not sending worked.
            int ret = mail.Send();
            data.Result = ret;
            // Only on failure are the finished caption and message replaced; on success the texts
            // preset by the wizard runner remain.
            if (MapiError.MAPI_E_SUCCESS != ret)
            {
                data.UploadFinishedMessage = Ash_Lang2.Interop.Lang._("Photooptimizer.wizard.StatusPage.MailError.CouldNotBeSent", "The e-mail could not be sent:") + "\n\n" + GetErrorMessage(ret);
                data.UploadFinishedCaption = Ash_Lang2.Interop.Lang._("Photooptimizer.wizard.StatusPage.CreatingMailError.Caption", "email error");

                // E_FAIL gets a fixed log text of its own; other codes are logged with the decimal
                // code and the formatted message.
                if (MapiError.E_FAIL == ret)
                {
                    log.Error("Result of sending email: (0x80004005) - new Outlook does not suuport MAPI interface");
                }
                else
                {
                    log.Error("Result of sending email: " + ret + " " + GetErrorMessage(ret));
                }
            }

            // Logged for every attempt that reached Send, success included.
            log.Info("Result of sending email: " + ret);
        }
    }
}
