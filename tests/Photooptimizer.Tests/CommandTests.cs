/*
 * Checks three command lookups that need no window. The first is the batch filter, which sorts
 * each command into batched, run normally or dropped. The second is the menu enable state that
 * UpdateEnable derives from the selection and the picture state, together with its change
 * notifications. The third is the default texts that the command, main-menu and tool-menu lookups
 * return.
 */
using System.Collections.Generic;
using Photooptimizer.classes;
using Xunit;

namespace Photooptimizer.Tests
{
    public class CommandTests
    {
        [Fact]
        public void BatchFilter_BatchesImageCommandsRunsOthersNormallyAndDropsThoseWithoutTheBatchBit()
        {
            var batch = new CBatchProcessing();
            // Init gives 1 for a command that is batched, 0 for one that runs normally and -1 for
            // one that is dropped.
            Assert.Equal(1, batch.Init(MainCommands.rotate_l, ""));
            Assert.Equal(1, batch.Init(MainCommands.autooptimize, ""));
            Assert.Equal(1, batch.Init(MainCommands.undo_all, ""));
            Assert.Equal(0, batch.Init(MainCommands.undo, ""));
            Assert.Equal(0, batch.Init(MainCommands.print, ""));
            Assert.Equal(0, batch.Init(MainCommands.selectall, ""));
            Assert.Equal(0, batch.Init(MainCommands.effectsfolder, ""));
            Assert.Equal(0, batch.Init(MainCommands.arrangehorizontal, ""));
            Assert.Equal(0, batch.Init(MainCommands.arrangevertical, ""));
            // A raw id built from Globals.ainetprefix rather than a named member also runs
            // normally.
            Assert.Equal(0, batch.Init((MainCommands)(23 + Globals.ainetprefix), ""));
            Assert.Equal(-1, batch.Init(MainCommands.addnoise, ""));
            Assert.Equal(-1, batch.Init(MainCommands.cut, ""));
        }

        [Fact]
        public void MenuEnabling_FollowsTheSelectionAndTheImageState()
        {
            var data = new MenuItemData();
            var raised = new List<string>();
            // Every notified property name is collected, so the test can check that a notification
            // was raised without caring about the order.
            data.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // one valid picture of three, unchanged
            data.UpdateEnable(1, 3, false, false, true, true);
            Assert.True(data.SingleFileSelected && data.OneOrMoreFilesSelected && data.SingleFileSelectedMoreAvailable);
            Assert.False(data.EnableStore || data.EnableUndo || data.FileNotAvailable || data.FullscreenEnabled);
            // The notification only has to be among the raised names. FileNotAvailable itself
            // stays false here.
            Assert.Contains("FileNotAvailable", raised);

            // the only picture, edited and unsaved, in full screen
            data.UpdateEnable(1, 1, true, true, true, false);
            Assert.True(data.EnableStore && data.EnableUndo && data.FullscreenEnabled);
            // With one picture of one, SingleFileSelectedMoreAvailable turns false, so it needs a
            // second picture to be available.
            Assert.False(data.SingleFileSelectedMoreAvailable || data.WindowEnabled);

            // a picture that failed to load: nothing to edit, the start screen shows
            data.UpdateEnable(1, 2, true, true, false, true);
            // A selection count of 1 is not enough: a picture that failed to load clears every
            // single-file and edit flag.
            Assert.False(data.SingleFileSelected || data.OneOrMoreFilesSelected || data.EnableStore || data.EnableUndo);
            Assert.True(data.FileNotAvailable && data.SingleFileSelectedMoreAvailable);

            // several selected: batch commands and undo all, no single-picture tools
            data.UpdateEnable(2, 5, false, false, false, true);
            // EnableUndo is true for two selected pictures even though both change flags are
            // false, because undo all still applies to a multiple selection.
            Assert.True(data.OneOrMoreFilesSelected && data.EnableUndo && data.AtLeastOneFileAvailable);
            Assert.False(data.SingleFileSelected || data.FileNotAvailable);

            // With nothing loaded at all, FileNotAvailable turns true and AtLeastOneFileAvailable
            // false.
            data.UpdateEnable(0, 0, false, false, false, true);
            Assert.False(data.AtLeastOneFileAvailable);
            Assert.True(data.FileNotAvailable);
        }

        [Fact]
        public void CommandTexts_MenusToolMenusAndDialogsGetTheirDefaultTexts()
        {
            // toolbar editor and upgrade dialog
            Assert.Equal("Rotate left", Globals.GetCommandTranslation(MainCommands.rotate_l));
            Assert.Equal("Empty placeholder", Globals.GetCommandTranslation(MainCommands.usertoolsnone));
            // A command without a text gives an empty string, not null.
            Assert.Equal("", Globals.GetCommandTranslation(MainCommands.mix_noise));
            // main menu
            Assert.Equal("Add folder...", Globals.GetMenuTranslationObject(MainCommands.openfolder, null, null).ToString());
            // The main-menu lookup gives null for a command that has no menu text, so callers must
            // check for it before calling ToString.
            Assert.Null(Globals.GetMenuTranslationObject(MainCommands.usertoolsedit, null, null));
            // tool menu: its own texts, else the main menu's
            Assert.Equal("Remove Red Eyes", Globals.GetToolMenuTranslationObject(MainCommands.red_eye, null, null).ToString());
            // Save has no tool-menu text of its own, so the text comes from the main menu.
            Assert.Equal("Save", Globals.GetToolMenuTranslationObject(MainCommands.store, null, null).ToString());
            Assert.Null(Globals.GetToolMenuTranslationObject(MainCommands.none, null, null));
        }
    }
}
