using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Collections.Generic;
using IxneVia.Client.Core.Utils;
using System;
using System.Windows.Controls.Primitives;
using DataGridWPFToolkit = System.Windows.Controls.DataGrid;
using DataGridColumnWPFToolkit = System.Windows.Controls.DataGridColumn;
using DataGridColumnHeaderWPFToolkit = System.Windows.Controls.Primitives.DataGridColumnHeader;

namespace IxneVia.Client.Core.AttachedProperties
{
	/// <summary>
	/// <p>The DataGridExtendedProperties class provides properties to set on the DataGrid object
	/// to be able to customize the way that the DataGrid class behaves.</p>
	/// Currently supported:
	/// - ColumnToSortBy: This property lets you to set which the column will have small 'V' under its
	///		header.
	/// - SortDirection: This property dictates the representation of the ColumnToSortBy property: 'Descending' will
	///		set the 'V' pointing downwards, and 'Ascending' will set the 'V' pointing upwards.
	/// - DefaultSortDirection: When the user double click a column header, the DataGrid will resort the rows using
	///		the InnerValue of the item that was double click with this DefaultSortDirection.
	/// </summary>
	public class DataGridExtendedProperties
	{
		private static readonly Type s_ThisType = typeof(DataGridExtendedProperties);

		#region ColumnToSortBy

		/// <summary>
		/// Changing either ColumnToSortBy or SortDirection recomputes the arrow state of every
		/// column.
		/// </summary>
		public static readonly DependencyProperty ColumnToSortByProperty = DependencyProperty.RegisterAttached("ColumnToSortBy", typeof(string), s_ThisType, new PropertyMetadata(columnToSortBy_PropertyChanged));

		public static string GetColumnToSortBy(DependencyObject obj)
		{
			return (string)obj.GetValue(ColumnToSortByProperty);
		}

		public static void SetColumnToSortBy(DependencyObject obj, string value)
		{
			obj.SetValue(ColumnToSortByProperty, value);
		}
		#endregion

		#region SortDirection

		/// <summary>
		/// Nullable, so null clears the arrow from every column, including the matching one.
		/// </summary>
		public static readonly DependencyProperty SortDirectionProperty =
			DependencyProperty.RegisterAttached("SortDirection", typeof(ListSortDirection?), s_ThisType, new PropertyMetadata(sortDirection_PropertyChanged));

		public static ListSortDirection? GetSortDirection(DependencyObject obj)
		{
			return (ListSortDirection?)obj.GetValue(SortDirectionProperty);
		}

		public static void SetSortDirection(DependencyObject obj, ListSortDirection? value)
		{
			obj.SetValue(SortDirectionProperty, value);
		}
		#endregion

		#region DefaultSortDirection

		/// <summary>
		/// Registered without a change callback. Setting it does not affect the column arrows.
		/// </summary>
		public static readonly DependencyProperty DefaultSortDirectionProperty =
			DependencyProperty.RegisterAttached("DefaultSortDirection", typeof(ListSortDirection), s_ThisType);

		public static ListSortDirection GetDefaultSortDirection(DependencyObject obj)
		{
			return (ListSortDirection)obj.GetValue(DefaultSortDirectionProperty);
		}


		public static void SetDefaultSortDirection(DependencyObject obj, ListSortDirection value)
		{
			obj.SetValue(DefaultSortDirectionProperty, value);
		}
		#endregion

		#region Event handlers

		private static void sortDirection_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			handleSortDirectionOrColumnToSortBy_Changed(d);
		}

		private static void columnToSortBy_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			handleSortDirectionOrColumnToSortBy_Changed(d);
		}
		#endregion

		#region Handle sorting logic

		/// <summary>
		/// Sets the correct state of the columns, which column should
		/// be highlighted to be sorted by and which sort direction should be applied.
		/// When the sort direction is null we do not highlight any column.
		/// </summary>
		/// <param name="obj">
		/// The DataGridWPFToolkit object that have the attached properties.
		/// </param>
		private static void handleSortDirectionOrColumnToSortBy_Changed(DependencyObject obj)
		{
			// Grids of other types are ignored without error.
			var grid = (obj as DataGridWPFToolkit);
			if (grid != null)
			{
				var sortClm = GetColumnToSortBy(grid);
				foreach (DataGridColumnWPFToolkit clm in grid.Columns)
				{
					// Columns are matched on SortMemberPath, not on header text. Every other
					// column has its direction reset, so at most matching columns show an arrow.
					if (sortClm == clm.SortMemberPath)
					{
						clm.SortDirection = GetSortDirection(grid);
					}
					else
					{
						clm.SortDirection = null;
					}
				}
			}
		}
		#endregion

		#region Helper methods

		/// <summary>
		/// Find the column header object from a certain column.
		/// </summary>
		/// <param name="column">This contol knows how to find its own header.</param>
		public static DataGridColumnHeaderWPFToolkit GetColumnHeaderFromColumn(DataGridColumnWPFToolkit column, DataGridWPFToolkit i_DataGrid)
		{
			// Only headers that are already in the visual tree are found, so this returns null
			// before the grid is rendered.
			List<DataGridColumnHeaderWPFToolkit> headers = i_DataGrid.GetVisualChildCollection<DataGridColumnHeaderWPFToolkit>();
			foreach (var header in headers)
			{
				if (header.Column == column)
					return header;
			}
			return null;
		}
		#endregion
	}
}
