// Stands in for the outside library `Common`: application base, chromeless dialog windows, worker, wizard page interfaces, about dialog, grid animations.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shell;
using System.Windows.Threading;
using Common.Logging.Classes;

namespace Common
{
    /// <summary>Application base: pumps the dispatcher on request and sets up the log file.</summary>
    public class AshApplication : Application
    {
        /// <summary>Folder for the log files; empty means the default folder of LogfileManager.</summary>
        public string LogFolderOverridePath { get; set; }

        /// <summary>Opens the log file in LogFolderOverridePath (or the default folder).</summary>
        public void InitializeLogManager()
        {
            LogfileManager.Instance.Open(LogFolderOverridePath);
        }

        /// <summary>Runs all dispatcher work queued down to background priority, then returns.</summary>
        public void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(f => { ((DispatcherFrame)f).Continue = false; return null; }), frame);
            Dispatcher.PushFrame(frame);
        }
    }

    /// <summary>A dialog window without system chrome: dragged by its background, resizable at its border when allowed.</summary>
    public class ChromelessWindow : Window
    {
        private bool m_bInitialized;
        private bool m_bResizable = true;
        private double m_ResizeBorderSize = 6;

        public bool Resizable { get { return m_bResizable; } set { m_bResizable = value; UpdateChrome(); } }

        public double ResizeBorderSize { get { return m_ResizeBorderSize; } set { m_ResizeBorderSize = value; UpdateChrome(); } }

        /// <summary>Called after InitializeComponent: removes the system frame and wires dragging.</summary>
        public void Init()
        {
            WindowStyle = WindowStyle.None;
            m_bInitialized = true;
            UpdateChrome();
            MouseLeftButtonDown += (s, e) =>
            {
                if (e.ButtonState == MouseButtonState.Pressed)
                    DragMove();
            };
        }

        private void UpdateChrome()
        {
            if (!m_bInitialized) return;
            bool bResize = m_bResizable && ResizeMode != ResizeMode.NoResize;
            WindowChrome.SetWindowChrome(this, new WindowChrome
            {
                CaptionHeight = 0,
                GlassFrameThickness = new Thickness(0),
                UseAeroCaptionButtons = false,
                ResizeBorderThickness = new Thickness(bResize ? m_ResizeBorderSize : 0)
            });
        }

        /// <summary>Places this window centred over parent: through Owner before it is shown, directly afterwards.</summary>
        public void CenterOnParent(Window parent)
        {
            if (parent == null || parent == this) return;
            if (!IsLoaded)
            {
                if (new WindowInteropHelper(parent).Handle != IntPtr.Zero)
                {
                    Owner = parent;
                    WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                return;
            }
            Rect rc = parent.WindowState == WindowState.Maximized ? SystemParameters.WorkArea : new Rect(parent.Left, parent.Top, parent.ActualWidth, parent.ActualHeight);
            Left = rc.Left + (rc.Width - ActualWidth) / 2;
            Top = rc.Top + (rc.Height - ActualHeight) / 2;
        }

        /// <summary>Shows this window modally over parent and returns the ShowDialog result.</summary>
        public bool? ShowModal(Window parent)
        {
            CenterOnParent(parent);
            return ShowDialog();
        }
    }

    /// <summary>The about box: header, product line, copyright, library notices and the legal links.</summary>
    public class AboutDialog : ChromelessWindow
    {
        public enum LinkType { Eula, Privacy, UninstallInstructions }

        public delegate void LinkClickedHandler(LinkType type);

        public event LinkClickedHandler OnLinkClicked;

        private readonly ContentControl m_Header = new ContentControl();
        private readonly TextBlock m_Product = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 4) };
        private readonly TextBlock m_Copyright = new TextBlock { Margin = new Thickness(0, 0, 0, 8) };
        private readonly StackPanel m_Texts = new StackPanel();

        /// <summary>The grid that holds the texts, links and the close button.</summary>
        public Grid ContentGrid { get; } = new Grid();

        /// <param name="bUnused">Its meaning is not known from the callers; the only call passes false.</param>
        public AboutDialog(bool bUnused)
        {
            Width = 520;
            ResizeMode = ResizeMode.NoResize;
            Title = "About";

            StackPanel links = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 8) };
            links.Children.Add(CreateLink("License agreement", LinkType.Eula));
            links.Children.Add(CreateLink("Privacy policy", LinkType.Privacy));
            links.Children.Add(CreateLink("Uninstall instructions", LinkType.UninstallInstructions));

            Button close = new Button { Content = "OK", MinWidth = 80, HorizontalAlignment = HorizontalAlignment.Right, IsDefault = true, IsCancel = true };
            close.Click += (s, e) => Close();

            StackPanel body = new StackPanel();
            body.Children.Add(m_Product);
            body.Children.Add(m_Copyright);
            body.Children.Add(m_Texts);
            body.Children.Add(links);
            body.Children.Add(close);
            ContentGrid.Children.Add(body);

            DockPanel root = new DockPanel();
            DockPanel.SetDock(m_Header, Dock.Top);
            root.Children.Add(m_Header);
            root.Children.Add(ContentGrid);
            Content = root;
            Init();
        }

        private TextBlock CreateLink(string text, LinkType type)
        {
            Hyperlink link = new Hyperlink(new Run(text));
            link.Click += (s, e) => OnLinkClicked?.Invoke(type);
            return new TextBlock(link) { Margin = new Thickness(0, 0, 16, 0) };
        }

        public object Header { get { return m_Header.Content; } set { m_Header.Content = value; } }

        public string ProductText { get { return m_Product.Text; } set { m_Product.Text = value; } }

        public string ProductCopyright { get { return m_Copyright.Text; } set { m_Copyright.Text = value; } }

        /// <summary>Adds one line of notice text below the copyright.</summary>
        public void addStaticTextBlock(string text)
        {
            m_Texts.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 4) });
        }
    }

    /// <summary>BackgroundWorker used by the program for its worker threads.</summary>
    public class POBackgroundWorker : BackgroundWorker
    {
        public POBackgroundWorker(bool bReportsProgress)
        {
            WorkerReportsProgress = bReportsProgress;
        }
    }

    /// <summary>One page of a DefaultWizard.</summary>
    public interface IWizardPage
    {
        IWizardPage Next { get; set; }
        IWizardPage Prev { get; set; }
        string HelpTopic { get; }
        bool CanLeavePage(bool nextPage);
        void OnEnter(bool nextPage);
        void OnEntered(bool nextPage);
        void OnLeave(bool nextPage);
    }

    /// <summary>The button bar a DefaultWizard shows below its pages.</summary>
    public interface INavigationControl
    {
        event RoutedEventHandler AbortClick;
        event RoutedEventHandler NextClick;
        event RoutedEventHandler PrevClick;
        event Common.Wizard.Delegates.HelpClickHandler HelpClick;
        string NextButtonText { get; set; }
        bool NextButtonEnabled { get; set; }
        bool PreviousButtonEnabled { get; set; }
        bool AbortButtonEnabled { get; set; }
        string HelpTopic { get; set; }
        Visibility Visibility { get; set; }
    }

    public static class Util
    {
        /// <summary>The file name part of a URI (anything whose ToString gives the URI text).</summary>
        public static string GetFilenameFromUri(object uri)
        {
            string s = uri == null ? "" : uri.ToString();
            return Uri.UnescapeDataString(s.Substring(s.LastIndexOfAny(new[] { '/', '\\' }) + 1));
        }
    }

    /// <summary>Animates the width of a grid column to a new length.</summary>
    public class GridColumnAnimation
    {
        public void HandleAnimation(ColumnDefinition column, GridLength to, double seconds)
        {
            GridLengthAnimator.Animate(column, ColumnDefinition.WidthProperty, to, seconds);
        }
    }

    /// <summary>Animates the height of a grid row to a new length.</summary>
    public class GridRowAnimation
    {
        public void HandleAnimation(RowDefinition row, GridLength to, double seconds)
        {
            GridLengthAnimator.Animate(row, RowDefinition.HeightProperty, to, seconds);
        }
    }

    internal static class GridLengthAnimator
    {
        private static readonly Dictionary<DependencyObject, DispatcherTimer> s_Running = new Dictionary<DependencyObject, DispatcherTimer>();

        /// <summary>Steps the length as a local value, so a splitter can still change it afterwards.
        /// Lengths of different unit types can't be blended and are set at once.</summary>
        internal static void Animate(DependencyObject target, DependencyProperty property, GridLength to, double seconds)
        {
            DispatcherTimer running;
            if (s_Running.TryGetValue(target, out running))
            {
                running.Stop();
                s_Running.Remove(target);
            }
            GridLength from = (GridLength)target.GetValue(property);
            if (from.GridUnitType != to.GridUnitType || seconds <= 0)
            {
                target.SetValue(property, to);
                return;
            }
            Stopwatch watch = Stopwatch.StartNew();
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(15) };
            timer.Tick += (s, e) =>
            {
                double p = Math.Min(1.0, watch.Elapsed.TotalSeconds / seconds);
                target.SetValue(property, new GridLength(from.Value + (to.Value - from.Value) * p, to.GridUnitType));
                if (p >= 1.0)
                {
                    timer.Stop();
                    s_Running.Remove(target);
                }
            };
            s_Running[target] = timer;
            timer.Start();
        }
    }
}
