/*
 * Shows a text button for one MainCommands value. Assigning MainCommand sets a translated caption
 * and binds IsEnabled to the main window's binding for that command. It then picks a style, and a
 * click sends the command to MainWindow.Instance.HandleMainCommands. Both the Yellow and
 * MainCommand setters call InitButtonStyle, so the style stays right whichever of them is set
 * last. Exceptions while applying a command are logged and leave the caption empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Photooptimizer.classes;

namespace Photooptimizer.Controls
{
    /// <summary>
    /// Interaction logic for menuItemText.xaml
    /// </summary>
    public partial class menuItemText : UserControl
    {
        private MainCommands m_MainCommand;
        private Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Selects which style table InitButtonStyle uses.
        /// </summary>
        private bool m_bYellow;

        public bool Yellow
        {
            get
            {
                return m_bYellow;
            }
            set
            {
                m_bYellow = value;
                InitButtonStyle();
            }
        }
        public MainCommands MainCommand {
            get
            {
                return m_MainCommand;
            }
            set
            {
                m_MainCommand = value;

                // MainCommands.none only clears the caption; it sets no binding and keeps the
                // current style.
                if (m_MainCommand != MainCommands.none)
                {
                    try
                    {
                        this.button.Content = Globals.GetMenuTranslationObject(this.m_MainCommand, this.button, Button.ContentProperty);
                        if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                        {
                            // The binding is skipped in the designer, so the designer never
                            // touches MainWindow.Instance.
                            this.SetBinding(UserControl.IsEnabledProperty, MainWindow.Instance.getBindingFromCommand(m_MainCommand));
                        }
                        InitButtonStyle();
                    }
                    catch (Exception e)
                    {
                        // A failure in translation, binding or style lookup is logged and not
                        // rethrown. The caption is blanked, but any binding already set stays.
                        log.Exception(e);
                        this.button.Content = "";
                    }
            
                }
                else
                {
                    this.button.Content = "";
                }
            }
        }

        /// <summary>
        /// Chooses the button style from m_bYellow and the command.
        /// </summary>
        private void InitButtonStyle()
        {

            if (this.m_bYellow)
            {
                // With Yellow set, only autooptimize changes style; any other command keeps its
                // previous style.
                if (this.m_MainCommand == MainCommands.autooptimize)
                    this.button.Style = FindResource("OptimizeButtonStyle") as Style;
            }
            else
            {
                switch (this.m_MainCommand)
                {
                    // autom, automat, selectall and unselect get the small dark grey style; every
                    // other command falls to the apply style.
                    case MainCommands.autom:
                    case MainCommands.automat:
                    case MainCommands.selectall:
                    case MainCommands.unselect:
                        this.button.Style = FindResource("DarkGreyButtonStyleSmall") as Style;
                        break;
                    default:
                        this.button.Style = FindResource("ApplyButtonStyle") as Style;
                        break;
                }
            }
        }

        private void button_Click(object sender, EventArgs e)
        {
            MainWindow.Instance.HandleMainCommands(this.MainCommand,false);

        }

        public menuItemText()
        {

            InitializeComponent();
            // InitButtonStyle runs once here, before any command is set, so the button starts out
            // with the apply style.
            m_bYellow = false;
            InitButtonStyle();

        }


    }
}
