using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LORVIVIO.Editor;

namespace LORVIVIO.Automation.ViewModel
{
    /// <summary>
    /// Base class for all view model objects so that they inheritance the INotifyPropertyChanged and
    /// INotifyDataErrorInfo interfaces.
    /// </summary>
    public abstract class ViewModelBase : NotifyPropertyChangedBase, INotifyDataErrorInfo
    {
        #region Member Declarations

        private IDictionary<string, List<string>> m_Errors;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelBase"/> class.
        /// </summary>
        public ViewModelBase()
        {
            m_Errors = new Dictionary<string, List<string>>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a error message to the messages tracked for the specified property .
        /// </summary>
        /// <param name="property">The property the message is being added for.</param>
        /// <param name="errorMessage">The message to add to the properties collection.</param>
        /// <param name="isWarning">A value indicating whether the specified message is a warning,
        /// if false it is an error instead.</param>
        protected void AddError(string property, string errorMessage, bool isWarning)
        {
            // A null property name throws here, since dictionary keys cannot be null.
            if (!m_Errors.ContainsKey(property))
            {
                m_Errors[property] = new List<string>();
            }

            // A message already tracked for the property is ignored and raises no event, even if
            // it was first added with the other severity.
            if (!m_Errors[property].Contains(errorMessage))
            {
                if (isWarning)
                {
                    m_Errors[property].Add(errorMessage);
                }
                else
                {
                    // Errors go to the front and warnings to the end, so errors are always listed
                    // before warnings; among errors, the most recently added comes first.
                    m_Errors[property].Insert(0, errorMessage);
                }

                RaiseErrorsChanged(property);
            }
        }

        /// <summary>
        /// Removes the error message for the specified property so that it no longer tracked.
        /// </summary>
        /// <param name="property">The property the message is being removed for.</param>
        /// <param name="errorMessage">The message to remove from the properties collection.</param>
        protected void RemoveError(string property, string errorMessage)
        {
            if (m_Errors.ContainsKey(property) && m_Errors[property].Contains(errorMessage))
            {
                m_Errors[property].Remove(errorMessage);
                // The entry is dropped once empty so that HasErrors, which counts entries, turns
                // false when the last message goes.
                if (m_Errors[property].Count == 0)
                {
                    m_Errors.Remove(property);
                }

                RaiseErrorsChanged(property);
            }
        }

        /// <summary>
        /// Removes all errors tracked for the specified property.
        /// </summary>
        /// <param name="property">The property to remove all errors for.</param>
        protected void ClearAllErrors(string property)
        {
            // ErrorsChanged is raised only when something was actually removed.
            if (m_Errors.ContainsKey(property))
            {
                m_Errors.Remove(property);
                RaiseErrorsChanged(property);
            }
        }

        /// <summary>
        /// Raises the errors changed event for the specified property.
        /// </summary>
        /// <param name="property">The property the errors changed for.</param>
        protected void RaiseErrorsChanged(string property)
        {
            if (ErrorsChanged != null)
            {
                ErrorsChanged(this, new DataErrorsChangedEventArgs(property));
            }
        }

        #endregion

        #region INotifyDataErrorInfo Interface Methods & Properties

        /// <summary>
        /// Occurs when the validation errors have changed for a property or for the entire object.
        /// </summary>
        public event System.EventHandler<System.ComponentModel.DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Gets the validation errors for a specified property or for the entire object.
        /// </summary>
        /// <param name="property">Gets the errors for the property.</param>
        /// <returns>Returns the validation errors for the property or object.</returns>
        public IEnumerable GetErrors(string property)
        {
            // A null or empty name yields null; no object-level messages are kept.
            if (!string.IsNullOrEmpty(property) && m_Errors.ContainsKey(property))
            {
                // This is the tracked list itself, so later adds and removes show through it.
                return m_Errors[property];
            }

            return null;
        }

        /// <summary>
        /// Gets a value indicating whether the entity has validation errors.
        /// </summary>
        public bool HasErrors
        {
            // Warnings count too, so this stays true while only warnings remain.
            get { return (m_Errors.Count > 0); }
        }

        #endregion
    } // LORVIVIO.Automation.ViewModel.ViewModelBase {Class}
} // LORVIVIO.Automation.ViewModel {Namespace}
