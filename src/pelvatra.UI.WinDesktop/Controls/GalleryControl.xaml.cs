/*
 * Shows a long, scrollable list of display items as a grid of fixed-size ModelControl tiles, while
 * creating only enough tiles to cover the viewport plus a few spare rows. The grid is given the
 * full height of all items so the scroll viewer scrolls normally, and each tile is placed
 * absolutely through its top and left margins. Scrolling recycles whole rows from one end of the
 * pool to the other and rebinds their DataContext by item index. A jump too far for one recycle
 * step repositions the whole pool. Collection changes rebind every tile in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using pelvatra.Core.ViewModels.DisplayItems;

namespace pelvatra.UI.WinDesktop.Controls
{
    /// <summary>
    /// Interaction logic for GalleryControl.xaml
    /// </summary>
    public partial class GalleryControl : UserControl
    {
        /// <summary>
        /// Every tile has this size. Rows are spaced by CONTROL_HEIGHT + MARGIN_Y, which is 280
        /// units.
        /// </summary>
        private const int CONTROL_WIDTH = 210;
        private const int CONTROL_HEIGHT = 270;
        private const int MARGIN_Y = 10;

        /// <summary>
        /// Horizontal gap between columns. CalculateControlsCountInRow sets it so that the last
        /// column ends exactly at the grid width.
        /// </summary>
        private double marginX = 0;

        private const int MIN_MARGIN_X = 20;
        /// <summary>
        /// Pool of tile rows in top-to-bottom screen order. The first node is the topmost row, and
        /// rows move between the ends instead of new tiles being created.
        /// </summary>
        private LinkedList<ModelControl[]> controls = new LinkedList<ModelControl[]>();
        private ObservableCollection<DataBundleDisplayItem> displayItems;
        /// <summary>
        /// Default is a zero Thickness. No code here reads the value.
        /// </summary>
        public static readonly DependencyProperty ContentMarginProperty =
            DependencyProperty.Register("ContentMargin", typeof(Thickness), typeof(GalleryControl),
            new FrameworkPropertyMetadata(new Thickness(0, 0, 0, 0)));

        public GalleryControl()
        {
            InitializeComponent();
            this.Loaded += (o, e) =>
            {
                // Setup runs once, and only when the viewport has a size, because the row count
                // comes from ViewportHeight. If the size is zero at Loaded, no setup happens here.
                if (displayItems != null || scrollViewer.ViewportHeight <= 0 || scrollViewer.ViewportWidth <= 0)
                {
                    return;
                }

                displayItems = this.DataContext as ObservableCollection<DataBundleDisplayItem>;
                if (displayItems != null)
                {
                    DisplayItems();
                }
                else
                {
                    // The DataContext may not be the collection yet, so the pool is built when it
                    // later changes to one.
                    this.DataContextChanged += (sender, args) =>
                    {
                        displayItems = this.DataContext as ObservableCollection<DataBundleDisplayItem>;
                        if (displayItems != null)
                        {
                            DisplayItems();
                        }
                    };
                }
            };
        }

        /// <summary>
        /// firstIndex is the item index of the top-left tile, and lastIndex is that of the
        /// bottom-right tile. Both move together as rows are recycled.
        /// </summary>
        private int rowsNumber;
        private int columnsNumber;
        private int firstIndex;
        private int lastIndex;

        private void DisplayItems()
        {
            // Four extra rows cover partial rows and scroll slack. For example, a viewport 600
            // high gives ceil(600 / 280) + 4 = 7 rows.
            rowsNumber = (int)Math.Ceiling(scrollViewer.ViewportHeight / ControlHeightWithMargin) + 4;
            CalculateControlsCountInRow(mainGrid.ActualWidth, out columnsNumber, out marginX);
            ChangeGridHeight();
            firstIndex = 0;
            for (int i = 0; i < rowsNumber; i++)
            {
                ModelControl[] row = new ModelControl[columnsNumber];
                for (int j = 0; j < columnsNumber; j++)
                {
                    // After both loops, lastIndex equals rowsNumber * columnsNumber - 1.
                    lastIndex = i * columnsNumber + j;
                    row[j] = new ModelControl();
                    row[j].Width = CONTROL_WIDTH;
                    row[j].Height = CONTROL_HEIGHT;
                    row[j].VerticalAlignment = VerticalAlignment.Top;
                    row[j].HorizontalAlignment = HorizontalAlignment.Left;
                    row[j].Margin = new Thickness(ControlWidthWithMargin * j, ControlHeightWithMargin * i, 0, 0);
                    // Tiles past the end of the collection stay in the pool but are collapsed,
                    // with a null DataContext.
                    row[j].Visibility = lastIndex < displayItems.Count ? Visibility.Visible : Visibility.Collapsed;
                    row[j].DataContext = GetItemByIndex(lastIndex);
                    mainGrid.Children.Add(row[j]);
                }
                controls.AddLast(row);
            }

            // The handler walks the pool, so it is subscribed only after the pool exists.
            displayItems.CollectionChanged += Items_CollectionChanged;
        }

        private void ChangeGridHeight()
        {
            if (displayItems.Count > 0 && columnsNumber > 0)
            {
                // The row count is rounded up. For example, 10 items in 4 columns give 9 / 4 + 1 =
                // 3 rows, so the height is 840.
                mainGrid.Height = ControlHeightWithMargin * ((displayItems.Count - 1) / columnsNumber + 1);
            }
            else
            {
                mainGrid.Height = 0;
            }
        }

        private DataBundleDisplayItem GetItemByIndex(int idx)
        {
            if (idx < 0 || idx >= displayItems.Count)
            {
                return null;
            }
            return displayItems[idx];
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The pool keeps its positions. Only visibility and bindings are refreshed, starting
            // from firstIndex, so a changed count also changes the scrollable height.
            ChangeGridHeight();
            int count = displayItems.Count;
            int idx = firstIndex;
            foreach (var row in controls)
            {
                foreach (var col in row)
                {
                    col.Visibility = idx < count ? Visibility.Visible : Visibility.Collapsed;
                    col.DataContext = GetItemByIndex(idx);
                    idx++;
                }
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (controls.Count == 0)
            {
                return;
            }
            if (e.VerticalChange > 0)
            {
                // The top row has scrolled fully above the viewport, so it is moved below the
                // bottom row. At most one row moves per scroll event.
                if (controls.First.Value[0].Margin.Top + ControlHeightWithMargin < e.VerticalOffset)
                {
                    ModelControl lastControl = controls.Last.Value[0];
                    foreach (ModelControl control in controls.First.Value)
                    {
                        control.Margin = new Thickness(control.Margin.Left, lastControl.Margin.Top + ControlHeightWithMargin, 0, 0);
                        firstIndex++;
                        lastIndex++;
                        // Each tile of the moved row takes the next item after the old
                        // bottom-right item.
                        control.Visibility = lastIndex < displayItems.Count ? Visibility.Visible : Visibility.Collapsed;
                        control.DataContext = GetItemByIndex(lastIndex);
                    }
                    controls.AddLast(controls.First.Value);
                    controls.RemoveFirst();
                }
            }
            else if (e.VerticalChange < 0)
            {
                ModelControl controlLast = controls.Last.Value[0];
                // The bottom row is fully below the viewport, so it is moved above the top row.
                if (e.VerticalOffset + e.ViewportHeight < controlLast.Margin.Top)
                {
                    ModelControl controlFirst = controls.First.Value[0];
                    // Columns are walked right to left because firstIndex counts down, so the
                    // rightmost tile gets the item just before the old top-left item.
                    for (int i = controls.Last.Value.Length - 1; i >= 0; i--)
                    {
                        ModelControl control = controls.Last.Value[i];
                        control.Margin = new Thickness(control.Margin.Left, controlFirst.Margin.Top - ControlHeightWithMargin, 0, 0);
                        firstIndex--;
                        lastIndex--;
                        control.Visibility = Visibility.Visible;
                        control.DataContext = GetItemByIndex(firstIndex);
                    }
                    controls.AddFirst(controls.Last.Value);
                    controls.RemoveLast();
                }
            }
            ModelControl firstRowControl = controls.First.Value[0];
            ModelControl lastRowControl = controls.Last.Value[0];
            // If recycling one row did not cover the viewport, for example after a large jump or a
            // thumb drag, every row is repositioned from the current offset.
            if (firstRowControl.Margin.Top > e.VerticalOffset ||
                lastRowControl.Margin.Top + ControlHeightWithMargin < e.VerticalOffset + e.ViewportHeight)
            {
                RelocateControls(e.VerticalOffset);
            }
        }

        private void RelocateControls(double screenPosition)
        {
            // Snaps to the row boundary at or above the offset. For example, offset 1500 gives row
            // 5, which starts at 1400, and firstIndex becomes 5 * columnsNumber.
            int firstRowIndex = (int)Math.Floor(screenPosition / ControlHeightWithMargin);
            double startPosition = firstRowIndex * ControlHeightWithMargin;
            firstIndex = firstRowIndex * columnsNumber;
            // lastIndex starts one before firstIndex so that the per-tile increment assigns
            // firstIndex to the first tile.
            lastIndex = firstIndex - 1;
            int rowIdx = 0;
            foreach (var row in controls)
            {
                int colIdx = 0;
                foreach (var col in row)
                {
                    lastIndex++;
                    col.Margin = new Thickness(ControlWidthWithMargin * colIdx, startPosition + ControlHeightWithMargin * rowIdx, 0, 0);
                    col.Visibility = lastIndex < displayItems.Count ? Visibility.Visible : Visibility.Collapsed;
                    col.DataContext = GetItemByIndex(lastIndex);
                    colIdx++;
                }
                rowIdx++;
            }
        }

        private void scrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true; // remove elastic effect
        }

        public Thickness ContentMargin
        {
            get { return (Thickness)GetValue(ContentMarginProperty); }
            set { SetValue(ContentMarginProperty, value); }
        }

        /// <summary>
        /// Fits as many tiles as the width allows, keeping at least MIN_MARGIN_X between columns. A
        /// width of 900 gives 4 columns with a margin of (900 - 840) / 3 = 20. A width of 850 gives
        /// a margin of 3.33, which is too small, so it drops to 3 columns with a margin of (850 -
        /// 630) / 2 = 110.
        /// </summary>
        private void CalculateControlsCountInRow(double width, out int controlsCount, out double margin)
        {
            controlsCount = (int)Math.Floor(width / CONTROL_WIDTH);
            if (controlsCount == 0)
            {
                // A width narrower than one tile still gets one column.
                controlsCount = 1;
            }
            if (controlsCount == 1)
            {
                margin = 0;
                return;
            }
            // Dividing by controlsCount - 1 spreads the leftover width across the gaps only, not
            // across the outer edges.
            margin = (width - controlsCount * CONTROL_WIDTH) / (controlsCount - 1);
            if (margin < MIN_MARGIN_X)
            {
                controlsCount = controlsCount - 1;
                if (controlsCount > 1)
                {
                    margin = (width - controlsCount * CONTROL_WIDTH) / (controlsCount - 1);
                }
                else
                {
                    margin = 0;
                }
            }
        }

        /// <summary>
        /// Horizontal step between column origins.
        /// </summary>
        private double ControlWidthWithMargin
        {
            get
            {
                return CONTROL_WIDTH + marginX;
            }
        }

        /// <summary>
        /// Vertical step between row origins.
        /// </summary>
        private double ControlHeightWithMargin
        {
            get
            {
                return CONTROL_HEIGHT + MARGIN_Y;
            }
        }
    }
}
