/*
 * Tests the lookups that the tool panels use: slider labels for engine parameters, which effects
 * close the tool menu after Apply, help topics, hint texts, and the folders where LUT filters are
 * searched.
 */
using System;
using System.IO;
using Photooptimizer.classes;
using Photooptimizer.Interop.classes;
using Xunit;

namespace Photooptimizer.Tests
{
    public class ToolPanelTests
    {
        [Fact]
        public void SliderPanels_LabelTheEngineParametersAndCloseAfterOneShotEffects()
        {
            Assert.Equal("Brightness", Globals.TranslateLiveActionParam(LiveActionParameter.Constants.Brightness));
            Assert.Equal("Wave length", Globals.TranslateLiveActionParam(LiveActionParameter.Constants.WaveLength));
            Assert.Equal("x1", Globals.TranslateLiveActionParam(LiveActionParameter.Constants.X1VALUE));
            // An unknown parameter name gives the text "unknown", not an empty string.
            Assert.Equal("unknown", Globals.TranslateLiveActionParam("NoSuchParameter"));

            // after Apply, these close the tool menu; the others reopen the same tool
            Assert.True(Globals.IsCloseLiveAction(MainCommands.blur));
            Assert.True(Globals.IsCloseLiveAction(MainCommands.spread));
            Assert.False(Globals.IsCloseLiveAction(MainCommands.color_correction));
        }

        [Fact]
        public void ToolPanels_FindTheirHelpTopicAndHint()
        {
            Assert.Equal("pop_spread_module", Globals.MainCommandToHelpId(MainCommands.spread));
            Assert.Equal("pop_imagefilters_own", Globals.MainCommandToHelpId(MainCommands.filter_user));
            // A command without a help topic gives an empty string.
            Assert.Equal("", Globals.MainCommandToHelpId(MainCommands.rotate_l));

            Assert.StartsWith("Select a cursor radius and click", Globals.GetCommandDescription(MainCommands.removespot));
            Assert.StartsWith("First, select a cursor radius", Globals.GetCommandDescription(MainCommands.clonearea));
            // A command without a hint also gives an empty string.
            Assert.Equal("", Globals.GetCommandDescription(MainCommands.blur));
        }

        [Fact]
        public void LutFilters_LookInTheirStandardAndOwnFolders()
        {
            // The expected path turns every slash into a backslash, including those inside
            // BaseDirectory. The standard LUT folder therefore uses backslashes only and ends in
            // one.
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "effects/default/imageeffects/").Replace('/', '\\'),
                         Globals.GetDefaultLutFolder(MainCommands.filter_pelmerel));
            // Only the end is checked, because the start of the user's own folder depends on the
            // machine.
            Assert.EndsWith(@"\Pelmerel\LUT Files\", Globals.GetDefaultLutFolder(MainCommands.filter_user));

            // Forward slashes become backslashes and a trailing backslash is added; a path that
            // already ends in one does not get a second.
            Assert.Equal(@"C:\data\sub\", Globals.CorrectFolderName("C:/data/sub"));
            Assert.Equal(@"C:\data\", Globals.CorrectFolderName(@"C:\data\"));
        }
    }
}
