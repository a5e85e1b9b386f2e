/*
 * A Slider that suppresses value-change notifications while its thumb is being dragged, tracking
 * the drag through the thumb drag started and completed overrides.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LORVIVIO.Editor.Controls
{
    public class SliderIgnoreDelta : Slider
    {
        public bool IsDragging { get; protected set; }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            IsDragging = false;
            base.OnThumbDragCompleted(e);
        }

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            IsDragging = true;
            base.OnThumbDragStarted(e);
        }

        /// <summary>
        /// Skipping the base call means the ValueChanged event is not raised during a drag, though
        /// the Value property itself still changes.
        /// </summary>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            if (!IsDragging)
            {
                base.OnValueChanged(oldValue, newValue);
            }
        }
    }
}
