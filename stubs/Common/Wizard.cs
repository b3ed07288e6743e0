// Stands in for the outside library `Common`: its wizard framework (Common.Wizard, .Interfaces, .Delegates).
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Common.Wizard.Delegates
{
    public delegate void HelpClickHandler(object sender, string helpTopic);

    public delegate void AbortClickHandler(object sender, Common.IWizardPage currentPage);
}

namespace Common.Wizard.Interfaces
{
    public interface IWizard
    {
        event RoutedEventHandler FinishClick;
        event Common.Wizard.Delegates.AbortClickHandler AbortClick;
        Common.IWizardPage CurrentPage { get; }
        void NextPage();
        void ShowNavigationControl(bool animate);
        void HideNavigationControl(bool animate);
    }
}

namespace Common.Wizard
{
    using Common.Wizard.Delegates;
    using Common.Wizard.Interfaces;

    /// <summary>Tags a bool property of a page whose value enables or disables a navigation button.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class PageButtonEnableOverride : Attribute
    {
        public enum PageButtonTypeEnum { Next, NEXT = Next, Cancel }

        public PageButtonEnableOverride(PageButtonTypeEnum button)
        {
            Button = button;
        }

        public PageButtonTypeEnum Button { get; }
    }

    /// <summary>Tags a string property of a page whose value is the caption of a navigation button.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class PageButtonCaptionOverride : Attribute
    {
        public enum PageButtonTypeEnum { Next }

        public PageButtonCaptionOverride(PageButtonTypeEnum button)
        {
        }
    }

    /// <summary>
    /// Shows the current page with the navigation control below it and moves between the pages:
    /// the page left is asked CanLeavePage and told OnLeave, the page shown is told OnEnter and OnEntered.
    /// Next on the last page raises FinishClick.
    /// </summary>
    public class DefaultWizard : UserControl, IWizard
    {
        private const string DefaultNextCaption = "Next";
        private const string DefaultFinishCaption = "Finish";
        private readonly ContentControl m_PageHost = new ContentControl();
        private readonly ContentControl m_NavigationHost = new ContentControl();
        private INavigationControl m_Navigation;
        private IWizardPage m_CurrentPage;
        private bool m_bEnterPending;
        private bool m_bNextCaptionChanged;

        public DefaultWizard()
        {
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(m_NavigationHost, Dock.Bottom);
            panel.Children.Add(m_NavigationHost);
            panel.Children.Add(m_PageHost);
            Content = panel;
            Loaded += (s, e) =>
            {
                if (m_bEnterPending)
                {
                    m_bEnterPending = false;
                    EnterPage(true);
                }
            };
        }

        /// <summary>Caption of the Next button on the last page (default "Finish").</summary>
        public string LastPageNextButtonCaption { get; set; }

        public event HelpClickHandler HelpClick;
        public event RoutedEventHandler FinishClick;
        public event AbortClickHandler AbortClick;

        public INavigationControl NavigationControl
        {
            get { return m_Navigation; }
            set
            {
                if (m_Navigation != null)
                {
                    m_Navigation.NextClick -= Navigation_NextClick;
                    m_Navigation.PrevClick -= Navigation_PrevClick;
                    m_Navigation.AbortClick -= Navigation_AbortClick;
                    m_Navigation.HelpClick -= Navigation_HelpClick;
                }
                m_Navigation = value;
                m_NavigationHost.Content = value;
                if (m_Navigation != null)
                {
                    m_Navigation.NextClick += Navigation_NextClick;
                    m_Navigation.PrevClick += Navigation_PrevClick;
                    m_Navigation.AbortClick += Navigation_AbortClick;
                    m_Navigation.HelpClick += Navigation_HelpClick;
                    if (m_CurrentPage != null)
                        ApplyButtons();
                }
            }
        }

        /// <summary>The page shown. Setting it shows that page as the first one; its OnEnter runs once the wizard is shown.</summary>
        public IWizardPage CurrentPage
        {
            get { return m_CurrentPage; }
            set
            {
                m_CurrentPage = value;
                m_PageHost.Content = value;
                if (value == null) return;
                if (IsLoaded)
                    EnterPage(true);
                else
                    m_bEnterPending = true;
            }
        }

        /// <summary>Goes to the next page, or raises FinishClick on the last one, if the page may be left.</summary>
        public void NextPage()
        {
            IWizardPage page = m_CurrentPage;
            if (page == null || !page.CanLeavePage(true)) return;
            page.OnLeave(true);
            if (page.Next == null)
            {
                FinishClick?.Invoke(this, new RoutedEventArgs());
                return;
            }
            m_CurrentPage = page.Next;
            m_PageHost.Content = m_CurrentPage;
            EnterPage(true);
        }

        /// <summary>Goes back to the previous page if there is one and the page may be left.</summary>
        private void PrevPage()
        {
            IWizardPage page = m_CurrentPage;
            if (page == null || page.Prev == null || !page.CanLeavePage(false)) return;
            page.OnLeave(false);
            m_CurrentPage = page.Prev;
            m_PageHost.Content = m_CurrentPage;
            EnterPage(false);
        }

        public void ShowNavigationControl(bool animate)
        {
            if (m_Navigation != null)
                m_Navigation.Visibility = Visibility.Visible;
        }

        public void HideNavigationControl(bool animate)
        {
            if (m_Navigation != null)
                m_Navigation.Visibility = Visibility.Collapsed;
        }

        private void EnterPage(bool nextPage)
        {
            IWizardPage page = m_CurrentPage;
            page.OnEnter(nextPage);
            ApplyButtons();
            page.OnEntered(nextPage);
        }

        /// <summary>Sets the navigation buttons for the current page: defaults, then the page's tagged properties.</summary>
        private void ApplyButtons()
        {
            IWizardPage page = m_CurrentPage;
            if (m_Navigation == null || page == null) return;
            bool bNext = true, bCancel = true;
            string nextCaption = page.Next == null ? LastPageNextButtonCaption ?? DefaultFinishCaption : null;
            foreach (PropertyInfo property in page.GetType().GetProperties())
            {
                foreach (PageButtonEnableOverride attr in property.GetCustomAttributes(typeof(PageButtonEnableOverride), true))
                {
                    bool bValue = (bool)property.GetValue(page, null);
                    if (attr.Button == PageButtonEnableOverride.PageButtonTypeEnum.Next)
                        bNext = bValue;
                    else
                        bCancel = bValue;
                }
                if (property.IsDefined(typeof(PageButtonCaptionOverride), true))
                    nextCaption = (string)property.GetValue(page, null);
            }
            m_Navigation.NextButtonEnabled = bNext;
            m_Navigation.PreviousButtonEnabled = page.Prev != null;
            m_Navigation.AbortButtonEnabled = bCancel;
            m_Navigation.HelpTopic = page.HelpTopic;
            if (nextCaption != null)
            {
                m_Navigation.NextButtonText = nextCaption;
                m_bNextCaptionChanged = true;
            }
            else if (m_bNextCaptionChanged)
            {
                m_Navigation.NextButtonText = DefaultNextCaption;
                m_bNextCaptionChanged = false;
            }
        }

        private void Navigation_NextClick(object sender, RoutedEventArgs e)
        {
            NextPage();
        }

        private void Navigation_PrevClick(object sender, RoutedEventArgs e)
        {
            PrevPage();
        }

        private void Navigation_AbortClick(object sender, RoutedEventArgs e)
        {
            AbortClick?.Invoke(this, m_CurrentPage);
        }

        private void Navigation_HelpClick(object sender, string helpTopic)
        {
            HelpClick?.Invoke(this, helpTopic);
        }
    }
}
