/*
 * Declares what the main window offers to the rest of the program: named settings saved and loaded
 * as strings, ints, 64-bit ints and a nullable bool, with each Load call taking a default. It also
 * covers file-type checks on a Peru Uri, help, resources, file-list callbacks, wallpaper export,
 * progress display and a command call that takes a UInt64 command with six int values. Beside it,
 * the getBindingFromCommand delegate maps a MainCommands value to a WPF Binding.
 */
using System;
using Peru;
using System.Windows;
using System.Windows.Controls;
using Photooptimizer.Interop.classes;
using Photooptimizer.Controls;
using Photooptimizer.classes;
using System.Windows.Data;
using Uri = Peru.Uri;

namespace Photooptimizer
{
    public interface IMainWindow
    {
        void StoreString(string sName, string sValue);
        string LoadString(string sName, string sDefault);
        void StoreInt(string sName, int nValue);
        /// <summary>
        /// Takes a bool? value, so a three-state value such as CheckBox.IsChecked can be passed
        /// without conversion.
        /// </summary>
        void StoreBool(string sName, Nullable<bool> bValue);
        int LoadInt(string sName, int nDefault);
        Int64 LoadInt64(string sName, Int64 nDefault);
        void StoreInt64(string sName, Int64 nValue);
        void StoreSystemString(string sName, string sValue);
        string LoadSystemString(string sName, string sDefault);
        string GetSupportedFileExtensionsLoad();
        string GetSupportedFileExtensionsSave(string sDefaultextension);
        void ShowHelp(string sHelpTopic);
        void onSpecialPlacesSelectionChanged(Uri selctedUri);
        void onFileListViewFillCompleted(int nItemCount);
        void onStartFileListBoxProgressIndicator();
        object loadResource(string sResourceName);
        bool GuessCanHandleFile(Uri uri);
        bool GuessWindowsCanPrintFile(Uri uri);
        void SetFileListItemScaleValue(double fValue);
        bool ExportImageAsWallpaper(int nMode);
        int HandleDoCommand6iEndlessProgress(UInt64 nCommand, int nParamCount, int nValue1, int nValue2, int nValue3, int nValue4, int nValue5, int nValue6);
        void ShowDialogProgress(bool bProgressVisible, bool bDarkenEffect);
    }
    public delegate Binding getBindingFromCommand(MainCommands command);

}
