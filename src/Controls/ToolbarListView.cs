/*
 * Turns a ListView into a toolbar list whose items can be reordered by drag and drop inside the
 * same list, and onto which command entries can be dropped from elsewhere. A left press records
 * the candidate item and start point; OnPreviewMouseMove starts the real drag once the pointer
 * passes the system drag threshold. During the drag, OnDragEnter and OnDragOver mark the hovered
 * item and move a preview adorner. OnDrop then either moves the entry in the bound collection or
 * raises a command-drop event. The drag fields are shared across these handlers, and EndDragMode
 * resets all of them on button-up or when the drag is abandoned.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Photooptimizer.classes;
using Photooptimizer.classes.utils;

namespace Photooptimizer.Controls
{
    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(ToolbarListViewItem))]
    public class ToolbarListView : ListView
    {
        // An own format type that is used to reorder items in the list
        private static readonly string REORDER_FORMAT_MARKER = "ToolbarListView.Reorder";

        // routed events
        public static readonly RoutedEvent OnCommandDropEvent = EventManager.RegisterRoutedEvent("OnCommandDrop", RoutingStrategy.Bubble, typeof(CommandDropHandler), typeof(ToolbarListView));
        /// <summary>
        /// Both routed events bubble, so a parent element can handle reorders and command drops for
        /// several lists.
        /// </summary>
        public static readonly RoutedEvent OnReorderDropEvent = EventManager.RegisterRoutedEvent("OnReorderDrop", RoutingStrategy.Bubble, typeof(ReorderDropHandler), typeof(ToolbarListView));

        // dependency properties
        public static readonly DependencyProperty AllowReorderProperty = DependencyProperty.Register("AllowReorder", typeof(bool), typeof(ToolbarListView), new PropertyMetadata(false, OnAllowReorderPropertyChanged));
        /// <summary>
        /// The change callbacks for AllowReorder and AllowCommandDrop route values set by XAML or
        /// binding through the CLR setters. Those setters also raise the base AllowDrop flag.
        /// </summary>
        public static readonly DependencyProperty AllowCommandDropProperty = DependencyProperty.Register("AllowCommandDrop", typeof(bool), typeof(ToolbarListView), new PropertyMetadata(false, OnAllowCommandDropPropertyChanged));
        /// <summary>
        /// When true, a picture of the dragged item follows the pointer during a reorder.
        /// </summary>
        public static readonly DependencyProperty DisplayAdornerOnReorderProperty = DependencyProperty.Register("DisplayAdornerOnReorder", typeof(bool), typeof(ToolbarListView), new UIPropertyMetadata(true));
        public static readonly DependencyProperty AdornerStyleProperty = DependencyProperty.Register("AdornerStyle", typeof(Style), typeof(ToolbarListView), new PropertyMetadata(null, OnAdornerStylePropertyChanged));
        /// <summary>
        /// The delete and add flags gate the OnItemDelete and OnItemAdd events. They are checked
        /// when a button click arrives, not when the container is created.
        /// </summary>
        public static readonly DependencyProperty AllowDeleteToolsProperty = DependencyProperty.Register("AllowDeleteTools", typeof(bool), typeof(ToolbarListView), new UIPropertyMetadata(true));
        public static readonly DependencyProperty AllowAddToolsProperty = DependencyProperty.Register("AllowAddTools", typeof(bool), typeof(ToolbarListView), new UIPropertyMetadata(true));
        /// <summary>
        /// Carries the command of the entry dropped from another drag source, taken from the
        /// dropped object's MainCommand.
        /// </summary>
        public class CommandDropRoutedEventArgs : RoutedEventArgs
        {
            public CommandDropRoutedEventArgs(RoutedEvent routedEvent, MainCommands command)
                : base(routedEvent)
            {
                this.MainCommand = command;
            }
            public CommandDropRoutedEventArgs(RoutedEvent routedEvent, object source, MainCommands command)
                : base(routedEvent, source)
            {
                this.MainCommand = command;
            }
            public MainCommands MainCommand
            {
                get;
                set;
            }
        }
        /// <summary>
        /// Carries no extra data. It is raised after the bound collection has already been
        /// reordered, so handlers read the new order from the list itself.
        /// </summary>
        public class ReorderDropRoutedEventArgs : RoutedEventArgs
        {
            public ReorderDropRoutedEventArgs(RoutedEvent routedEvent)
                : base(routedEvent)
            {
            }
            public ReorderDropRoutedEventArgs(RoutedEvent routedEvent, object source)
                : base(routedEvent, source)
            {
            }
        }

        public delegate void CommandDropHandler(object sender, CommandDropRoutedEventArgs e);
        public delegate void ReorderDropHandler(object sender, ReorderDropRoutedEventArgs e);
        /// <summary>
        /// These delegates receive the clicked container itself rather than its data item.
        /// </summary>
        public delegate void ItemDeleteHandler(ToolbarListViewItem item);
        public delegate void ItemAddHandler(ToolbarListViewItem item);
        public event CommandDropHandler OnCommandDrop
        {
            add { this.AddHandler(OnCommandDropEvent, value); }
            remove { this.RemoveHandler(OnCommandDropEvent, value); }
        }
        public event ReorderDropHandler OnReorderDrop
        {
            add { this.AddHandler(OnReorderDropEvent, value); }
            remove { this.RemoveHandler(OnReorderDropEvent, value); }
        }
        /// <summary>
        /// Plain CLR events, raised by the static click handlers only when the owning list's
        /// matching Allow flag is true.
        /// </summary>
        public event ItemDeleteHandler OnItemDelete;
        public event ItemAddHandler OnItemAdd;

        protected bool IsInDesignMode = false;
        /// <summary>
        /// Non-null from a left press on an item until EndDragMode runs. Being non-null means a
        /// reorder drag may start on the next mouse move.
        /// </summary>
        private ToolbarListViewItem m_draggedItem = null;
        /// <summary>
        /// Holds -1 until the drag actually begins. UpdateHoveredItemOnDragMode compares against
        /// this index to choose the Before or After indicator.
        /// </summary>
        private int m_draggedItemIndex = -1;
        /// <summary>
        /// The item currently showing drag feedback, kept so its marking can be cleared when the
        /// pointer moves to another item.
        /// </summary>
        private ToolbarListViewItem m_dragHoveredItem = null;
        private Point dragStartPoint;
        /// <summary>
        /// Looked up once and cached on the first drag that shows an adorner.
        /// </summary>
        private AdornerLayer adornerLayer = null;
        private DropPreviewAdorner overlayElement = null;

        public ToolbarListView()
        {
            // Controls the adorner lookup and drag code do not depend on this flag.
            IsInDesignMode = DesignerProperties.GetIsInDesignMode(this);
            // With recycling, containers are reused for different data items. The click handlers
            // attached in GetContainerForItemOverride stay on the container across reuse.
            VirtualizingPanel.SetVirtualizationMode(this, VirtualizationMode.Recycling);

            // A control's default Background is null, and a null background is not hit-testable.
            // Switching to Transparent lets drag events and hit tests register over empty parts of
            // the list.
            if (this.Background == (Brush)Control.BackgroundProperty.GetMetadata(this).DefaultValue) 
            { 
                this.Background = Brushes.Transparent; 
            }

            // set TreeViewItem template
            if (this.ItemContainerStyle == null)
            {
                // The default container template only presents the content, so items render with
                // no ListViewItem chrome.
                Style containerStyle = new Style();
                ControlTemplate controlTemplate = new ControlTemplate(typeof(ToolbarListViewItem));
                controlTemplate.VisualTree = new FrameworkElementFactory(typeof(ContentPresenter));
                Setter setter = new Setter(ItemsControl.TemplateProperty, controlTemplate);
                containerStyle.Setters.Add(setter);
                this.ItemContainerStyle = containerStyle;
            }

            // reset drag and drop variables
            this.m_draggedItem = null;
            this.m_draggedItemIndex = -1;
            this.m_dragHoveredItem = null;

            // Both flags still hold their false defaults at this point. Drop is therefore enabled
            // later by their setters or by the AllowDrop property.
            this.AllowDrop = this.AllowReorder || this.AllowCommandDrop;
        }

        /// <summary>
        /// Every generated container gets the delete and add click handlers. Because the handlers
        /// are static, one subscription serves any owning list.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            ToolbarListViewItem item = new ToolbarListViewItem();
            item.OnDeleteClicked += new ToolbarListViewItem.ItemButtonClickedHandler(Item_OnDeleteClicked);
            item.OnAddClicked += new ToolbarListViewItem.ItemButtonClickedHandler(Item_OnAddClicked);
            return item;
        }
        /// <summary>
        /// Data items that are already ToolbarListViewItem instances are used directly instead of
        /// being wrapped.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is ToolbarListViewItem);
        }

        /// <summary>
        /// The handler finds the owning list by walking up from the clicked container. A container
        /// that is no longer inside a ToolbarListView produces no event.
        /// </summary>
        private static void Item_OnDeleteClicked(ToolbarListViewItem item)
        {
            if (item == null)
                return;
            var parentListView = Utils.FindAnchestor<ToolbarListView>(item);
            if (parentListView == null || !parentListView.AllowDeleteTools)
                return;
            if (parentListView.OnItemDelete != null)
                parentListView.OnItemDelete(item);
        }
        private static void Item_OnAddClicked(ToolbarListViewItem item)
        {
            if (item == null)
                return;
            var parentListView = Utils.FindAnchestor<ToolbarListView>(item);
            if (parentListView == null || !parentListView.AllowAddTools)
                return;
            if (parentListView.OnItemAdd != null)
                parentListView.OnItemAdd(item);
        }

        /// <summary>
        /// Assigning through the CLR setter from the change callback does not loop: SetValue with
        /// an unchanged value raises no further change notification.
        /// </summary>
        protected static void OnAllowReorderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ToolbarListView)d).AllowReorder = (bool)e.NewValue;
        }
        [Description("Gets or sets a value that indicates whether list items can be reordered by Drap&Drop or not."), Category("Behavior")]
        public bool AllowReorder
        {
            get { return (bool)GetValue(ToolbarListView.AllowReorderProperty); }
            set 
            { 
                this.SetValue(ToolbarListView.AllowReorderProperty, value);
                // Only turns base AllowDrop on. Setting this property to false leaves base
                // AllowDrop unchanged.
                base.AllowDrop = base.AllowDrop || value;
            }
        }
        public static void OnAllowCommandDropPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ToolbarListView)d).AllowCommandDrop = (bool)e.NewValue;
        }
        [Description("Gets or sets a value that indicates whether files or folders can be dropped to the list (OnFileDrop events are fired) or not."), Category("Behavior")]
        public bool AllowCommandDrop
        {
            get { return (bool)GetValue(ToolbarListView.AllowCommandDropProperty); }
            set 
            { 
                this.SetValue(ToolbarListView.AllowCommandDropProperty, value);
                base.AllowDrop = base.AllowDrop || value;
            }
        }
        [Description("Gets or sets a value that indicates whether the currently dragged list item is displayed near the mouse pointer while reordering or not."), Category("Behavior")]
        public bool DisplayAdornerOnReorder
        {
            get { return (bool)GetValue(ToolbarListView.DisplayAdornerOnReorderProperty); }
            set { this.SetValue(ToolbarListView.DisplayAdornerOnReorderProperty, value); }
        }
        protected static void OnAdornerStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ToolbarListView)d).AdornerStyle = (Style)e.NewValue;
        }
        [Description("Gets or sets the style of the DropPreviewAdorner."), Category("Behavior")]
        public Style AdornerStyle
        {
            get { return (Style)GetValue(ToolbarListView.AdornerStyleProperty); }
            set 
            { 
                // The adorner exists only while a drag is running, so a style set mid-drag applies
                // at once. Otherwise it applies when AddAdornerLayer creates the next adorner.
                this.SetValue(ToolbarListView.AdornerStyleProperty, value);

                // set style of adorner if it is defined yet
                if (this.overlayElement != null)
                    this.overlayElement.Style = value;
            }
        }

        /// <summary>
        /// Hides the base property so that reading it reports true whenever either reorder or
        /// command drop is allowed. Writing false cannot disable drop while one of those flags is
        /// set.
        /// </summary>
        public new bool AllowDrop
        {
            get { return base.AllowDrop || this.AllowReorder || this.AllowCommandDrop; }
            set { base.AllowDrop = value || this.AllowReorder || this.AllowCommandDrop; }
        }

        [Description("Gets or sets a value that indicates whether a list item displays a delete button and throws an delete event or not."), Category("Behavior")]
        public bool AllowDeleteTools
        {
            get { return (bool)GetValue(ToolbarListView.AllowDeleteToolsProperty); }
            set { this.SetValue(ToolbarListView.AllowDeleteToolsProperty, value); }
        }
        [Description("Gets or sets a value that indicates whether a list item displays a add button and throws an add event or not."), Category("Behavior")]
        public bool AllowAddTools
        {
            get { return (bool)GetValue(ToolbarListView.AllowAddToolsProperty); }
            set { this.SetValue(ToolbarListView.AllowAddToolsProperty, value); }
        }

        /// <summary>
        /// A drag candidate is recorded only when reordering is allowed and no Shift or Ctrl key is
        /// held. Modified clicks end any drag state instead of starting one.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // store drag-start-point if allowed
            if (this.AllowReorder 
                && !(Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                this.dragStartPoint = e.GetPosition(this);
                // Walks up from the element that was actually clicked to its item container. A
                // press on empty space leaves the field null, so no drag starts.
                this.m_draggedItem = Utils.FindAnchestor<ToolbarListViewItem>((DependencyObject)e.OriginalSource);
            }
            else
            {
                this.EndDragMode();
            }

            // The preview override forwards to the base bubbling-event handler, not to the base
            // preview handler.
            base.OnMouseLeftButtonDown(e);
        }
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            // check if we are in drag-and-drop mode
            if (this.m_draggedItem != null)
            {
                // hovered item cannot be dragged if the left mouse button is pressed
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    // The button was released outside this control's mouse-up handling, so the
                    // pending drag is dropped.
                    this.EndDragMode();
                }
                else
                {
                    // check if drag operation was started yet
                    Point ptCurrent = e.GetPosition(this);
                    Vector diff = dragStartPoint - ptCurrent;
                    // The drag starts only once the pointer moves more than the system minimum
                    // drag distance on either axis. For example, with a 4-pixel minimum, a 3-pixel
                    // wobble does not start a drag but a 5-pixel horizontal move does.
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        // create the adorner layer
                        AddAdornerLayer(ptCurrent);

                        // query the index of the currently dragged item
                        if (this.m_draggedItem != null)
                        {
                            this.m_draggedItem.IsBeingDragged = true;
                            // The index is read when the drag starts, not at the press, and stays
                            // fixed for the whole drag operation.
                            this.m_draggedItemIndex = GetIndexOfItem(this.m_draggedItem);
                        }

                        // begin drag-drop operation
                        var data = new DataObject(ToolbarListView.REORDER_FORMAT_MARKER, this.m_draggedItem);
                        // DoDragDrop blocks in its own message loop until the drop finishes or is
                        // cancelled. OnDrop therefore runs before this call returns.
                        DragDrop.DoDragDrop(this, data, DragDropEffects.Move);

                        // event was handled
                        e.Handled = true;

                        // force mouse up event
                        this.CaptureMouse();
                    }
                }
            }
            base.OnPreviewMouseMove(e);
        }
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            this.EndDragMode();
            base.OnPreviewMouseLeftButtonUp(e);
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            // Reorder data only gets hover feedback when this list allows reordering. Otherwise
            // the effect is set to None so the source shows a no-drop cursor.
            if (e.Data.GetDataPresent(ToolbarListView.REORDER_FORMAT_MARKER))
            {
                e.Handled = true;
                if (this.AllowReorder)
                {
                    this.UpdateHoveredItemOnDragMode(e.GetPosition(this));
                    this.UpdateAdornerPosition(e.GetPosition(this));
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            else if (e.Data.GetDataPresent("pos_listBoxItem_drag"))
            {
                e.Handled = true;
                if (!this.AllowCommandDrop)
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            else
            {
                // Other data formats fall through to the default ListView drag handling.
                base.OnDragEnter(e);
            }
        }

        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(ToolbarListView.REORDER_FORMAT_MARKER) && this.m_draggedItem != null)
            {
                double verticalPos = e.GetPosition(this).Y;
                // The auto-scroll band is 10% of the dragged item's height at each edge. For
                // example, with a 40-pixel item and a 300-pixel-high list, a pointer at Y below 4
                // scrolls up one line and Y above 296 scrolls down.
                double dragMargin = this.m_draggedItem.ActualHeight * 0.1;

                if (verticalPos < dragMargin)   // Top of visible list? 
                {
                    // The scroll bar commands are executed with the dragged item as target, so
                    // they route up to the list's ScrollViewer.
                    ScrollBar.LineUpCommand.Execute(null, this.m_draggedItem); //Scroll up. 
                }
                else if (verticalPos > this.ActualHeight - dragMargin)  //Bottom of visible list? 
                {
                    ScrollBar.LineDownCommand.Execute(null, this.m_draggedItem);     //Scroll down.  
                }
            }

            base.OnPreviewDragOver(e);
        }


        /// <summary>
        /// Mirrors OnDragEnter, so the hover marking and adorner follow the pointer throughout the
        /// drag.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(ToolbarListView.REORDER_FORMAT_MARKER))
            {
                e.Handled = true;
                if (this.AllowReorder)
                {
                    this.UpdateHoveredItemOnDragMode(e.GetPosition(this));
                    this.UpdateAdornerPosition(e.GetPosition(this));
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            else if (e.Data.GetDataPresent("pos_listBoxItem_drag"))
            {
                e.Handled = true;
                if (!this.AllowCommandDrop)
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            else
            {
                base.OnDragOver(e);
            }
        }
        protected override void OnDrop(DragEventArgs e)
        {
            // Reorder drops are handled only when reordering is allowed and the data carries a
            // container.
            if (this.AllowReorder && e.Data.GetDataPresent(ToolbarListView.REORDER_FORMAT_MARKER))
            {
                ToolbarListViewItem droppedDataObject = e.Data.GetData(ToolbarListView.REORDER_FORMAT_MARKER) as ToolbarListViewItem;
                if (droppedDataObject == null)
                    return;
                // The target search passes the flag so that, for nested containers, the container
                // found is the list item rather than an inner one.
                ToolbarListViewItem target = GetItemAtPosition(e.GetPosition(this), true);
                // Items dragged in from a different ToolbarListView are ignored, so one list's
                // indices are never applied to another list's collection.
                if (this != Utils.FindAnchestor<ToolbarListView>(droppedDataObject))
                    return;
                int removedIdx = GetIndexOfItem(droppedDataObject);
                int targetIdx = GetIndexOfItem(target);

                // A drop on blank space finds no item and moves the entry to the end. For example,
                // with 5 items, dropping item 1 below the last one gives targetIdx 4 and Move(1,
                // 4). An empty list aborts.
                if (targetIdx < 0)
                {
                    targetIdx = this.Items.Count - 1;

                    if (targetIdx < 0)
                        return;
                }
                if (removedIdx != targetIdx)
                {
                    // The move is invoked through reflection on whatever type ItemsSource has, by
                    // the method name Move with two index arguments. The list therefore reorders
                    // its bound collection, not the Items view.
                    this.ItemsSource.GetType().GetMethod("Move").Invoke(this.ItemsSource, new Object[] { removedIdx, targetIdx });
                    // Raised only when the index actually changed, so dropping an item onto itself
                    // produces no event.
                    this.RaiseEvent(new ReorderDropRoutedEventArgs(ToolbarListView.OnReorderDropEvent));
                }
            }
            else if (e.Data.GetDataPresent("pos_listBoxItem_drag"))
            {
                e.Handled = true;
                if (!this.AllowCommandDrop)
                    return;
                // The dropped object must be the listBoxItem type. Anything else is ignored
                // silently.
                listBoxItem dataItem = e.Data.GetData("pos_listBoxItem_drag") as listBoxItem;
                if (dataItem == null)
                    return;
                this.RaiseEvent(new CommandDropRoutedEventArgs(ToolbarListView.OnCommandDropEvent, dataItem.MainCommand));
            }
            base.OnDrop(e);
        }

        #region Drap'n'Drop
        /// <summary>
        /// The parameter is the pointer position inside the list when the drag threshold was
        /// crossed, and it becomes the adorner's initial offset.
        /// </summary>
        protected void AddAdornerLayer(Point dragStartPoint)
        {
            // check if adorner is allowed
            if (!this.DisplayAdornerOnReorder || this.m_draggedItem == null)
                return;

            // create the adorner
            this.overlayElement = new DropPreviewAdorner(this, this.m_draggedItem, dragStartPoint);
            // Returns without creating an adorner when previews are disabled or no item is being
            // dragged.
            if (this.overlayElement == null)
                return;

            // customize adorner
            this.overlayElement.Style = this.AdornerStyle;

            // try to find adorner layer in control's VisualTree
            if (this.adornerLayer == null)
                this.adornerLayer = AdornerLayer.GetAdornerLayer(this);

            // add adorner to layer
            if (this.adornerLayer != null)
                this.adornerLayer.Add(this.overlayElement);
        }
        /// <summary>
        /// Offsets are in list coordinates, so the preview's top-left corner stays at the pointer.
        /// </summary>
        protected void UpdateAdornerPosition(Point currentPositionInListView)
        {
            // check if adorner is allowed
            if (this.overlayElement == null)
                return;

            this.overlayElement.LeftOffset = currentPositionInListView.X;
            this.overlayElement.TopOffset = currentPositionInListView.Y;
        }

        #region Void UpdateHoveredItemOnDragMode(Point posInsideListView)
        /// <summary>
        /// Does nothing while the pointer stays over the same item, so feedback is only updated
        /// when the hovered item changes. The new item is marked before the old one is cleared.
        /// </summary>
        private void UpdateHoveredItemOnDragMode(Point posInsideListView)
        {
            ToolbarListViewItem hoveredItem = this.GetItemAtPosition(posInsideListView);
            if (hoveredItem == this.m_dragHoveredItem)
                return;

            // add visual feedback to new item
            if (hoveredItem != null)
            {
                // mark item as target in drag-and-drop mode
                if (!hoveredItem.IsUnderDragCursor)
                {
                    hoveredItem.IsUnderDragCursor = true;
                }

                // check if hovered item is not dragged item  
                if (hoveredItem != this.m_draggedItem)
                {
                    // display a position indicator to the user
                    int hoveredIndex = this.GetIndexOfItem(hoveredItem);
                    ToolbarListViewItem.ItemDropPositions dropPosition = ToolbarListViewItem.ItemDropPositions.None;
                    // Before is chosen when the hovered item lies above the dragged one, and After
                    // when it lies below. For example, with the dragged item at index 3, hovering
                    // index 1 gives Before and hovering index 5 gives After. A missing index on
                    // either side leaves None.
                    if (this.m_draggedItemIndex >= 0 && hoveredIndex >= 0)
                    {
                        if (hoveredIndex < this.m_draggedItemIndex)
                        {
                            dropPosition = ToolbarListViewItem.ItemDropPositions.Before;
                        }
                        else if (hoveredIndex > this.m_draggedItemIndex)
                        {
                            dropPosition = ToolbarListViewItem.ItemDropPositions.After;
                        }
                    }

                    if (dropPosition != hoveredItem.ItemDropPosition)
                    {
                        hoveredItem.ItemDropPosition = dropPosition;
                    }
                }
            }

            // remove visual feedback from old item
            if (this.m_dragHoveredItem != null && this.m_dragHoveredItem.IsUnderDragCursor)
            {
                this.m_dragHoveredItem.IsUnderDragCursor = false;
                this.m_dragHoveredItem.ItemDropPosition = ToolbarListViewItem.ItemDropPositions.None;
            }

            this.m_dragHoveredItem = hoveredItem;
        }
        #endregion

        #region void EndDragMode()
        /// <summary>
        /// Safe to call repeatedly: every step checks for null before acting and ends with all drag
        /// fields reset.
        /// </summary>
        private void EndDragMode()
        {
            // release mouse capture
            if (this.IsMouseCaptured)
            {
                this.ReleaseMouseCapture();
            }

            // remove adorner if it is defined yet
            if (this.overlayElement != null && this.adornerLayer != null)
                this.adornerLayer.Remove(this.overlayElement);
            // The field is cleared even without an adorner layer, so a later AdornerStyle change
            // does not touch a stale adorner.
            this.overlayElement = null;

            // stop dragging     
            if (this.m_draggedItem != null)
            {
                this.m_draggedItem.IsBeingDragged = false;
            }
            this.m_draggedItem = null;
            this.m_draggedItemIndex = -1;

            // remove visual feedback form target
            if (this.m_dragHoveredItem != null)
            {
                this.m_dragHoveredItem.IsUnderDragCursor = false;
                this.m_dragHoveredItem.ItemDropPosition = ToolbarListViewItem.ItemDropPositions.None;
            }
            this.m_dragHoveredItem = null;
        }
        #endregion

        public int GetIndexOfItem(ToolbarListViewItem item)
        {
            if (item == null)
                return -1;

            // ItemFromContainer returns DependencyProperty.UnsetValue for an element that is not
            // one of this list's containers, hence the check for both null and UnsetValue.
            object dataItem = this.ItemContainerGenerator.ItemFromContainer(item);
            if (dataItem == null || dataItem == DependencyProperty.UnsetValue)
            {
                // the item may be nested inside another list item container
                ToolbarListViewItem containerItem = Utils.FindAnchestor<ToolbarListViewItem>(VisualTreeHelper.GetParent(item), true);
                if (containerItem != null)
                    dataItem = this.ItemContainerGenerator.ItemFromContainer(containerItem);
            }

            if (dataItem == null || dataItem == DependencyProperty.UnsetValue)
                return -1;

            // The index is taken from Items, the list's view, so it matches what the user sees.
            return this.Items.IndexOf(dataItem);
        }

        public ToolbarListViewItem GetItemAtPosition(Point point, bool bReturnTopMost = false)
        {
            // The point is first hit-tested as list-relative. If nothing is hit, it is treated as
            // a screen point and converted into list coordinates.
            UIElement hitElement = this.InputHitTest(point) as UIElement;
            if (hitElement == null)
                hitElement = this.InputHitTest(this.PointFromScreen(point)) as UIElement;
            if (hitElement == null)
                return null;

            return Utils.FindAnchestor<ToolbarListViewItem>(hitElement, bReturnTopMost);
        }
        #endregion

        #region protected class DropPreviewAdorner extends Adorner
        /// <summary>
        /// Shows a live picture of the dragged item that is moved by a render transform rather than
        /// by re-layout.
        /// </summary>
        protected class DropPreviewAdorner : Adorner
        {
            private UIElement m_Child;
            private Point m_TopLeftOffset = new Point(0.0, 0.0);

            public DropPreviewAdorner(UIElement adornedElement, ToolbarListViewItem previewedItem, Point initialPosition)
                : base(adornedElement)
            {
                // create style and content of adorner
                Rectangle overlayElement = new Rectangle();
                // A VisualBrush keeps drawing the current look of the item, and the rectangle
                // matches the item's rendered size.
                overlayElement.Fill = new VisualBrush(previewedItem);
                overlayElement.Width = previewedItem.RenderSize.Width;
                overlayElement.Height = previewedItem.RenderSize.Height;
                // Without this, the preview could take hit tests meant for the items beneath the
                // pointer.
                overlayElement.IsHitTestVisible = false;
                this.m_Child = overlayElement;
                this.m_TopLeftOffset = initialPosition;
            }

            #region Adorner Layoust and Rendering
            protected override Size MeasureOverride(Size constraint)
            {
                this.m_Child.Measure(constraint);
                return this.m_Child.DesiredSize;
            }
            protected override Size ArrangeOverride(Size finalSize)
            {
                this.m_Child.Arrange(new Rect(finalSize));
                return finalSize;
            }
            /// <summary>
            /// The adorner has exactly one visual child, so the index is ignored.
            /// </summary>
            protected override Visual GetVisualChild(int index)
            {
                return this.m_Child;
            }
            protected override int VisualChildrenCount
            {
                get { return 1; }
            }
            #endregion

            #region Position Adorner
            public double LeftOffset
            {
                get { return this.m_TopLeftOffset.X; }
                set
                {
                    this.m_TopLeftOffset.X = value;
                    this.UpdatePosition();
                }
            }
            public double TopOffset
            {
                get { return this.m_TopLeftOffset.Y; }
                set
                {
                    this.m_TopLeftOffset.Y = value;
                    this.UpdatePosition();
                }
            }
            /// <summary>
            /// Asking the adorner layer to update makes it request GetDesiredTransform again, which
            /// applies the new offsets.
            /// </summary>
            private void UpdatePosition()
            {
                AdornerLayer adornerLayer = this.Parent as AdornerLayer;
                if (adornerLayer != null)
                {
                    adornerLayer.Update(this.AdornedElement);
                }
            }
            /// <summary>
            /// The offset translation is appended after the layer's own transform, so offsets are
            /// measured from the adorned list's top-left corner.
            /// </summary>
            public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
            {
                GeneralTransformGroup result = new GeneralTransformGroup();
                result.Children.Add(base.GetDesiredTransform(transform));
                result.Children.Add(new TranslateTransform(this.LeftOffset, this.TopOffset));
                return result;
            }            
            #endregion
        }
        #endregion
    }
}
