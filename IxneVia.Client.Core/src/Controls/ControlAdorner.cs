/*
 * Draws a single Control over an adorned element, and can shift it to line up with an
 * AdornedPlaceholder. The Child setter keeps the control registered as the adorner's only visual
 * child. Measuring and arranging simply pass through to that child. When WPF asks for the
 * adorner's transform, the placeholder's offset from its template root is combined with the
 * transform WPF proposes.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;


namespace IxneVia.Client.Core.Controls
{
    public class ControlAdorner  : Adorner
    {
        #region c'tors

        private Control _child;
        private AdornedPlaceholder _placeHolder;

        public ControlAdorner(UIElement adornedElement) : base(adornedElement)
        {
             
        }
        
        #endregion
        #region Logical Tree overrides

        /// <summary>
        /// Always reports exactly one child, so Child must be set before the adorner is rendered or
        /// laid out.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get 
            { 
                return 1; 
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            return _child;
        }

        #endregion 

        #region Properties

        public Control Child
        {
            get
            {
                return _child;
            }
            set
            {
                // The old child is detached before the new one is attached, so a control is never
                // left with this adorner as a stale visual parent; assigning the same control
                // removes and re-adds it.
                if (_child != null)
                {
                    // remove the old child
                    RemoveVisualChild(_child);
                }

                // set the new child
                _child = value;
                if (_child != null)
                {
                    AddVisualChild(_child);
                }
            }
        }

        public AdornedPlaceholder Placeholder
        {
            get
            {
                return _placeHolder;
            }
            set
            {
                if (_placeHolder != value)
                {
                    //set the new placeholder
                    _placeHolder = value;
                }
            }
        }
        #endregion 

        #region Layout overrides

        protected override Size MeasureOverride(Size constraint)
        {
            // Measured with the full constraint; the adorner asks for exactly the child's desired
            // size.
            _child.Measure(constraint);
            return _child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The child fills the final size starting at the adorner's top-left; any offset comes
            // from GetDesiredTransform, not from this arrange rectangle.
            _child.Arrange(new Rect(new Point(0, 0), finalSize));
            return new Size(_child.ActualWidth, _child.ActualHeight);
        } 
        #endregion

        #region Transformation Methods

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            // The cast throws InvalidCastException if WPF passes a GeneralTransform that is not a
            // Transform.
            return updateLocationAccordingToPlaceholder((Transform) transform);
        }

        public Transform updateLocationAccordingToPlaceholder(Transform i_DesiredTransform)
        {
            //If there is no placeholder return the desiredTransform
            if (Placeholder == null)
                return i_DesiredTransform;

            //place the Adorner so it will be located currectly 
            Transform transform = Placeholder.getTransformRelativeToTemplateRoot();

            // Reference comparison with the shared Transform.Identity instance; a separate
            // identity MatrixTransform would not match and would go on to be combined.
            if (transform == Transform.Identity)
            {
                return i_DesiredTransform;
            }

            if (i_DesiredTransform == null || i_DesiredTransform == Transform.Identity)
            {
                return transform;
            }

            // TransformGroup applies its children in order, placeholder first and then the desired
            // transform, and Value flattens the result into a fixed matrix. For example,
            // translations of (10,5) and (100,50) give a single translation of (110,55).
            return new MatrixTransform(new TransformGroup()
                                         {
                                             Children = {transform, i_DesiredTransform}

                                         }.Value);
        }
        #endregion


    }
}
