/*
 * Serves as the binding source for menu and command enable states. getBindingFromCommand maps a
 * command to a Binding whose path names one boolean property of this object, and UpdateEnable
 * recomputes those booleans from the current selection and raises PropertyChanged for each derived
 * one, so bound menu items refresh together. Init must run first to set the constant flags, since
 * the properties raise no notifications of their own. GetStartScreenVisibilityBinding exposes
 * FileNotAvailable for the start screen.
 */
using System.ComponentModel; // for INotifyPropertyChanged
using System.Windows.Data;

namespace Photooptimizer.classes
{
    public class MenuItemData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Sets values without notification, so bindings created afterwards read them directly;
        /// Disabled and Enabled are not changed again in this class, and FileNotAvailable stays
        /// true until UpdateEnable runs.
        /// </summary>
        public void Init()
        {
            this.Disabled = false;
            this.Enabled = true;
            this.FileNotAvailable = true;
        }

        private void notifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Binds to FileNotAvailable, which is true when no valid file is selected, for example
        /// when the only selected image is invalid.
        /// </summary>
        public System.Windows.Data.Binding GetStartScreenVisibilityBinding()
        {
            System.Windows.Data.Binding binding;
            binding = new System.Windows.Data.Binding("FileNotAvailable");
            binding.Source = this;
            return binding;
        }

        /// <summary>
        /// Returns null after logging for commands that match no case; the binding paths are plain
        /// strings and must match a property name here exactly.
        /// </summary>
        public System.Windows.Data.Binding getBindingFromCommand(MainCommands command)
        {
            System.Windows.Data.Binding binding = null;
            
            //ainetcommands => Enabled/disabled
            if (((ulong)command & Globals.ainetprefix) == Globals.ainetprefix)
            {
                // Reached when every bit of the prefix mask is set in the command value; such
                // commands are bound to Enabled before the switch runs, so none of its cases apply
                // to them.
                binding = new System.Windows.Data.Binding("Enabled");
            }

            else switch (command)
            {
                // allways disabled
                case MainCommands.usertoolsnone:
                    // Bound to Disabled, which Init sets to false and which nothing here changes.
                    binding = new System.Windows.Data.Binding("Disabled");
                    break;

                // allways enabled
                case MainCommands.mn_filter_lutfiles:
                case MainCommands.openfolder:
                case MainCommands.openfile:
                case MainCommands.language:
                case MainCommands.effectsfolder:
                case MainCommands.usertoolsedit:
                case MainCommands.clear_list:
                case MainCommands.remove_file:
                case MainCommands.helpcontents:
                case MainCommands.settings:
                case MainCommands.deleteallbackups:
                case MainCommands.refresh:
                case MainCommands.exitprogram:
                case MainCommands.about:
                case MainCommands.hp:
                case MainCommands.contact:
                case MainCommands.oldversion:
                case MainCommands.mainscreen_set_mode:
                case MainCommands.mainscreen_set_modeagent:
                case MainCommands.mainscreen_set_modeagentplus:
                case MainCommands.mainscreen_set_modeaiphoto:
                case MainCommands.mx_remove:
                    binding = new System.Windows.Data.Binding("Enabled");
                    break;

                //enabled while the window mode is active
                case MainCommands.fullscreen:
                    // Fullscreen is offered only while window mode is on, and Window only in
                    // fullscreen, through the two complementary flags UpdateEnable sets.
                    binding = new System.Windows.Data.Binding("WindowEnabled");
                    break;

                //enabled while the fullscreen mode is active
                case MainCommands.window:
                    binding = new System.Windows.Data.Binding("FullscreenEnabled");
                    break;

                //enabled if at least one file is available
                case MainCommands.optimizeall:
                case MainCommands.selectall:
                case MainCommands.unselect:
                case MainCommands.arrangevertical:
                case MainCommands.arrangehorizontal:
                    // True as soon as the list holds one file, selected or not.
                    binding = new System.Windows.Data.Binding("AtLeastOneFileAvailable");
                    break;

                //enabled if a single file is selected and more are available
                case MainCommands.filter_undo:
                case MainCommands.nextfile:
                case MainCommands.prevfile:
                    binding = new System.Windows.Data.Binding("SingleFileSelectedMoreAvailable");
                    break;

                //enabled if one or more files are selected
                case MainCommands.autooptimize:
                case MainCommands.autofunctions:
                case MainCommands.autolevel:
                case MainCommands.autonormalize:
                case MainCommands.autogamma:
                case MainCommands.autocontrast:
                case MainCommands.autosharpen:
                case MainCommands.autoreducenoise:
                case MainCommands.autodespeckle:
                case MainCommands.ashwebupload:
                case MainCommands.print:
                case MainCommands.email:
                case MainCommands.rotate_r:
                case MainCommands.rotate_l:
                case MainCommands.filter_replicated:
                case MainCommands.invert:
                case MainCommands.sepia:
                case MainCommands.greyscale:
                case MainCommands.mirror_h:
                case MainCommands.mirror_v:
                case MainCommands.filter_pelmerel:
                case MainCommands.filter_user:
                case MainCommands.mix_color:
                case MainCommands.mix_rotate_mirror:
                case MainCommands.mn_export:
                case MainCommands.delete:
                case MainCommands.photobooth_action:
                case MainCommands.photobooth_effect:
                    // True for one valid selection or for any selection of two or more.
                    binding = new System.Windows.Data.Binding("OneOrMoreFilesSelected");
                    break;

                //enabled if a single file is selected
                case MainCommands.saveas:
                case MainCommands.rotate:
                case MainCommands.shade:
                case MainCommands.solarize:
                case MainCommands.emboss:
                case MainCommands.charcoal:
                case MainCommands.oilpaint:
                case MainCommands.swirl:
                case MainCommands.thresholdadaptive:
                case MainCommands.wave:
                case MainCommands.addnoise:
                case MainCommands.implode:
                case MainCommands.blur:
                case MainCommands.shear:
                case MainCommands.bright_contr:
                case MainCommands.hue_sat_light:
                case MainCommands.gamma:
                case MainCommands.resize:
                case MainCommands.cut:
                case MainCommands.mix_noise:
                case MainCommands.bl_smooth:
                case MainCommands.bl_sharp:
                case MainCommands.bl_free:
                case MainCommands.image_overlay:
                case MainCommands.blueshift:
                case MainCommands.red_eye:
                case MainCommands.image_frame:
                case MainCommands.text:
                case MainCommands.watermark:
                case MainCommands.vm_sphere:
                case MainCommands.vm_cubic:
                case MainCommands.vm_cube:
                case MainCommands.vm_vertical:
                case MainCommands.vm_horizontal:
                case MainCommands.vm_original:
                case MainCommands.vm_modified:
                case MainCommands.zoom_plus:
                case MainCommands.zoom_minus:
                case MainCommands.zoom_fit:
                case MainCommands.wallpaper:
                case MainCommands.savecompress:
                case MainCommands.image_age:
                case MainCommands.alignhorizont:
                case MainCommands.perspective:
                case MainCommands.color_correction:
                case MainCommands.light_curves:
                case MainCommands.sharpen:
                case MainCommands.sharpenadaptive:
                case MainCommands.bluradaptive:
                case MainCommands.blurmotion:
                case MainCommands.median:
                case MainCommands.sketch:
                case MainCommands.posterize:
                case MainCommands.spread:
                case MainCommands.threshold:
                case MainCommands.bleaching_tooth:
                case MainCommands.clonearea:
                case MainCommands.removespot:
                    binding = new System.Windows.Data.Binding("SingleFileSelected");
                    break;

                // EnableStore needs a single valid selection with unsaved changes.
                case MainCommands.store:
                    binding = new System.Windows.Data.Binding("EnableStore");
                    break;
                
                // EnableUndo is true for a single valid selection with changes, or for any
                // multiple selection.
                case MainCommands.undo_all:
                case MainCommands.undo:
                    binding = new System.Windows.Data.Binding("EnableUndo");
                    break;
                default:
                    log.Error("unknown Maincommand detected: " + command.ToString());
                    break;
                    
            }

            // Source is set only when a path was chosen, so the null returned for unknown commands
            // stays null.
            if (binding != null)
            {
                binding.Source = this;
            }
            return binding;
        }

        /// <summary>
        /// Assignments run in this order because later flags read earlier ones:
        /// OneOrMoreFilesSelected reads SingleFileSelected, and FileNotAvailable reads
        /// OneOrMoreFilesSelected. Example: one valid image selected among 3 files, with unsaved
        /// changes but no changes gives SingleFileSelected, OneOrMoreFilesSelected,
        /// SingleFileSelectedMoreAvailable, AtLeastOneFileAvailable and EnableStore true, and
        /// EnableUndo and FileNotAvailable false.
        /// </summary>
        public void UpdateEnable(int nSelectedImageCount, int nFilesInListcount, bool bHasChanges, bool bHasUsavedChanges, bool bImageIsvalid, bool bWindowEnabled)
        {
            // An invalid image counts as no selection: one selected invalid image makes
            // SingleFileSelected and OneOrMoreFilesSelected false and FileNotAvailable true.
            SingleFileSelected = (nSelectedImageCount == 1) & bImageIsvalid;
            OneOrMoreFilesSelected = (nSelectedImageCount > 1) || (SingleFileSelected);
            FileNotAvailable = !OneOrMoreFilesSelected;
            // Unlike SingleFileSelected, this ignores image validity; with one selected file among
            // 2 it is true even when that image is invalid.
            SingleFileSelectedMoreAvailable = (nSelectedImageCount == 1) && (nFilesInListcount > 1);
            AtLeastOneFileAvailable = (nFilesInListcount > 0);
            EnableStore = SingleFileSelected & (bHasUsavedChanges);
            // & binds tighter than ||, so this reads as (single and changed) or more than one
            // selected; two selected files enable undo without any changes.
            EnableUndo = SingleFileSelected & bHasChanges || (nSelectedImageCount > 1);
            WindowEnabled = bWindowEnabled;
            // After an update exactly one of the window and fullscreen flags is true.
            FullscreenEnabled = !bWindowEnabled;

            // Values are set first and announced afterwards, so each handler already sees the full
            // new state; Disabled and Enabled are not announced here.
            notifyPropertyChanged("SingleFileSelected");
            notifyPropertyChanged("AtLeastOneFileAvailable");
            notifyPropertyChanged("OneOrMoreFilesSelected");
            notifyPropertyChanged("SingleFileSelectedMoreAvailable");
            notifyPropertyChanged("EnableStore");
            notifyPropertyChanged("EnableUndo");
            notifyPropertyChanged("FullscreenEnabled");
            notifyPropertyChanged("WindowEnabled");
            notifyPropertyChanged("FileNotAvailable");
        }

        /// <summary>
        /// These auto-properties raise no notification, so setting them outside UpdateEnable does
        /// not refresh bound items.
        /// </summary>
        public bool FullscreenEnabled { get; set; }

        public bool WindowEnabled { get; set; }
 
        public bool Disabled {get; set; }

        public bool Enabled { get; set; }
        
        public bool SingleFileSelected { get; set; }

        public bool SingleFileSelectedMoreAvailable { get; set; }

        public bool AtLeastOneFileAvailable { get; set; }

        public bool OneOrMoreFilesSelected { get; set; }

        public bool FileNotAvailable { get; set; }

        public bool EnableStore { get; set; }

        public bool EnableUndo { get; set; }

    }
 }
