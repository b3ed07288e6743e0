/*
 * Describes one pictures-per-page layout as a total count with its row and column counts. ToString
 * returns only the count, so a list of these displays as plain numbers.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using Common;

namespace Photooptimizer.printing.classes
{
    class PicturesPerPage
    {
        public PicturesPerPage(int count, int row, int col)
        {
            Count = count;
            RowCount = row;
            ColCount = col;
        }

        public int Count
        {
            get;
            set;
        }

        public int RowCount
        {
            get;
            set;
        }

        public int ColCount
        {
            get;
            set;
        }

        public override string ToString()
        {
            return Count.ToString();
        }
    }
}
