using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Editor.Controls
{
        #region Controls

        /// <summary>
        /// Standard button that displays a countdown that, once it reaches the maximum duration,
        /// simulates a mouse click on the button.
        /// </summary>
        public class RsCountdownButton : Button
        {
            #region Dependency Properties

            /// <summary>
            /// Define the <see cref="Active"/> dependency property.
            /// </summary>
            public static readonly DependencyProperty ActiveProperty;

            /// <summary>
            /// Define the <see cref="CountdownLabel"/> dependency property.
            /// </summary>
            public static readonly DependencyProperty CountdownLabelProperty;

            /// <summary>
            /// Define the <see cref="Duration"/> dependency property.
            /// </summary>
            public static readonly DependencyProperty DurationProperty;

            /// <summary>
            /// Define the <see cref="TickFrequency"/> dependency property.
            /// </summary>
            public static readonly DependencyProperty TickFrequencyProperty;
            #endregion

            #region Constructors

            /// <summary>
            /// Initializes an instance of the RsCountdownButton class.
            /// </summary>
            public RsCountdownButton()
            {
                _timer = new System.Windows.Threading.DispatcherTimer();
                IsEnabledChanged += OnIsEnabledChanged;
                // Unloaded stops the timer, but nothing here starts it again when the control is
                // loaded again; it restarts only when Active or IsEnabled changes.
                Unloaded += OnUnloaded;
            }

            /// <summary>
            /// Initializes the RsCountdownButton class
            /// </summary>
            static RsCountdownButton()
            {
                // Duration is in milliseconds and defaults to 10000, which is ten seconds.
                RsCountdownButton.DurationProperty =
                    DependencyProperty.Register(
                        "Duration",
                        typeof(int),
                        typeof(RsCountdownButton),
                        new FrameworkPropertyMetadata(10000));

                // TickFrequency is in milliseconds and defaults to 1000, one update per second.
                RsCountdownButton.TickFrequencyProperty =
                    DependencyProperty.Register(
                        "TickFrequency",
                        typeof(int),
                        typeof(RsCountdownButton),
                        new FrameworkPropertyMetadata(1000, new PropertyChangedCallback(RsCountdownButton.OnTickFrequencyChanged)));

                RsCountdownButton.ActiveProperty =
                    DependencyProperty.Register(
                        "Active",
                        typeof(bool),
                        typeof(RsCountdownButton),
                        new FrameworkPropertyMetadata(true, new PropertyChangedCallback(RsCountdownButton.OnActiveChanged)));

                RsCountdownButton._countdownLabelKey =
                    DependencyProperty.RegisterReadOnly(
                        "CountdownLabel",
                        typeof(string),
                        typeof(RsCountdownButton),
                        new FrameworkPropertyMetadata("(1)"));
                // The public property comes from the read-only key, so outside code can read
                // CountdownLabel but only this class can set it, through the key.
                RsCountdownButton.CountdownLabelProperty = RsCountdownButton._countdownLabelKey.DependencyProperty;

                // This points the default style lookup at this type, so a theme style keyed on
                // RsCountdownButton is used in place of the plain Button style.
                DefaultStyleKeyProperty.OverrideMetadata(
                    typeof(RsCountdownButton), new FrameworkPropertyMetadata(typeof(RsCountdownButton)));
            }

            #endregion

            #region Public Properties

            /// <summary>
            /// Values that represent countdown status.
            /// </summary>
            public bool Active
            {
                get { return (bool)GetValue(RsCountdownButton.ActiveProperty); }
                set { SetValue(RsCountdownButton.ActiveProperty, value); }
            }

            /// <summary>
            /// Displays the ticking clock.  Read-only, technically.
            /// </summary>
            public string CountdownLabel
            {
                get { return (string)GetValue(RsCountdownButton.CountdownLabelProperty); }
                private set { SetValue(RsCountdownButton._countdownLabelKey, value); }
            }

            /// <summary>
            /// Maximum amount of time, in milliseconds, to count up to.
            /// </summary>
            public int Duration
            {
                get { return (int)GetValue(RsCountdownButton.DurationProperty); }
                set { SetValue(RsCountdownButton.DurationProperty, value); }
            }

            /// <summary>
            /// Amount of time, in milliseconds, between countdown updates.
            /// </summary>
            public int TickFrequency
            {
                get { return (int)GetValue(RsCountdownButton.TickFrequencyProperty); }
                set { SetValue(RsCountdownButton.TickFrequencyProperty, value); }
            }

            #endregion

            #region Public Functions

            /// <summary>
            /// Resets the button back to the first count.
            /// </summary>
            public void Reset()
            {
                // This only clears the count. The label keeps its old text until the next tick,
                // and the timer's running state does not change.
                _elapsedDuration = 0;
            }

            #endregion Public Functions

            #region Protected/Internal Methods

            /// <summary>
            /// Raises the System.Windows.FrameworkElement.Initialized event.
            /// </summary>
            /// <param name="e"></param>
            protected override void OnInitialized(EventArgs e)
            {
                base.OnInitialized(e);

                // The label is computed from Duration and _elapsedDuration, so any Duration set in
                // markup must already be applied by this point; the registered default "(1)" is
                // replaced here.
                UpdateCountdownLabel();

                // The interval is read here and later kept in step by OnTickFrequencyChanged. A
                // TickFrequency of zero or below is not guarded against, and what happens then is
                // left to DispatcherTimer.
                _timer.Interval = TimeSpan.FromMilliseconds(TickFrequency);
                // The handler is attached once, here, rather than in the constructor;
                // OnInitialized is expected to run once per instance, and a second run would add
                // OnTick again and double the counting.
                _timer.Tick += OnTick;
                // Start sets IsEnabled to true, so it is called only when Active and IsEnabled
                // allow it; the timer then runs until a later Active or IsEnabled change or
                // Unloaded.
                _timer.IsEnabled = Active && IsEnabled;
                if (Active && IsEnabled)
                {
                    _timer.Start();
                }
            }

            #endregion Protected/Internal Methods

            #region Event Handling

            /// <summary>
            /// Handle the dependency property change for the <see cref="Active"/> property.
            /// Changes whether the timer is enabled or not.
            /// </summary>
            /// <param name="d"></param>
            /// <param name="e"></param>
            private static void OnActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                RsCountdownButton btn = d as RsCountdownButton;
                if (btn == null)
                {
                    return;
                }

                // The timer runs only while the countdown is Active and the button is enabled;
                // OnIsEnabledChanged applies the same rule, so both must change together.
                btn._timer.IsEnabled = btn.Active && btn.IsEnabled;
            }

            /// <summary>
            /// Handle the dependency property change for the
            /// <see cref="TickFrequency"/> property. Changes the interval time of the timer.
            /// </summary>
            /// <param name="d"></param>
            /// <param name="e"></param>
            private static void OnTickFrequencyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                RsCountdownButton btn = d as RsCountdownButton;
                if (btn == null)
                {
                    return;
                }

                // The elapsed total grows by TickFrequency per tick, not by measured time, so the
                // count is only as accurate as the dispatcher's tick delivery.
                btn._timer.Interval = TimeSpan.FromMilliseconds(btn.TickFrequency);
            }

            /// <summary>
            /// Handle button state change. Enables and disables the ticking timer with this.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
                _timer.IsEnabled = Active && IsEnabled;
            }

            /// <summary>
            /// Handle a tick passing for the timer.
            /// If we've not gone over the desired length, then we update the parent,
            /// else simulate a button click.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void OnTick(object sender, EventArgs e)
            {
                // Timer hit, so we propagate a countdown spin
                _elapsedDuration += TickFrequency;
                UpdateCountdownLabel();
                // The click fires once the elapsed total reaches Duration. With Duration 10000 and
                // TickFrequency 1000, the tenth tick clicks.
                if (_elapsedDuration >= Duration)
                {
                    //Trigger the button to act like it was clicked.
                    OnClick();
                    // Unless the click handler called Reset to count again, the countdown ends
                    // here, so it clicks once and the label stops counting.
                    if (_elapsedDuration >= Duration)
                    {
                        SetCurrentValue(RsCountdownButton.ActiveProperty, false);
                    }
                }
            }

            /// <summary>
            /// Handles the <see cref="System.Windows.FrameworkElement.Unloaded"/> event.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void OnUnloaded(object sender, RoutedEventArgs e)
            {
                // Clean up the DispatcherTimer when we become unloaded.
                _timer.Stop();
            }

            /// <summary>
            /// Updates the countdown label after the ticks changed.
            /// </summary>
            private void UpdateCountdownLabel()
            {
                // The remaining time goes negative after Duration is reached, so the label can
                // show values below zero. With Duration 10000 and 3500 elapsed, 6500 ms shows as
                // 6.5 seconds.
                TimeSpan remainingTime = TimeSpan.FromMilliseconds(Duration - _elapsedDuration);
                string secondsText = remainingTime.TotalSeconds.ToStringInvariant();
                CountdownLabel = "({0})".FormatCurrent(secondsText);
            }

            #endregion
            #region Backing Fields

            /// <summary>
            /// Readonly dependency property backing field
            /// </summary>
            private static readonly DependencyPropertyKey _countdownLabelKey;

            /// <summary>
            /// Current elapsed duration.
            /// </summary>
            private int _elapsedDuration;

            /// <summary>
            /// Display ticking timer UI that counts down remaining seconds.
            /// </summary>
            private System.Windows.Threading.DispatcherTimer _timer;

            #endregion
        }

        #endregion
}
