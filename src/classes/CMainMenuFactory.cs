/*
 * Fills a WPF Menu from a fixed command list plus entries the Ash_Inet native component supplies
 * at runtime. Each item carries its MainCommands value in Tag. Its enabled state is bound through
 * MenuItemData, and a click reaches MainWindow.HandleMainCommands. Native entries map onto
 * MainCommands through a prefix, so they use the same click and enabling path as built-in
 * commands. Init must be given the target menu; it clears the menu's items first, so calling it
 * again rebuilds the menu.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ash_Lang2.Interop;
using Photooptimizer.Interop.classes;

namespace Photooptimizer.classes
{
    /// <summary>
    /// Builds the main menu in a fixed top-level order: File, Basics, View, Settings, an optional
    /// MyPelmerel menu, and Help.
    /// </summary>
    public class CMainMenuFactory
    {
        private readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        private Menu m_Menu;
        /// <summary>
        /// Supplies the IsEnabled binding for each command, built-in or native.
        /// </summary>
        private MenuItemData m_MenuItemData;

        public CMainMenuFactory(MenuItemData menuItemData)
        {
            m_MenuItemData = menuItemData;
        }

        /// <summary>
        /// BeginInit and EndInit bracket the whole rebuild. Items.Clear makes repeated calls
        /// replace the menu rather than append to it.
        /// </summary>
        public void Init(Menu mainMenu)
        {
            PoApp.AppFeatures features = PoApp.Instance.Features;

            m_Menu = mainMenu;
            m_Menu.BeginInit();
            m_Menu.Items.Clear();

            MenuItem fileMenuItem = new MenuItem();
            fileMenuItem.Header = Lang._to("Photooptimizer.CMainWindow.MenuFile", "File", fileMenuItem, HeaderedItemsControl.HeaderProperty);
            m_Menu.Items.Add(fileMenuItem);
            addSubItem(fileMenuItem, MainCommands.openfolder);
            addSubItem(fileMenuItem, MainCommands.openfile);
            addSeparator(fileMenuItem);

            addSubItem(fileMenuItem, MainCommands.store);
            addSubItem(fileMenuItem, MainCommands.saveas);
            addSeparator(fileMenuItem);

            addSubItem(fileMenuItem, MainCommands.delete);
            addSeparator(fileMenuItem);

            addSubItem(fileMenuItem, MainCommands.nextfile);
            addSubItem(fileMenuItem, MainCommands.prevfile);
            addSeparator(fileMenuItem);

            // The export submenu appears only when one of these feature flags is set.
            // Save-compress inside it also needs the extended export dialog or the lock flag.
            if (features.bAllowOnlyPOPro26CommandsInToolbar || features.bAllowOnlyPO11CommandsInToolbar || features.bLockNon2022Commands)
            {
                MenuItem exportMenuItem = addSubItem(fileMenuItem, MainCommands.mn_export);
                addSubItem(exportMenuItem, MainCommands.email);
                addSubItem(exportMenuItem, MainCommands.ashwebupload);
                addSubItem(exportMenuItem, MainCommands.wallpaper);
                if (features.bExtendedExportDialog || features.bLockNon2022Commands)
                    addSubItem(exportMenuItem, MainCommands.savecompress);

                addSeparator(fileMenuItem);
            }

            addSubItem(fileMenuItem, MainCommands.print);
            addSeparator(fileMenuItem);

            addSubItem(fileMenuItem, MainCommands.deleteallbackups);
            addSeparator(fileMenuItem);
            
            addSubItem(fileMenuItem, MainCommands.exitprogram);

            MenuItem editMenuItem = new MenuItem();
            String editMenu = Lang._("Photooptimizer.CMainWindow.MenuEdit", "Edit");
            editMenuItem.Header = Lang._to("Photooptimizer.CMainWindow.MenuBasics", "Basics", editMenuItem, HeaderedItemsControl.HeaderProperty);
            m_Menu.Items.Add(editMenuItem);
            addSubItem(editMenuItem, MainCommands.undo);
            addSubItem(editMenuItem, MainCommands.undo_all);
            addSeparator(editMenuItem);

            MenuItem autofunctionsMenuItem = addSubItem(editMenuItem, MainCommands.autofunctions);
            addSubItem(autofunctionsMenuItem, MainCommands.autooptimize);
            addSeparator(autofunctionsMenuItem);
            addSubItem(autofunctionsMenuItem, MainCommands.autonormalize);
            addSubItem(autofunctionsMenuItem, MainCommands.autogamma);
            addSubItem(autofunctionsMenuItem, MainCommands.autolevel);
            addSubItem(autofunctionsMenuItem, MainCommands.autodespeckle);
            addSubItem(autofunctionsMenuItem, MainCommands.autocontrast);
            addSubItem(autofunctionsMenuItem, MainCommands.autosharpen);
            addSubItem(autofunctionsMenuItem, MainCommands.autoreducenoise);

            MenuItem viewMenuItem = new MenuItem();
            viewMenuItem.Header = Lang._to("Photooptimizer.CMainWindow.MenuView", "View", viewMenuItem, HeaderedItemsControl.HeaderProperty);
            m_Menu.Items.Add(viewMenuItem);
            addSubItem(viewMenuItem, MainCommands.refresh);
            addSubItem(viewMenuItem, MainCommands.window);
            addSubItem(viewMenuItem, MainCommands.fullscreen);
            addSeparator(viewMenuItem);
            addSubItem(viewMenuItem, MainCommands.zoom_plus);
            addSubItem(viewMenuItem, MainCommands.zoom_minus);
            addSubItem(viewMenuItem, MainCommands.zoom_fit);
            addSeparator(viewMenuItem);
            addSubItem(viewMenuItem, MainCommands.vm_original);
            addSubItem(viewMenuItem, MainCommands.vm_modified);
            addSubItem(viewMenuItem, MainCommands.vm_horizontal);
            addSubItem(viewMenuItem, MainCommands.vm_vertical);

            MenuItem settingsMenuItem = new MenuItem();
            settingsMenuItem.Header = Lang._to("Photooptimizer.CMainWindow.MenuSettings", "Settings", settingsMenuItem, HeaderedItemsControl.HeaderProperty);
            m_Menu.Items.Add(settingsMenuItem);
            addSubItem(settingsMenuItem, MainCommands.settings);
            // The effects-folder entry appears only when LUT files are enabled.
            if (features.bEnableLutFiles)
                addSubItem(settingsMenuItem, MainCommands.effectsfolder);
            addSubItem(settingsMenuItem, MainCommands.language);

            // The separator is added only when native toolbar entries exist, so Settings gets no
            // trailing separator otherwise. The loop asks the native side for the count on every
            // pass.
            if (Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.AINET_MENU_TOOLBAR) > 0)
            {
                addSeparator(settingsMenuItem);
                for (int i = 0; i < Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.AINET_MENU_TOOLBAR); i++)
                {
                    // Each entry is fetched by index as an id, a caption pointer and an icon
                    // pointer, then handed on for building.
                    Ash_Inet.Ash_Inet2.AinetMenuID nId = Ash_Inet.Ash_Inet2.ainet_GetMenuItemsID(Ash_Inet.Ash_Inet2.AinetMenuType.AINET_MENU_TOOLBAR, i);
                    System.IntPtr pCaption = Ash_Inet.Ash_Inet2.ainet_GetMenuItemsText(Ash_Inet.Ash_Inet2.AinetMenuType.AINET_MENU_TOOLBAR, i);
                    System.IntPtr pImagePNG = Ash_Inet.Ash_Inet2.ainet_GetMenuItemsImagePNG(Ash_Inet.Ash_Inet2.AinetMenuType.AINET_MENU_TOOLBAR, i);
                    addAshInetMenuItem(settingsMenuItem, nId, pCaption, pImagePNG);
                }
            }
            // The MyPelmerel top-level menu is created only when the online-services component
            // supplies entries for it.
            if (Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.AINET_MENU_MYPELMEREL) > 0)
            {
                MenuItem myPelmerelMenuItem = new MenuItem();
                myPelmerelMenuItem.Header = Lang._to("Photooptimizer.CMainWindow.MenuMyPelmerel", "MyPelmerel", myPelmerelMenuItem, HeaderedItemsControl.HeaderProperty);
                m_Menu.Items.Add(myPelmerelMenuItem);

                for (int i = 0; i < Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.AINET_MENU_MYPELMEREL); i++)
                {
                    Ash_Inet.Ash_Inet2.AinetMenuID nId = Ash_Inet.Ash_Inet2.ainet_GetMenuItemsID(Ash_Inet.Ash_Inet2.AinetMenuType.AINET_MENU_MYPELMEREL, i);
                    System.IntPtr pCaption = Ash_Inet.Ash_Inet2.ainet_GetMenuItemsText(Ash_Inet.Ash_Inet2.AinetMenuType.AINET_MENU_MYPELMEREL, i);
                    System.IntPtr pImagePNG = Ash_Inet.Ash_Inet2.ainet_GetMenuItemsImagePNG(Ash_Inet.Ash_Inet2.AinetMenuType.AINET_MENU_MYPELMEREL, i);
                    addAshInetMenuItem(myPelmerelMenuItem, nId, pCaption, pImagePNG);
                }
            }

            MenuItem helpMenuItem = new MenuItem();
            helpMenuItem.Header = Lang._to("Photooptimizer.CMainWindow.MenuHelp", "Help", helpMenuItem, HeaderedItemsControl.HeaderProperty);
            m_Menu.Items.Add(helpMenuItem);
            addSubItem(helpMenuItem, MainCommands.helpcontents);
            addSeparator(helpMenuItem);
            // Native help entries sit between the separator after the help contents entry and the
            // About entry.
            if (Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.AINET_MENU_HELP) > 0)
            {
                for (int i = 0; i < Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.AINET_MENU_HELP); i++)
                {
                    Ash_Inet.Ash_Inet2.AinetMenuID nId = Ash_Inet.Ash_Inet2.ainet_GetMenuItemsID(Ash_Inet.Ash_Inet2.AinetMenuType.AINET_MENU_HELP, i);
                    System.IntPtr pCaption = Ash_Inet.Ash_Inet2.ainet_GetMenuItemsText(Ash_Inet.Ash_Inet2.AinetMenuType.AINET_MENU_HELP, i);
                    System.IntPtr pImagePNG = Ash_Inet.Ash_Inet2.ainet_GetMenuItemsImagePNG(Ash_Inet.Ash_Inet2.AinetMenuType.AINET_MENU_HELP, i);
                    addAshInetMenuItem(helpMenuItem, nId, pCaption, pImagePNG);
                }
            }
            addSubItem(helpMenuItem, MainCommands.helpabout);

            m_Menu.EndInit();
        }

        /// <summary>
        /// An AID_UNKNOWN id becomes a separator. Any other id becomes a command whose value is the
        /// native id plus Globals.ainetprefix. Any exception is logged and the entry is skipped.
        /// </summary>
        private void addAshInetMenuItem(MenuItem parent, Ash_Inet.Ash_Inet2.AinetMenuID nId, System.IntPtr pCaption, System.IntPtr IconPath)
        {
            if (nId == Ash_Inet.Ash_Inet2.AinetMenuID.AID_UNKNOWN)
            {
                addSeparator(parent);
                return;
            }
            try
            {
                // The caption is copied into a managed string before the native memory is freed,
                // since reading it after the free would not be valid.
                String caption = System.Runtime.InteropServices.Marshal.PtrToStringUni(pCaption);
                Ash_Inet.Ash_Inet2.ainet_FreeWideString(pCaption);

                MainCommands commandId = (MainCommands)((ulong)(int)nId + Globals.ainetprefix);
                MenuItem menuItem = new MenuItem();
                menuItem.Header = caption;
                menuItem.Tag = commandId;
                menuItem.Click += new RoutedEventHandler(MenuControl_Click);
                menuItem.SetBinding(UIElement.IsEnabledProperty, m_MenuItemData.getBindingFromCommand(commandId));
                // PtrToStringUni gives null for a zero pointer, and then no icon is set. Otherwise
                // the text is taken as an absolute URI.
                String strIcon = System.Runtime.InteropServices.Marshal.PtrToStringUni(IconPath);
                Ash_Inet.Ash_Inet2.ainet_FreeWideString(IconPath);
                if (strIcon != null)
                {
                    BitmapImage icon = new BitmapImage();
                    icon.BeginInit();
                    icon.UriSource = new Uri(strIcon, UriKind.Absolute);
                    icon.EndInit();

                    Image img = new System.Windows.Controls.Image();
                    img.Source = icon;
                    menuItem.Icon = img;
                }
                parent.Items.Add(menuItem);
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
        }

        /// <summary>
        /// Applies the window's SeparatorStyle resource when it is found, and otherwise keeps the
        /// default look.
        /// </summary>
        private void addSeparator(MenuItem parent)
        {
            Separator separator = new Separator();
            Style sStyle = (Style)MainWindow.Instance.loadResource("SeparatorStyle");
            if (sStyle != null)
                separator.Style = sStyle;
            parent.Items.Add(separator);
        }

        /// <summary>
        /// Returns the new item so callers can nest submenus such as export and auto functions. The
        /// icon path comes from the enum name: MainCommands.openfile gives
        /// "/Resources/menu_openfile_16.png" as a relative URI.
        /// </summary>
        private MenuItem addSubItem(MenuItem parent, MainCommands command)
        {
            MenuItem itemNew;

            itemNew = new MenuItem();
            itemNew.Header = Globals.GetMenuTranslationObject(command, itemNew, HeaderedItemsControl.HeaderProperty);
            itemNew.Tag = command;
            itemNew.Click += new RoutedEventHandler(MenuControl_Click);
            itemNew.SetBinding(UIElement.IsEnabledProperty, m_MenuItemData.getBindingFromCommand(command));
            

            String sIconPath = "/Resources/menu_" + command.ToString() + "_16.png";
            itemNew.Icon = new Image()
            {
                Source = new BitmapImage(new Uri(sIconPath, UriKind.Relative)),
                Stretch = Stretch.Uniform,
                Width = 16
            };
            parent.Items.Add(itemNew);
            return itemNew;
        }

        private void MenuControl_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;

            // Click bubbles: a parent item sees its entries' clicks and runs only its own.
            if (item == null || e.OriginalSource != item)
                return;

            // Both item builders store a MainCommands value in Tag, so the cast holds for every
            // item this class creates.
            MainCommands command = (MainCommands)item.Tag;

            MainWindow.Instance.HandleMainCommands(command, false);
        }
    }
}
