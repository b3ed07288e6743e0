/*
 * Applies one live image effect to the shown picture and draws the result. The selected effect URI
 * is kept in m_sActualEffectUri. UpdateImageEffectsAction sets it and passes it to the picture
 * view's image processor. EndInit hands it to the main window's effect command unless the session
 * was broken off. Init clears the selection before a new session starts.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

using Common.Logging.Interfaces;
using Photooptimizer.Interop.classes;
using System.Windows.Threading;

namespace Photooptimizer.classes
{
    internal class CSingleImageEffectsEditor : CBaseImageEditor, IOutputEventListener, ILiveImageEffectsActionHandler
    {
        static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// An empty string means no effect is selected; the constructor, Init and the break or
        /// failure path of EndInit reset it to empty.
        /// </summary>
        private String m_sActualEffectUri = "";
        public CSingleImageEffectsEditor(IPictureView pictureView, IInputElement inputElement)
            : base(pictureView, inputElement)
        {
            m_sActualEffectUri = "";
        }
        public void Init()
        {
            m_sActualEffectUri = "";
        }
        /// <summary>
        /// On success the main window's result is returned at once and the URI is kept; only a
        /// break or an exception clears it and returns 0.
        /// </summary>
        public int EndInit(MainCommands command, bool bBreak)
        {
            if (bBreak == false)
            {
                try
                {
                    return MainWindow.Instance.HandleDoCommandImageEffectEndlessProgress(m_sActualEffectUri);
                }
                catch(Exception exc)
                {
                    log.Exception(exc);
                }
            }
            m_sActualEffectUri = "";
            return 0;
        }
        public void ExecuteShortCut(String sCommand)
        {
            if (sCommand == null)
            {
                return;
            }
            // Checking the length and then the second character narrows the match before the full
            // comparison; only "F1" and "F5" do anything, and any other string is ignored.
            switch(sCommand.Length)
            {
                case 2:
                    switch(sCommand[1])
                    {
                        case '1':
                            if (sCommand == "F1")
                            {
                                // F1 Hilfe
                                MainWindow.Instance.ShowHelp(Globals.HelpIDFiltersPelmerel);
                            }
                            break;
                        case '5':
                            if (sCommand == "F5")
                            {
                                // F5 neu zeichnen
                                MainWindow.Instance.HandleMainCommands(MainCommands.refresh, false);
                            }
                            break;
                    }
                    break;
            }
        }
        public void UpdateImageEffectsAction(String sEffectUri, bool bInvalidateControls)
        {
            if (sEffectUri == null || sEffectUri.Length == 0)
            {
                m_sActualEffectUri = "";
            }
            else
            {
                m_sActualEffectUri = sEffectUri;
            }
            // Null and empty URIs both reach the processor as "", so it never receives null.
            m_PictureView.ImageProcessorObject().UpdateLiveAction_1i_1s(0, m_sActualEffectUri);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Without invalidation the new effect shows only at the view's next redraw.
            if (bInvalidateControls)
            {
                m_PictureView.doInvalidateVisual();
            }
        }
        public void OnRender(DrawingContext dc, System.Windows.Size renderSize)
        {
            ImageSource renderSource = m_PictureView.Image();
            // The rectangle uses the image's own width and height rather than renderSize, so the
            // image is drawn at the top-left at its own size.
            Rect renderRect = new Rect(0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight());
            if (renderSource != null)
            {
                dc.DrawImage(renderSource, renderRect);
            }
        }
    }
}
