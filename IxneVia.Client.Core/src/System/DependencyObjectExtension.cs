using System.Windows;
using System.Windows.Media;
namespace System
{
	/// <summary>
	/// Helper extension methods for the DependencyObject class.
	/// </summary>
	public static class DependencyObjectExtension
	{
		/// <summary>
		/// Finds the first ancestor of a given type, starting with the object itself.
		/// This method will search the visual tree upward until an object can be
		/// found that matches the type specified.
		/// </summary>
		/// <typeparam name="T">The parent type to be found.</typeparam>
		/// <param name="obj">The object that will act as the start of search.</param>
		/// <returns>The first object of the given type, or a null reference if
		/// no parent exists.</returns>
		public static T FindAncestor<T>(this DependencyObject obj)
			where T : DependencyObject {
			// Start with the object itself.
			DependencyObject parent = obj;

			// Check each parent up until we see a match.
			while (parent != null) {
				// If the parent is the type specified, return it.
				if (parent is T) {
					// The start object itself counts, and any subclass of T matches, so the
					// nearest assignable element wins.
					return parent as T;
				}

				// Move to the next parent.
				parent = VisualTreeHelper.GetParent(parent);
			}

			// We did not find a parent of the type specified, return null.
			return default(T);
		}

		/// <summary>
		/// Sums RotateTransform angles of the element and all its visual ancestors; rotations
		/// inside a TransformGroup or a LayoutTransform are not counted. The sum is not wrapped:
		/// 270 on the element plus 180 on a parent gives 450.
		/// </summary>
		public static double GetRotateAngleSum(this DependencyObject obj)
		{
			double sum = 0;

			// Start with the object itself.
			DependencyObject parent = obj;

			// Add the rotation of each element up the tree.
			while (parent != null)
			{
				if (parent is UIElement uiElement)
				{
					if (uiElement.RenderTransform is RotateTransform rotateTransform)
					{
						sum += rotateTransform.Angle;
					}
				}
				// Move to the next parent.
				parent = VisualTreeHelper.GetParent(parent);
			}

			return sum;
		}

		/// <summary>
		/// Finds the first child of a specified type. This method will search
		/// the visual tree downward recursively.
		/// </summary>
		/// <typeparam name="T">The child type to be found.</typeparam>
		/// <param name="parent">The parent, or first level node, of the search.</param>
		/// <param name="childName">The name of the child that needs to be found.
		/// This is only applicable if there are multiple children of the same type.</param>
		/// <returns>The first child that matches the type and name, or null if
		/// no child is found.</returns>
		public static T FindChild<T>(this DependencyObject parent, string childName)
			where T : DependencyObject {
			// A null parent cannot have any children.
			if (parent == null) {
				return null;
			}

			var foundChild = default(T);

			// Find all first level children, regardless of type.
			var children = VisualTreeHelper.GetChildrenCount(parent);
			// A null or empty childName matches the first element of type T found.
			for (var i = 0; i < children; i++) {
				// Get the first level child element.
				var child = VisualTreeHelper.GetChild(parent, i);

				// If the child is not of the requested type, do a recursive search
				// until we find it.
				if (!(child is T)) {
					// Recursively search children, stops when we find one of the requested type.
					foundChild = child.FindChild<T>(childName);
					// The search is depth-first: a non-matching child's whole subtree is searched
					// before its next sibling.
					if (foundChild != null) {
						break;
					}
				} else {
					// We did find the type requested.

					// If a name is specified, check if the child matches,
					// if not, keep looking.
					if (!string.IsNullOrEmpty(childName)) {
						// If we can't access the name, keep looking, this is not our
						// proper element.
						var frameworkElement = child as FrameworkElement;
						if (frameworkElement == null || frameworkElement.Name != childName) {
							// A type match with the wrong name is skipped without searching its
							// own descendants.
							continue;
						}

						// This is the type requested, and either no name was specified,
						// or the names matched.
						foundChild = (T)child;
						break;
					}
					// There was no name requested, so this is the match
					foundChild = (T)child;
					break;
				}
			}

			return foundChild;
		}
	}
}
