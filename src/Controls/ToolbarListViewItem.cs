/*
 * A list-view container that keeps three pieces of drag-and-drop state and turns clicks on two
 * optional template buttons into events that pass along the container itself. The drag state is
 * held in dependency properties so the item style can trigger on it. The buttons are wired up in
 * OnApplyTemplate, so the events can fire only after a template with those parts has been applied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Photooptimizer.Controls
{
    /// <summary>
    /// Container of a ToolbarListView entry. Its drag state is held in dependency properties for style triggers; a
    /// template's "PART_DeleteButton" and "PART_AddButton" raise OnDeleteClicked and OnAddClicked.
    /// </summary>
    public class ToolbarListViewItem : ListViewItem
    {
        /// <summary>
        /// Where a dragged entry would land relative to this one; None, the default, means no drop
        /// marker.
        /// </summary>
        public enum ItemDropPositions { None, Before, After }

        /// <summary>
        /// Handlers receive the clicked container, so one handler attached to every entry can tell
        /// which entry was meant.
        /// </summary>
        public delegate void ItemButtonClickedHandler(ToolbarListViewItem item);
        public event ItemButtonClickedHandler OnDeleteClicked;
        public event ItemButtonClickedHandler OnAddClicked;

        public static readonly DependencyProperty IsBeingDraggedProperty = DependencyProperty.Register("IsBeingDragged", typeof(bool), typeof(ToolbarListViewItem), new PropertyMetadata(false));
        public static readonly DependencyProperty IsUnderDragCursorProperty = DependencyProperty.Register("IsUnderDragCursor", typeof(bool), typeof(ToolbarListViewItem), new PropertyMetadata(false));
        public static readonly DependencyProperty ItemDropPositionProperty = DependencyProperty.Register("ItemDropPosition", typeof(ItemDropPositions), typeof(ToolbarListViewItem), new PropertyMetadata(ItemDropPositions.None));

        public bool IsBeingDragged
        {
            get { return (bool)GetValue(IsBeingDraggedProperty); }
            set { SetValue(IsBeingDraggedProperty, value); }
        }

        public bool IsUnderDragCursor
        {
            get { return (bool)GetValue(IsUnderDragCursorProperty); }
            set { SetValue(IsUnderDragCursorProperty, value); }
        }

        public ItemDropPositions ItemDropPosition
        {
            get { return (ItemDropPositions)GetValue(ItemDropPositionProperty); }
            set { SetValue(ItemDropPositionProperty, value); }
        }

        /// <summary>
        /// Each part is looked up by name and skipped when it is absent or not a button. The event
        /// field is read at click time, so handlers subscribed after the template was applied are
        /// still called, and a click with no subscriber does nothing.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ButtonBase deleteButton = GetTemplateChild("PART_DeleteButton") as ButtonBase;
            if (deleteButton != null)
                deleteButton.Click += (s, e) => { if (OnDeleteClicked != null) OnDeleteClicked(this); };
            ButtonBase addButton = GetTemplateChild("PART_AddButton") as ButtonBase;
            if (addButton != null)
                addButton.Click += (s, e) => { if (OnAddClicked != null) OnAddClicked(this); };
        }
    }
}
