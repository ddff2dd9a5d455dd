/*
 * Colors a collection of RectangleAnnotation objects as one element. ApplyColorToElement gives
 * every annotation the same SelectedColor fill, then runs the base step.
 */
using OxyPlot;
using OxyPlot.Annotations;
using System.Collections.Generic;

namespace DorroVik.DataView.Charts
{
    public class RectangleAnnotationGroupColoredElement : ColoredElement
    {
        /// <summary>
        /// IsVisible is not assigned in this class; IsCreated is true after the full constructor
        /// and false after the parameterless one.
        /// </summary>
        internal bool IsVisible { get; set; }
        internal bool IsCreated { get; set; }

        public RectangleAnnotationGroupColoredElement(string name, OxyColor color, object element, System.Action update, string localized)
            : base(name, color, element, update, ColoredElementType.RectangleAnnotationGroup, localized)
        {
            IsCreated = true;
        }

        public RectangleAnnotationGroupColoredElement() : base()
        {
            IsCreated = false;
        }

        public override void ApplyColorToElement()
        {
            // ColorableElement must be an IEnumerable<RectangleAnnotation>, or the as-cast yields
            // null and the foreach throws.
            foreach (RectangleAnnotation item in ColorableElement as IEnumerable<RectangleAnnotation>)
            {
                item.Fill = SelectedColor;
            }

            base.ApplyColorToElement();
        }
    }
}
