using System;

namespace LORVIVIO.Editor.Controls.Helpers
{
	/// <summary>
	/// Represents the event data for the value changed event on spinner controls.
	/// </summary>
	/// <typeparam name="T">
	/// The type of value that can be passed to the event.
	/// </typeparam>
	public class SpinnerValueChangedEventArgs<T> : EventArgs
	{
		#region Fields
		/// <summary>
		/// The private reference to the <see cref="NewValue" /> property.
		/// </summary>
		private T _newValue;

		/// <summary>
		/// The private reference to the <see cref="OldValue" /> property.
		/// </summary>
		private T _oldValue;

		/// <summary>
		/// The private field used for the <see cref="Reason" /> property.
		/// </summary>
		private SpinnerValueChangedReason _reason;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="SpinnerValueChangedEventArgs{T}" /> class.
		/// </summary>
		/// <param name="oldValue">
		/// The old value of the spinner control.
		/// </param>
		/// <param name="newValue">
		/// The new value of the spinner control.
		/// </param>
		public SpinnerValueChangedEventArgs(T oldValue, T newValue)
		{
			_oldValue = oldValue;
			_newValue = newValue;
			// Without an explicit reason the change is reported as External.
			_reason = SpinnerValueChangedReason.External;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SpinnerValueChangedEventArgs{T}" /> class.
		/// </summary>
		/// <param name="oldValue">
		/// The old value of the spinner control.
		/// </param>
		/// <param name="newValue">
		/// The new value of the spinner control.
		/// </param>
		/// <param name="reason">
		/// The reason why the spinner value changed.
		/// </param>
		public SpinnerValueChangedEventArgs(T oldValue, T newValue, SpinnerValueChangedReason reason)
		{
			// The values are stored as given, with no check that old and new differ.
			_oldValue = oldValue;
			_newValue = newValue;
			_reason = reason;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the new value of the spinner control.
		/// </summary>
		public T NewValue
		{
			// These arguments are read-only after construction, so every handler of one event sees
			// the same values.
			get
			{
				return _newValue;
			}
		}

		/// <summary>
		/// Gets the old value of the spinner control.
		/// </summary>
		public T OldValue
		{
			get
			{
				return _oldValue;
			}
		}

		/// <summary>
		/// Gets the reason why the value has changed.
		/// </summary>
		public SpinnerValueChangedReason Reason
		{
			get
			{
				return _reason;
			}
		}
		#endregion
	} // LORVIVIO.Editor.Controls.Helpers.SpinnerValueChangedEventArgs{T}
} // LORVIVIO.Editor.Controls.Helpers
