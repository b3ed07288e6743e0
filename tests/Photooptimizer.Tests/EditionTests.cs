/*
 * Tests the edition rules: which commands a locked edition refuses, which commands the toolbar
 * editor offers under each edition flag, and which default tools fill the quick-toolbar slots.
 * Every flag lives on the one shared PoApp.Instance.Features. Each test therefore saves the flags
 * it touches and restores them in a finally block, and parallel runs are turned off for the whole
 * assembly.
 */
using Photooptimizer.classes;
using Photooptimizer.Interop.classes;
using Xunit;

// The edition flags live in one shared PoApp.Instance; tests that set them must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Photooptimizer.Tests
{
    public class EditionTests
    {
        [Fact]
        public void UpgradePrompt_LockedEditionRefusesTheProCommandsUntilUnlocked()
        {
            // This is the shared instance, not a copy, so any flag left changed here would carry
            // over into later tests.
            var features = PoApp.Instance.Features;
            // menu names as the tool menu sends them, including those the lock list spells otherwise
            foreach (var locked in new[] { MainCommands.emboss, MainCommands.text, MainCommands.savecompress, MainCommands.optimizeall,
                                           MainCommands.bleaching_tooth, MainCommands.blurmotion, MainCommands.alignhorizont, MainCommands.sepia })
                Assert.False(Globals.isCommandAllowedFreeVersion(locked, features), locked.ToString());
            foreach (var free in new[] { MainCommands.rotate_l, MainCommands.autooptimize, MainCommands.removespot, MainCommands.spread, MainCommands.store })
                Assert.True(Globals.isCommandAllowedFreeVersion(free, features), free.ToString());

            // The flag is saved before it is changed; the finally block restores it even if an
            // assertion throws.
            bool wasLocked = features.bLockNon2022Commands;
            features.bLockNon2022Commands = false;
            try
            {
                Assert.True(Globals.isCommandAllowedFreeVersion(MainCommands.emboss, features));
                Assert.True(Globals.isCommandAllowedFreeVersion(MainCommands.savecompress, features));
            }
            finally { features.bLockNon2022Commands = wasLocked; }
        }

        [Fact]
        public void ToolbarEditor_OffersCommandsByTheFirstEditionFlagSet()
        {
            var f = PoApp.Instance.Features;
            bool pro26 = f.bAllowOnlyPOPro26CommandsInToolbar, po11 = f.bAllowOnlyPO11CommandsInToolbar,
                 free = f.bAllowOnlyFreeCommandsToolbar, xx = f.bAllowOnly20XXCommandsToolbar;
            try
            {
                // With all four flags false, the editor offers no command at all, not even rotate
                // left.
                f.bAllowOnlyPOPro26CommandsInToolbar = f.bAllowOnlyPO11CommandsInToolbar = f.bAllowOnlyFreeCommandsToolbar = f.bAllowOnly20XXCommandsToolbar = false;
                Assert.False(Globals.isCommandAllowedToolbarEditor(MainCommands.rotate_l, f));

                // The flags are checked in rank order: Pro26 ranks above PO11, PO11 above Free and
                // Free above 20XX. Setting Free while 20XX is still set flips both results, and
                // each later flag again overrides the ones set before it.
                f.bAllowOnly20XXCommandsToolbar = true;
                Assert.True(Globals.isCommandAllowedToolbarEditor(MainCommands.text, f));
                Assert.False(Globals.isCommandAllowedToolbarEditor(MainCommands.removespot, f));

                f.bAllowOnlyFreeCommandsToolbar = true;
                Assert.False(Globals.isCommandAllowedToolbarEditor(MainCommands.text, f));
                Assert.True(Globals.isCommandAllowedToolbarEditor(MainCommands.removespot, f));

                f.bAllowOnlyPO11CommandsInToolbar = true;
                Assert.True(Globals.isCommandAllowedToolbarEditor(MainCommands.text, f));
                Assert.False(Globals.isCommandAllowedToolbarEditor(MainCommands.savecompress, f));

                f.bAllowOnlyPOPro26CommandsInToolbar = true;
                Assert.True(Globals.isCommandAllowedToolbarEditor(MainCommands.savecompress, f));
            }
            finally
            {
                f.bAllowOnlyPOPro26CommandsInToolbar = pro26; f.bAllowOnlyPO11CommandsInToolbar = po11;
                f.bAllowOnlyFreeCommandsToolbar = free; f.bAllowOnly20XXCommandsToolbar = xx;
            }
        }

        [Fact]
        public void QuickToolbar_FillsItsSlotsWithTheDefaultToolsAndEmptiesStaleOnes()
        {
            var f = PoApp.Instance.Features;
            // as updateUserToolControl and the toolbar editor read a slot that has no stored value
            MainCommands Slot(int i) => Globals.GetValidMainCommand((long)Globals.GetDefaultUserTool(i, f));

            bool pro26 = f.bAllowOnlyPOPro26CommandsInToolbar, po11 = f.bAllowOnlyPO11CommandsInToolbar;
            try
            {
                f.bAllowOnlyPOPro26CommandsInToolbar = true;
                f.bAllowOnlyPO11CommandsInToolbar = false;
                // Under Pro26, slots 0 to 5 hold these six tools and slot 6 is empty.
                Assert.Equal(new[] { MainCommands.optimizeall, MainCommands.undo, MainCommands.undo_all, MainCommands.rotate_l, MainCommands.rotate_r, MainCommands.settings, MainCommands.usertoolsnone },
                             new[] { Slot(0), Slot(1), Slot(2), Slot(3), Slot(4), Slot(5), Slot(6) });

                f.bAllowOnlyPOPro26CommandsInToolbar = false;
                // Without Pro26 and PO11, slot 4 holds settings and slot 5 is empty. An index of
                // -1 gives an empty slot instead of throwing.
                Assert.Equal(new[] { MainCommands.usertoolsnone, MainCommands.undo, MainCommands.settings, MainCommands.usertoolsnone },
                             new[] { Slot(-1), Slot(0), Slot(4), Slot(5) });
            }
            finally { f.bAllowOnlyPOPro26CommandsInToolbar = pro26; f.bAllowOnlyPO11CommandsInToolbar = po11; }

            // a stored id that is no command (an old version's, or a prefix with no member) gives an empty slot
            Assert.Equal(MainCommands.usertoolsnone, Globals.GetValidMainCommand(0x7777));
            // The bare directCommandprefix value names no member, so it also gives an empty slot.
            Assert.Equal(MainCommands.usertoolsnone, Globals.GetValidMainCommand((long)Globals.directCommandprefix));
        }
    }
}
