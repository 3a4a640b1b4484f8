namespace IxneVia.Client.Core.Converters
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;
  using System.Windows.Media;
  using System.Windows.Shapes;

  /// <summary>
  /// Convert a Width of text block, the parent size and the HorizontalAlignment
  /// and VerticalAlignment into a VisualBrush usable as an opacity mask.
  /// </summary>
  internal class ConverterSizeAndLocationToOpacityMask : IMultiValueConverter
  {
    /// <summary>
    /// Converts a text width, parent width, parent height, HorizontalAlignment
    /// and VerticalAlignment to a VisualBrush.
    /// </summary>
    /// <param name="values">The values - text width, parent width, parent height, HorizontalAlignment, VerticalAlignment.</param>
    /// <param name="targetType">No used.</param>
    /// <param name="parameter">Relative padding at the edge of the opacity mask.</param>
    /// <param name="culture">The culture (not used).</param>
    /// <returns>A VisualBrush of a Grid opacity mask.</returns>
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Builds a VisualBrush of black rectangles over a three-column, two-row grid, used as an
      // opacity mask around a text region.
      Type doubleType = typeof(double);

      // All five values and the parameter must be present, with the first three of type double,
      // otherwise the binding gets UnsetValue.
      if (
        values == null ||
        values.Length != 5 ||
        values[0] == null ||
        values[1] == null ||
        values[2] == null ||
        values[3] == null ||
        values[4] == null ||
        parameter == null ||
        !doubleType.IsAssignableFrom(values[0].GetType()) ||
        !doubleType.IsAssignableFrom(values[1].GetType()) ||
        !doubleType.IsAssignableFrom(values[2].GetType()) ||
        values[3] == DependencyProperty.UnsetValue ||
        values[4] == DependencyProperty.UnsetValue)
      {
        return DependencyProperty.UnsetValue;
      }

      double textWidth = (double)values[0];
      double parentWidth = (double)values[1];
      double parentHeight = (double)values[2];
      HorizontalAlignment horzAlignment = (HorizontalAlignment)values[3];
      VerticalAlignment vertAlignment = (VerticalAlignment)values[4];

      double paddingLeft;
      // An unparsable parameter leaves paddingLeft at 0.
      double.TryParse((string)parameter, out paddingLeft);

      // Avoid division by zero.
      if (parentWidth == 0 || parentHeight == 0)
      {
        // Returns null rather than UnsetValue when the parent has no size yet.
        return null;
      }

      // The parent Grid and the Background + opacity mask to build onto.
      Grid parentGrid = new Grid();
      parentGrid.Width = parentWidth;
      parentGrid.Height = parentHeight;

      // Align position and size according to parameters.
      ColumnDefinition colDefLeft = new ColumnDefinition();
      ColumnDefinition colDefMiddle = new ColumnDefinition();
      ColumnDefinition colDefRight = new ColumnDefinition();

      // Star widths are fractions of the parent; e.g. text 50 in parent 200 with padding 0.1 gives
      // columns 0.1*, 0.25*, 0.65*.
      double partWidthRelativeToParent = textWidth / parentWidth;
      GridLength leftLength = new GridLength(paddingLeft, GridUnitType.Star);
      GridLength middleLength = new GridLength(partWidthRelativeToParent, GridUnitType.Star);
      // If padding plus text fraction exceeds 1 this star value is clamped to zero, since
      // GridLength rejects negative values by throwing.
      GridLength rightLength = new GridLength(Math.Max(0, 1 - (paddingLeft + partWidthRelativeToParent)), GridUnitType.Star);

      switch (horzAlignment)
      {
        case HorizontalAlignment.Center:
          leftLength = new GridLength(1, GridUnitType.Star);
          // Centred text uses a fixed pixel middle column with equal star columns on each side.
          middleLength = new GridLength(textWidth);
          rightLength = new GridLength(1, GridUnitType.Star);
          break;
        case HorizontalAlignment.Right:
          // Right alignment mirrors the left case, putting the padding on the right.
          leftLength = new GridLength(Math.Max(0, 1 - (paddingLeft + partWidthRelativeToParent)), GridUnitType.Star);
          middleLength = new GridLength(partWidthRelativeToParent, GridUnitType.Star);
          rightLength = new GridLength(paddingLeft, GridUnitType.Star);
          break;
        case HorizontalAlignment.Left:
        case HorizontalAlignment.Stretch:
          break;
      }
      colDefLeft.Width = leftLength;
      colDefMiddle.Width = middleLength;
      colDefRight.Width = rightLength;

      parentGrid.ColumnDefinitions.Add(colDefLeft);
      parentGrid.ColumnDefinitions.Add(colDefMiddle);
      parentGrid.ColumnDefinitions.Add(colDefRight);

      RowDefinition rowDefUpper = new RowDefinition();
      RowDefinition rowDefLower = new RowDefinition();

      parentGrid.RowDefinitions.Add(rowDefUpper);
      parentGrid.RowDefinitions.Add(rowDefLower);

      rowDefUpper.Height = new GridLength(1, GridUnitType.Star);

      rowDefLower.Height = new GridLength(1, GridUnitType.Star);

      // Left, right and middle rectangles.
      Rectangle rectLeft = new Rectangle();
      Rectangle rectRight = new Rectangle();
      Rectangle rectMiddle = new Rectangle();
      
      rectLeft.Fill = Brushes.Black;
      rectRight.Fill = Brushes.Black;
      rectMiddle.Fill = Brushes.Black;

      Grid.SetColumn(rectLeft, 0);
      Grid.SetColumn(rectRight, 2);
      Grid.SetColumn(rectMiddle, 1);

      Grid.SetColumnSpan(rectLeft, 1);
      Grid.SetColumnSpan(rectRight, 1);
      Grid.SetColumnSpan(rectMiddle, 1);
      
      Grid.SetRow(rectLeft, 0);
      Grid.SetRow(rectRight, 0);
      // The middle rectangle covers only one row: the upper row for bottom-aligned text, otherwise
      // the lower row, leaving the text row uncovered.
      if (vertAlignment == VerticalAlignment.Bottom)
      {
        Grid.SetRow(rectMiddle, 0);
      }
      else
      {
        Grid.SetRow(rectMiddle, 1);
      }

      // The side rectangles span both rows so only the middle column is partially masked.
      Grid.SetRowSpan(rectLeft, 2);
      Grid.SetRowSpan(rectRight, 2);
      Grid.SetRowSpan(rectMiddle, 1);


      parentGrid.Children.Add(rectLeft);
      parentGrid.Children.Add(rectRight);
      parentGrid.Children.Add(rectMiddle);

      // A new grid and brush are built on every conversion; nothing is cached.
      VisualBrush opMaskBrush = new VisualBrush(parentGrid);

      return opMaskBrush;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      return new object[] { Binding.DoNothing };
    }
  }
}
