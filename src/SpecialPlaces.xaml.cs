/*
 * Lists entries in a grid whose rows each carry a uri, an icon object and a text, and reports the
 * uri of the selected row to the main window. Init builds the two columns and wires the selection
 * handler, so it must run before entries are shown. The interface methods then clear rows, add
 * rows and select a row by uri, and every one of them returns 0. Each row is a SpecialPlacesData
 * struct boxed into Grid.Items and cast back whenever it is read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Photooptimizer.Interop.classes;
using Photooptimizer.classes;
using Ash_Lang2.Interop;

namespace Photooptimizer
{
    /// <summary>
    /// Interaktionslogik für SpecialPlaces.xaml
    /// </summary>
    public partial class SpecialPlaces : UserControl, IPlacesListActionHandler
    {
        /// <summary>
        /// Row model stored in Grid.Items; because it is a struct, each read through SelectedItem
        /// or foreach yields a copy.
        /// </summary>
        private struct SpecialPlacesData
        {
            /// <summary>
            /// These are properties rather than fields because WPF bindings, such as the text
            /// column's binding to "text", resolve only properties.
            /// </summary>
            public string text { get; set; }
            public Peru.Uri itemUri { get; set; }
            public PO_ImageObject imageObject { get; set; }
        }        

        public SpecialPlaces()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each call adds both columns and subscribes SelectionChanged again, so this should run
        /// only once.
        /// </summary>
        public void Init()
        {
            // first create the columns
            DataGridTemplateColumn iconCol = (DataGridTemplateColumn)MainWindow.Instance.loadResource("IconGridTemplateColumn");
            DataGridTextColumn textCol = new DataGridTextColumn();

            Grid.SelectionMode = DataGridSelectionMode.Single;
            Grid.SelectionUnit = DataGridSelectionUnit.FullRow;
            Grid.CanUserAddRows = false;
            Grid.CanUserDeleteRows = false;
            Grid.CanUserReorderColumns = false;
            Grid.CanUserResizeColumns = true;
            Grid.CanUserResizeRows = false;
            Grid.CanUserSortColumns = false;
            Grid.HeadersVisibility = DataGridHeadersVisibility.None;
            Grid.SelectionChanged += SelectionChanged;

            columnCaption.Content = Lang._to("Photooptimizer.SpecialPlaces.SpecialPlaces", "Special places", columnCaption, ContentProperty);

            textCol.Binding = new System.Windows.Data.Binding("text");

            Grid.Columns.Add(iconCol);
            Grid.Columns.Add(textCol);
        }
        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataGrid grid = (sender as DataGrid);
            // Clearing the items or the selection also raises this event with nothing selected,
            // and that case is ignored rather than reported.
            if (grid.SelectedItem == null)
            {
                return;
            }

            // A selection made in code by SelectEntry raises this event too, so the main window is
            // told about it as well.
            SpecialPlacesData data = (SpecialPlacesData)grid.SelectedItem;
            ((IMainWindow)MainWindow.Instance).onSpecialPlacesSelectionChanged(data.itemUri);
        }
        /// <summary>
        /// Returns false when nothing is selected; otherwise the selected row's uri is compared
        /// through Equals.
        /// </summary>
        private bool IsSelectedFolderURI(Peru.Uri uri)
        {
            if (Grid.SelectedItem == null)
            {
                return false;
            }

            SpecialPlacesData data = (SpecialPlacesData)Grid.SelectedItem;
            return data.itemUri.Equals(uri);
        }
        //
        //  interface IPlacesListActionHandler basic implementation
        //
        public int RemoveAllEntries()
        {
            Grid.Items.Clear();
            return 0;
        }
        public int DoLayout()
        {
            return 0;
        }
        public int Invalidate()
        {
            this.InvalidateVisual();
            return 0;
        }
        public int AddEntry(Peru.Uri itemUri, PO_ImageObject Icon, string sText)
        {
            Grid.Items.Add(createData(itemUri, Icon, sText));
            return 0;
        }
        /// <summary>
        /// A null uri clears the selection. With nothing selected, the check below is false and the
        /// loop runs, selecting a row only if its uri Equals null.
        /// </summary>
        public int SelectEntry(Peru.Uri uri)
        {
            if (uri == null)
            {
                Grid.SelectedIndex = -1;
            }

            // An already selected matching row is left alone and no new selection is made.
            if (IsSelectedFolderURI(uri))
            {
                return 0;
            }

            // Compared by value, as IsSelectedFolderURI does, so an equal but distinct uri is found.
            foreach(SpecialPlacesData data in Grid.Items)
            {
                if(data.itemUri.Equals(uri))
                {
                    Grid.SelectedItem = data;
                    // The loop stops at the first match, so with duplicate uris the earliest row
                    // is selected.
                    break;
                }
            }

            return 0;
        }
        private SpecialPlacesData createData(Peru.Uri itemUri, PO_ImageObject Icon, string sText)
        {
            SpecialPlacesData specialPlacesItem = new SpecialPlacesData();
            specialPlacesItem.itemUri = itemUri;
            specialPlacesItem.imageObject = Icon;
            specialPlacesItem.text = sText;
            return specialPlacesItem;
        }
    }
}
