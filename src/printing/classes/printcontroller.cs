/*
 * Sends a set of image URIs to a printer in one of two ways. printImagesSystemDialog prepares the
 * images on a separate STA thread and pumps the UI until that thread ends. It then hands the
 * collected images to a WIA print object from inside a hidden modal form. printImagesOwnDialog
 * shows the application's own print preview dialog, then the WPF print dialog, and prints that
 * preview's paginator while a progress window reports page numbers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Drawing;
using System.Windows.Controls;
using System.Drawing.Printing;

using System.Windows.Forms;

using Photooptimizer.classes;
using Photooptimizer.Interop.classes;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace Photooptimizer.printing.classes
{
    class PrintController
    {
           
        public static void printImagesSystemDialog(Window parent, Peru.Uri[] uris)
        {
            ILog log = LogfileManager.Instance.GetCurrentClassLogger();
            PO_WIAPRintObject printer = PoApp.Instance.POS_Create_WIAPrinter();
            // The worker only fills printer, and any exception is logged and ends the loop,
            // leaving the images added so far in place.
            System.Threading.Thread thr = new System.Threading.Thread(delegate()
            {
                try
                {
                    foreach (Peru.Uri uri in uris)
                    {
                        // Files that Windows is judged able to print go in unchanged, while others
                        // are converted first. The original URI is used when the conversion
                        // returns null or sets err.
                        if (MainWindow.Instance.GuessWindowsCanPrintFile(uri))
                            printer.AddImage(uri);
                        else
                        {
                            int err = 0;
                            Peru.Uri real_uri = Photooptimizer.classes.utils.common.convertAndOrResizePicture(uri, true, -1, false, ref err);
                            if (real_uri == null || err != 0)
                            {
                                printer.AddImage(uri);
                            }
                            else
                            {
                                printer.AddImage(real_uri);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                }
            });
            thr.SetApartmentState(System.Threading.ApartmentState.STA);
            thr.Priority = System.Threading.ThreadPriority.Normal;
            thr.Start();

            MainWindow.Instance.ShowMainProgress(true, Photooptimizer.classes.ProgressBarMode.none, true);

            // Join(50) waits in 50 ms slices, and between them DoEvents keeps the window
            // responsive while the worker runs.
            while (!thr.Join(50) && thr.IsAlive)
            {
                if (System.Windows.Application.Current != null)
                    ((Common.AshApplication)System.Windows.Application.Current).DoEvents();
            }
            MainWindow.Instance.ShowMainProgress(false, Photooptimizer.classes.ProgressBarMode.none, false);
            MainWindow.Instance.HandleDarkenEffect(false);
            // The form has no border and uses its BackColor as its transparency key, so nothing of
            // it is visible. It is shown modally over parent so that DoPrint runs inside that
            // modal loop, and the form closes itself once DoPrint returns.
            Form helpermodal = new Form();
            helpermodal.ShowInTaskbar = false;
            helpermodal.TransparencyKey = helpermodal.BackColor;
            helpermodal.FormBorderStyle = FormBorderStyle.None;

            helpermodal.Shown += new EventHandler(delegate(Object sender, EventArgs e)
            {
                printer.DoPrint(parent);
                helpermodal.Close();
            });
            // Wrapping the WPF parent lets the WinForms dialog take it as its owner.
            IWin32Window wrapper = new Win32WindowWrapper(parent);
            helpermodal.ShowDialog(wrapper);
            helpermodal = null;
        }

        public static void printImagesOwnDialog(Window parent, Peru.Uri[] uris)
        {
            PrintDialog pd = new PrintDialog(uris);
            if (parent != null)
                pd.CenterOnParent(parent);
            if (pd.HandleShowModal())
            {
                
                System.Windows.Controls.PrintDialog dlg = new System.Windows.Controls.PrintDialog();
                
                if (dlg.ShowDialog() == true)
                {
                  
                    PrintProgressDialog progress = new PrintProgressDialog();
                    try
                    {
                        if (parent != null)
                        {
                            parent.IsEnabled = false;
                            progress.CenterOnParent(parent);
                        }
                        progress.Show();
                        PrintRasterizedPaginator paginator = pd.Paginator;
                        // The page size comes from the chosen printer's printable area, so the
                        // paginator lays out pages for that area.
                        paginator.PageSize = new System.Windows.Size(dlg.PrintableAreaWidth, dlg.PrintableAreaHeight);
                        paginator.Status += new PrintRasterizedPaginator.PrintStatusEventHandler(delegate(Object sender, Int32 currentPage, Int32 maxPages)
                        {
                            // The page number is shown as currentPage plus one, so a callback with
                            // 0 and 5 shows page 1 of 5.
                            if (progress != null)
                                progress.SetProgress(currentPage + 1, maxPages);
                        });
                       dlg.PrintDocument(paginator, "");
                    }
                    finally
                    {
                        // This block runs even when printing throws, so parent is re-enabled and
                        // the progress window closed in every case.
                        if (parent != null)
                            parent.IsEnabled = true;
                        progress.Close();
                        progress = null;
                    }
                }
            }
            
            
        }

        
    }
}
