/*
 * Lays out ItemsSource in a scrollable two-column grid, where each item view's attached Size makes
 * it fill one cell, a whole row or a two-by-two block. Changing the items, a template or the
 * layout triggers a full rebuild. ItemSourceChanged shows EmptyView for a null or empty source and
 * otherwise calls InvalidateGrid, which clears the grid, adds an optional header row and places
 * fresh views made from ItemTemplate, so every rebuild recreates all item views.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace TalveTia.Controls
{
    public class GridListView : ScrollView
    {
        Grid grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
        };

        /// <summary>
        /// Read from each created item view; items whose template does not set it count as Single.
        /// </summary>
        public static readonly BindableProperty SizeProperty = BindableProperty.CreateAttached("Size", typeof(SpanSize), typeof(GridListView), SpanSize.Single, BindingMode.TwoWay);

        public static readonly BindableProperty EmptyViewProperty = BindableProperty.Create("EmptyView", typeof(View), typeof(GridListView), null, BindingMode.TwoWay);
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(GridListView), null, BindingMode.TwoWay, propertyChanged: ItemSourceChanged);
        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create("HeaderTemplate", typeof(DataTemplate), typeof(GridListView), null, BindingMode.TwoWay, propertyChanged: (sender, oldValue, newValue) =>
        {
            var view = sender as GridListView;
            view.InvalidateGrid();
        });

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(GridListView), null, BindingMode.TwoWay, propertyChanged: (sender, oldValue, newValue) =>
        {
            var view = sender as GridListView;
            view.InvalidateGrid();
        });

        public static SpanSize GetSize(BindableObject view) => (SpanSize)view.GetValue(SizeProperty);
        public static void SetSize(BindableObject view, SpanSize value) => view.SetValue(SizeProperty, value);

        public View EmptyView
        {
            get => GetValue(EmptyViewProperty) as View;
            set => SetValue(EmptyViewProperty, value);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate HeaderTemplate
        {
            get => (DataTemplate)GetValue(HeaderTemplateProperty);
            set => SetValue(HeaderTemplateProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>
        /// Stored on the inner grid as a double; the getter truncates it to int.
        /// </summary>
        public int ColumnSpacing
        {
            set => grid.ColumnSpacing = value;
            get => (int)grid.ColumnSpacing;
        }

        public int RowSpacing
        {
            set => grid.RowSpacing = value;
            get => (int)grid.RowSpacing;
        }

        /// <summary>
        /// Height of each item row; it is read only during a rebuild, so changing it alone does not
        /// relayout.
        /// </summary>
        public int ItemSize { get; set; } = 100;

        public GridListView() => Content = grid;

        /// <summary>
        /// row and column mark the next free cell; column reaching 2 means the current row is full.
        /// </summary>
        void InvalidateGrid()
        {
            int row = 0, column = 0;
            grid.Children.Clear();
            grid.RowDefinitions.Clear();

            if (HeaderTemplate is not null)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The header spans both columns of the first row, so items start at row 1.
                grid.Children.Add(HeaderTemplate.CreateContent() as View, 0, 2, 0, 1);
                row += 1;
            }

            if (ItemsSource is null)
                return;

            // The first item row is added up front; later rows are added only when an item wraps.
            grid.RowDefinitions.Add(new RowDefinition { Height = ItemSize });

            foreach (var item in ItemsSource)
            {
                // A DataTemplateSelector picks a template per item; any other template is used for
                // every item.
                View view = ItemTemplate switch
                {
                    DataTemplateSelector dt => dt.SelectTemplate(item, null).CreateContent() as View,
                    _ => ItemTemplate.CreateContent() as View,
                };
                view.BindingContext = item;
                switch (GetSize(view))
                {
                    case SpanSize.Single:
                        // Example: Single, Single, Double, Single with no header land at (row 0,
                        // col 0), (0, 1), all of row 1, then (2, 0), because Double leaves column
                        // at 2 and forces a wrap.
                        if (column > 1)
                        {
                            column = 0;
                            row++;
                            grid.RowDefinitions.Add(new RowDefinition { Height = ItemSize });
                        }
                        grid.Children.Add(view, column, column + 1, row, row + 1);
                        column++;
                        break;
                    case SpanSize.Double:
                        if (column > 0)
                        {
                            column = 0;
                            row++;
                            grid.RowDefinitions.Add(new RowDefinition { Height = ItemSize });
                        }
                        grid.Children.Add(view, 0, 2, row, row + 1);
                        column += 2;
                        break;
                    // Spans both columns and two rows: it adds the second row here and advances
                    // row once, leaving column at 2 so the next item starts below the block.
                    case SpanSize.Quad:
                        if (column > 0)
                        {
                            column = 0;
                            row++;
                            grid.RowDefinitions.Add(new RowDefinition { Height = ItemSize });
                        }

                        grid.RowDefinitions.Add(new RowDefinition { Height = ItemSize });
                        grid.Children.Add(view, 0, 2, row, row + 2);
                        column += 2;
                        row++;
                        break;
                }
            }
        }

        static void ItemSourceChanged(BindableObject sender, object oldValue, object newValue)
        {
            try
            {
                var view = sender as GridListView;
                view.grid.Children.Clear();

                // A null source, one that is not IEnumerable<object>, or one with no elements
                // shows only EmptyView in one auto-height row across both columns.
                if (newValue is not IEnumerable<object> data || data.Count() == 0)
                {
                    view.grid.RowDefinitions = new RowDefinitionCollection()
                    {
                        new RowDefinition {Height = GridLength.Auto }
                    };

                    view.grid.Children.Add(view.EmptyView, 0, 2, 0, 1);
                    return;
                }
                view.InvalidateGrid();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Every layout invalidation reruns the items handler, rebuilding the grid from the current
        /// ItemsSource.
        /// </summary>
        protected override void InvalidateLayout()
        {
            base.InvalidateLayout();
            ItemSourceChanged(this, null, ItemsSource);
        }
    }
}
