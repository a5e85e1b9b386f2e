using System.Windows;

namespace LORVIVIO.Editor.UI.Behaviours
{
    /// <summary>
    /// Represents a behaviour that allows a specified when a specified
    /// <see cref="LORVIVIO.Editor.UI.Behaviours.RoutedEventToCommandBehaviour.RoutedEvent"/> has
    /// been triggered.
    /// </summary>
    public class RoutedEventToCommandBehaviour : RoutedEventToCommandBehaviourBase
    {
        /// <summary>
        /// Initialises a new instance of the
        /// <see cref="LORVIVIO.Editor.UI.Behaviours.RoutedEventToCommandBehaviour"/> class.
        /// </summary>
        public RoutedEventToCommandBehaviour()
            : base(typeof(FrameworkElement))
        {
        }

        /// <summary>
        /// Gets or sets the routed event for this instance.
        /// </summary>
        public RoutedEvent RoutedEvent
        {
            // Not a dependency property, so it cannot be bound; set it in markup or code only.
            get { return GetRoutedEvent(); }
            set { SetEvent(value); }
        }
    }
}
