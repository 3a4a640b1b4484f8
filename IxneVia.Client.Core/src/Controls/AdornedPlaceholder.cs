using System.Windows;
using System.Windows.Media;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// Marks, inside a control's template, where a ControlAdorner is drawn: the adorner is moved
    /// by the placeholder's offset from the templated control.
    /// </summary>
    public class AdornedPlaceholder : FrameworkElement
    {
        /// <summary>
        /// The placeholder's offset from the control whose template holds it; Transform.Identity
        /// when it is not in a template.
        /// </summary>
        public Transform getTransformRelativeToTemplateRoot()
        {
            UIElement templateRoot = TemplatedParent as UIElement;
            if (templateRoot == null || !templateRoot.IsAncestorOf(this))
            {
                return Transform.Identity;
            }

            Point offset = TranslatePoint(new Point(0, 0), templateRoot);
            return new TranslateTransform(offset.X, offset.Y);
        }
    }
}
