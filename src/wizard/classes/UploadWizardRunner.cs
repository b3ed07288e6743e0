/*
 * Static entry points that open the program's export wizards. Each builds a fresh WizardWindowData
 * and links wizard pages through their Next and Prev properties. It then gives the status page its
 * background worker, picks a NavigationControl with a help topic, and shows a WizardWindow modally
 * with the data as DataContext. doFileUpload chooses between the mail flow and a web upload flow
 * gated on the full version and a disclaimer. The web flows configure and log in to a Portal first
 * and clear its cache after the window closes, while the wallpaper flow uses one settings page and
 * acts on its result afterwards.
 */
using System.Collections.Generic;
using Peru;
using Portal;
using System.Reflection;

namespace Photooptimizer.wizard.classes
{
    using System;
    using System.Windows;

    using Ash_Inet;
    using Ash_Lang2.Interop;

    using Common.Wizard;

    using Photooptimizer.classes;
    using Photooptimizer.Dialogs;
    using Photooptimizer.Interop.classes;

    internal class UploadWizardRunner
    {
        /// <summary>
        /// Selects the flow in doFileUpload; both values are handled there.
        /// </summary>
        public enum UploadType { Mail, Ashupload }

        /// <summary>
        /// Shows a one-page wizard holding the wallpaper settings dialog and, once the window
        /// closes with a true result, passes the chosen mode to the main window.
        /// </summary>
        public static void doBackgroundExport(Window parentWindow, IMainWindow mainWindow)
        {
            WizardWindowData data = new WizardWindowData();

            var strAssembly = Assembly.GetExecutingAssembly().FullName;

            // Relative pack Uri of the form /{assembly full name};component/Resources/...,
            // pointing at a resource compiled into this assembly.
            data.HeaderImage = new System.Uri("/" + strAssembly + ";component/Resources/menu_export_icon_wallpaper.png", UriKind.Relative);
            data.HeaderText = Lang._("Photooptimizer.Wallpaper.Header", "Set wallpaper appearance");
            data.HeaderDescription = Lang._("Photooptimizer.Wallpaper.Explanation", "Please specify the wallpaper appearance.");

            WallpaperSettingsDialog settingsDialog = new WallpaperSettingsDialog();

            // The single page is also the last one, so its Next button carries the set-background
            // caption; Previous is hidden and Next is centred.
            DefaultWizard wizard = new DefaultWizard { LastPageNextButtonCaption = Lang._("Photooptimizer.wizard.UploadWizardRunner.SetBackground", "Set background") };
            // Help requests from the wizard are forwarded to the main window with their topic.
            wizard.HelpClick += (s, sHelpTopic) => mainWindow.ShowHelp(sHelpTopic);
            NavigationControl navi = new NavigationControl(Globals.HelpIDWallpaper);
            navi.PreviousButtonVisible = false;
            navi.NextButtonToCenter();
            wizard.NavigationControl = navi;
            wizard.CurrentPage = settingsDialog;

            var window = new WizardWindow(wizard, data);
            window.DataContext = data;
            window.CenterOnParent(parentWindow);

            // ShowDialog returns a nullable bool; GetValueOrDefault turns a null result into
            // false, so the export runs only on an explicit true.
            if (window.ShowDialog().GetValueOrDefault())
            {
                int nMode = settingsDialog.GetMode();
                // A negative mode from the dialog means nothing is exported.
                if (nMode >= 0)
                {
                    mainWindow.ExportImageAsWallpaper(nMode);
                }
            }
        }

        /// <summary>
        /// The chosen flow turns every entry of filenames into one PictureNamingItem.
        /// </summary>
        public static void doFileUpload(Window parentWindow, IMainWindow mainWindow, UploadType type, Peru.Uri[] filenames, string albumname)
        {
            switch (type)
            {
                case UploadType.Mail:
                    doMailUpload(parentWindow, mainWindow, filenames);
                    break;
                case UploadType.Ashupload:
                    // Without the full version the upload wizard never opens; instead the user
                    // sees a message, a purchase page is opened in the browser and a main-window
                    // command is issued.
                    if (AshInetManager.RegistrationManagerIsFullVersion())
                    {
                        if (displayAshUploadDisclaimer(parentWindow))
                        {
                            doUploadAshUpload(parentWindow, mainWindow, filenames, new AshwebuploadUploader());
                        }
                    }
                    else
                    {
                        string strMsg = Lang._("Photooptimizer.wizard.Ashupload.Fullversionneeded.message", "This feature requires the full version. Please buy %APPNAME% to use the Pelmerel upload feature.");
                        // %APPNAME% in the fetched text is replaced with the application name.
                        strMsg = strMsg.Replace("%APPNAME%", Codeman.ApplicationName);

                        POMessagebox messageBox = new POMessagebox(
                            Lang._("Photooptimizer.wizard.Ashupload.Fullversionneeded.caption", "This feature requires the full version"),
                            strMsg,
                            POMessagebox.MessageImage.Information,
                            POMessagebox.MessageButton.OK,
                            "");

                        messageBox.HandleShowModal();
                        AshInetManager.OpenWebTargetInBrowser2("buynow", "x-pos=ashwebupload");
                        MainWindow.Instance.HandleMainCommands((MainCommands)(Globals.ainetprefix + 23ul), false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns true at once when the stored setting is non-zero, with 0 as the default when
        /// nothing is stored; otherwise the disclaimer dialog's result decides, and only true
        /// continues the upload.
        /// </summary>
        private static bool displayAshUploadDisclaimer(Window parent)
        {
            int nDontAskAnymore = PoApp.Instance.LoadInt(Globals.REG_DONT_SHOW_ASHUPLOAD_DISCLAIMER, 0);

            if (0 != nDontAskAnymore)
            {
                return true;
            }

            AshuploadDisclaimerDialog d = new AshuploadDisclaimerDialog();
            return d.HandleShowModal(parent);
        }

        /// <summary>
        /// Sets up the portal with a fixed post address, a PEM certificate block read from stored
        /// settings (empty if absent) and the registration key. The wizard opens only if Login
        /// succeeds; a failed login returns without any message.
        /// </summary>
        private static void doUploadAshUpload(Window parentWindow, IMainWindow mainWindow, Peru.Uri[] filenames, IUploader uploader)
        {
            string sku = AshInetManager.GetRegistrationKey();

            Portal.Portal portal = PortalManager.CreatePortalByName(uploader.PortalName);
            portal.SetParam(Portal.Types.Param.PP_URL, "https://snap.pelmerel.com/post.php");
            portal.SetParam(Portal.Types.Param.PP_CERTPEMBLOCK, PoApp.Instance.LoadString("ashwebupload", string.Empty));
            portal.SetParam(Portal.Types.Param.PP_ASHUPLOAD_SKU, sku);

            if (portal.Login(System.IntPtr.Zero))
            {
                // A fresh data object shared by the pages and the upload worker for this run only.
                WizardWindowData data = new WizardWindowData();
                data.HeaderText = Lang._("Photooptimizer.wizard.StatusPage.Header", "Uploading pictures");
                data.HeaderDescription = Lang._("Photooptimizer.wizard.StatusPage.HeaderDescription", "Please wait while your images are being uploaded to your photostream.");
                data.UploadingMessage = Lang._("Photooptimizer.wizard.StatusPage.Uploading", "Uploading");
                data.UploadFinishedCaption = Lang._("Photooptimizer.wizard.StatusPage.UploadSuccessful.Caption", "Upload successful");
                data.UploadFinishedMessage = Lang._("Photooptimizer.wizard.StatusPage.UploadSuccessful.Message", "Your photos were posted to your photostream successfully.");
                data.Uploader = uploader;
                data.Portal = portal;

                data.HeaderImage = uploader.IconUri;

                // Items is replaced with a new list holding one entry per file, in the given
                // order.
                data.Items = new List<PictureNamingItem>();
                foreach (var uri in filenames)
                {
                    data.Items.Add(new PictureNamingItem(uri));
                }

                // Two pages: the status page runs the upload worker and then leads to
                // LinkDisplayPage.
                StatusPage status = new StatusPage(data);
                LinkDisplayPage links = new LinkDisplayPage(data);
                status.Next = links;
                status.UploadBackgroundWorker = new FileUploadBackgroundWorker(data, portal, uploader);

                DefaultWizard wizard = new DefaultWizard();
                wizard.HelpClick += (s, sHelpTopic) => mainWindow.ShowHelp(sHelpTopic);


                var window = new WizardWindow(wizard, data);
                window.DataContext = data;
                window.CenterOnParent(parentWindow);

                // Previous and Abort are both hidden, so this navigation bar offers no way back
                // and no abort button.
                NavigationControl navi = new NavigationControl(uploader.HelpTopic);
                navi.PreviousButtonVisible = false;
                navi.AbortButtonVisible = false;
                navi.NextButtonToCenter();
                wizard.NavigationControl = navi;
                wizard.CurrentPage = status;

                // Blocks until the wizard window closes; the portal cache is then cleared, which
                // happens only on the logged-in path.
                window.ShowDialog();

                portal.ClearCache();
            }
        }

        /// <summary>
        /// OAuth flow: client scope, id, secret and callback address come from the uploader, and
        /// after a successful login the wizard runs album selection, picture naming and status in
        /// that order.
        /// </summary>
        private static void doUpload(Window parentWindow, IMainWindow mainWindow, Peru.Uri[] filenames, IUploader uploader, string albumname)
        {
            Portal.Portal portal = PortalManager.CreatePortalByName(uploader.PortalName);
            portal.SetParam(Portal.Types.Param.PP_OAUTH_CLIENTSCOPE, uploader.ClientScope);
            portal.SetParam(Portal.Types.Param.PP_OAUTH_CLIENTID, uploader.ClientID);
            portal.SetParam(Portal.Types.Param.PP_OAUTH_CLIENTSECRET, uploader.ClientSecret);
            portal.SetParam(Portal.Types.Param.PP_OAUTH_CALLBACKURL, uploader.CallbackURL);

            if (portal.Login(System.IntPtr.Zero))
            {
                WizardWindowData data = new WizardWindowData();
                data.HeaderText = Lang._("Photooptimizer.wizard.StatusPage.Header", "Uploading pictures");
                data.HeaderDescription = Lang._("Photooptimizer.wizard.StatusPage.HeaderDescription", "Please wait while your images are being uploaded to your photostream.");
                data.UploadingMessage = Lang._("Photooptimizer.wizard.StatusPage.Uploading", "Uploading");
                data.UploadFinishedCaption = Lang._("Photooptimizer.wizard.StatusPage.UploadSuccessful.Caption", "Upload successful");
                data.UploadFinishedMessage = Lang._("Photooptimizer.wizard.StatusPage.UploadSuccessful.Message", "Your photos were posted to your photostream successfully.");
                data.Uploader = uploader;
                data.Portal = portal;
                data.HeaderImage = uploader.IconUri;

                data.Items = new List<PictureNamingItem>();
                foreach (var uri in filenames)
                {
                    data.Items.Add(new PictureNamingItem(uri));
                }

                SelectAlbumPage album = new SelectAlbumPage(data);
                PictureNamingPage naming = new PictureNamingPage(data);
                StatusPage status = new StatusPage(data);
                // Only the naming page gets a Prev link, pointing back to the album page.
                album.Next = naming;
                naming.Prev = album;
                naming.Next = status;
                status.UploadBackgroundWorker = new FileUploadBackgroundWorker(data, portal, uploader);

                DefaultWizard wizard = new DefaultWizard();
                wizard.HelpClick += (s, sHelpTopic) => mainWindow.ShowHelp(sHelpTopic);
                wizard.NavigationControl = new NavigationControl(uploader.HelpTopic);
                wizard.CurrentPage = album;

                // Unlike the other flows, this window is not centred on parentWindow.
                var window = new WizardWindow(wizard, data);
                window.DataContext = data;
                window.ShowDialog();

                portal.ClearCache();
            }
        }

        /// <summary>
        /// Mail flow: a settings page followed by a status page with a MailUploadBackgroundWorker.
        /// No portal or login is involved, and the finished texts preset here are overwritten by
        /// the worker only if sending fails.
        /// </summary>
        private static void doMailUpload(Window parentWindow, IMainWindow mainWindow, Peru.Uri[] filenames)
        {
            WizardWindowData data = new WizardWindowData();

            var strAssembly = Assembly.GetExecutingAssembly().FullName;

            data.HeaderImage = new System.Uri("/" + strAssembly + ";component/Resources/menu_export_icon_email.png", UriKind.Relative);
            data.HeaderText = Lang._("Photooptimizer.wizard.classes.UploadWizardRunner.sendByMail", "Send images by email");
            data.HeaderDescription = Lang._("Photooptimizer.wizard.classes.UploadWizardRunner.sendByMailDescription", "Adjust e-mail send settings.");
            data.UploadingMessage = Lang._("Photooptimizer.wizard.StatusPage.CreatingMail", "Creating email");
            data.UploadFinishedCaption = Lang._("Photooptimizer.wizard.StatusPage.CreatingMail.Caption", "email created");
            data.UploadFinishedMessage = Lang._("Photooptimizer.wizard.StatusPage.CreatingMail.Message", "Your photos were successfully added to your email.");
            data.Items = new List<PictureNamingItem>();
            foreach (var uri in filenames)
            {
                data.Items.Add(new PictureNamingItem(uri));
            }

            MailSettingsPage settings = new MailSettingsPage(data);
            StatusPage status = new StatusPage(data);
            // The worker reads MailTo, MailSubject and Items from the same data object the
            // settings page is given.
            status.UploadBackgroundWorker = new MailUploadBackgroundWorker(data);
            settings.Next = status;

            DefaultWizard wizard = new DefaultWizard();
            wizard.HelpClick += (s, sHelpTopic) => mainWindow.ShowHelp(sHelpTopic);
            wizard.NavigationControl = new NavigationControl(Globals.HelpIDExportMail);
            wizard.CurrentPage = settings;

            var window = new WizardWindow(wizard, data);
            window.DataContext = data;
            window.CenterOnParent(parentWindow);
            // Returns when the window closes; the send result stays in data.Result and is not read
            // here.
            window.ShowDialog();
        }
    }
}
