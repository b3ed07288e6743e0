using Photooptimizer.classes;

namespace Photooptimizer.Controls
{
    /// <summary>
    /// An entry of the toolbar editor's lists: the command's icon and name.
    /// </summary>
    public class ToolbarItem : listBoxItem
    {
        public ToolbarItem(MainCommands command)
        {
            MainCommand = command;
        }
    }
}
