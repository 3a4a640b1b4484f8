/*
 * Click-to-sort for a ListView that uses GridView columns. Setting AutoSort to true on the
 * ListView adds two handlers: a Click handler that catches clicks bubbling up from column headers,
 * and a Loaded handler that applies DefaultPropertyName when no sort is active. A header click
 * reads PropertyName from the header's GridViewColumn, finds the ListView above it and calls
 * ApplySort on its Items. ApplySort rebuilds the sort descriptions so that ConstantPropertyName,
 * when set, comes first and the clicked property comes second, and both get the same direction.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace IxneVia.Client.Core.AttachedProperties
{
    public class GridViewSort
    {
        /// <summary>
        /// Applied only from the Loaded handler, and only while the view has no sort descriptions.
        /// </summary>
        public static readonly DependencyProperty DefaultPropertyNameProperty =
            DependencyProperty.RegisterAttached("DefaultPropertyName", typeof(string), typeof(GridViewSort));

        public static string GetDefaultPropertyName(DependencyObject obj)
        {
            return (string)obj.GetValue(DefaultPropertyNameProperty);
        }

        public static void SetDefaultPropertyName(DependencyObject obj, string value)
        {
            obj.SetValue(DefaultPropertyNameProperty, value);
        }

        /// <summary>
        /// Leading sort key placed before the clicked property on every sort, using the same
        /// direction.
        /// </summary>
        public static readonly DependencyProperty ConstantPropertyNameProperty =
            DependencyProperty.RegisterAttached("ConstantPropertyName", typeof(string), typeof(GridViewSort));

        public static string GetConstantPropertyName(DependencyObject obj)
        {
            return (string)obj.GetValue(ConstantPropertyNameProperty);
        }

        public static void SetConstantPropertyName(DependencyObject obj, string value)
        {
            obj.SetValue(ConstantPropertyNameProperty, value);
        }

        /// <summary>
        /// Defaults to false; the callback adds or removes the handlers on the ListView.
        /// </summary>
        public static readonly DependencyProperty AutoSortProperty =
            DependencyProperty.RegisterAttached("AutoSort", typeof(bool), typeof(GridViewSort),
            new UIPropertyMetadata(false, AutoSortPropertyChangedCallback));

        public static bool GetAutoSort(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoSortProperty);
        }

        public static void SetAutoSort(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoSortProperty, value);
        }

        private static void AutoSortPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Targets other than ListView are ignored.
            ListView listView = d as ListView;
            if (listView == null)
                return;
            bool oldValue = (bool)e.OldValue, newValue = (bool)e.NewValue;
            // Runs only on real transitions. Removing with a new delegate works because delegates
            // to the same static method compare equal.
            if (oldValue && !newValue)
            {
                listView.RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ColumnHeader_Click));
                listView.RemoveHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(ListView_Loaded));
            }
            if (!oldValue && newValue)
            {
                // GridViewColumnHeader derives from ButtonBase, so its Click bubbles to the
                // ListView and one handler covers every header.
                listView.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ColumnHeader_Click));
                listView.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(ListView_Loaded));
            }
        }

        private static void ListView_Loaded(object sender, RoutedEventArgs e)
        {
            ListView listView = sender as ListView;
            if (listView == null)
                return;
            string defaultPropertyName = GetDefaultPropertyName(listView);
            // The default sort is applied only when no sort is active yet, so reloading a view
            // keeps the existing sort.
            if (!string.IsNullOrEmpty(defaultPropertyName) && listView.Items.SortDescriptions.Count == 0)
            {
                ApplySort(listView.Items, defaultPropertyName, GetConstantPropertyName(listView));
            }
        }

        /// <summary>
        /// Set on each GridViewColumn; columns without it cannot be sorted by clicking.
        /// </summary>
        public static readonly DependencyProperty PropertyNameProperty =
            DependencyProperty.RegisterAttached("PropertyName", typeof(string), typeof(GridViewSort),
            new UIPropertyMetadata(null));

        public static string GetPropertyName(DependencyObject obj)
        {
            return (string)obj.GetValue(PropertyNameProperty);
        }

        public static void SetPropertyName(DependencyObject obj, string value)
        {
            obj.SetValue(PropertyNameProperty, value);
        }

        private static void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // Clicks from other buttons inside the list are skipped because their source is not a
            // header; a header with no Column is skipped too.
            GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;
            if (header == null || header.Column == null)
                return;
            string propertyName = GetPropertyName(header.Column);
            if (string.IsNullOrEmpty(propertyName))
                return;
            ListView listView = GetAncestor<ListView>(header);
            if (listView == null)
                return;
            if (!GetAutoSort(listView))
                return;

            ApplySort(listView.Items, propertyName, GetConstantPropertyName(listView));
        }

        /// <summary>
        /// Starts at the parent, so the reference itself is never returned; returns null when no
        /// ancestor of type T exists.
        /// </summary>
        public static T GetAncestor<T>(DependencyObject reference) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(reference);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            if (parent != null)
                return (T)parent;
            else
                return null;
        }

        /// <summary>
        /// Direction toggles only when the last description is the same property. Example with
        /// constant Group: clicking Name gives [Group asc, Name asc]; clicking Name again gives
        /// [Group desc, Name desc]; clicking Age then gives [Group asc, Age asc].
        /// </summary>
        public static void ApplySort(ICollectionView view, string propertyName, string constantPropertyName)
        {
            ListSortDirection direction = ListSortDirection.Ascending;
            // The last description is the clicked property because the constant key is always
            // added first.
            if (view.SortDescriptions.Count > 0)
            {
                SortDescription currentSort = view.SortDescriptions.Last();
                if (currentSort.PropertyName == propertyName)
                {
                    if (currentSort.Direction == ListSortDirection.Ascending)
                        direction = ListSortDirection.Descending;
                    else
                        direction = ListSortDirection.Ascending;
                }
                // All old descriptions are cleared, so only one property besides the constant
                // stays sorted.
                view.SortDescriptions.Clear();
            }
            if (constantPropertyName != null)
            {
                view.SortDescriptions.Add(new SortDescription(constantPropertyName, direction));
            }
            // A null or empty property name adds nothing, which leaves only the constant key when
            // one is set.
            if (!String.IsNullOrEmpty(propertyName))
            {
                view.SortDescriptions.Add(new SortDescription(propertyName, direction));
            }
        }
    }
}
