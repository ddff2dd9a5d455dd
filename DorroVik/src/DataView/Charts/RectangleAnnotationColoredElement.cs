/*
 * Colors a single OxyPlot RectangleAnnotation through the ColoredElement base, passing the extra
 * localized string through. ApplyColorToElement sets the rectangle's Fill before the base step
 * runs.
 */
using OxyPlot;
using OxyPlot.Annotations;

namespace DorroVik.DataView.Charts
{
    public class RectangleAnnotationColoredElement : ColoredElement
    {
        public RectangleAnnotationColoredElement(string name, OxyColor color, object element, System.Action update, string localized)
            : base(name, color, element, update, ColoredElementType.RectangleAnnotation, localized)
        {
        }

        public override void ApplyColorToElement()
        {
            (ColorableElement as RectangleAnnotation).Fill = SelectedColor;

            base.ApplyColorToElement();
        }
    }
}
