using System;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// Records a field value change on a model object, held through a weak reference.
    /// </summary>
    internal class FieldChange<T> : ChangeBase
    {

        /// <summary>
        /// Reference to the object that owns the field being replaced
        /// </summary>
        private WeakReference<NotifyPropertyChangedBase> _model;

        /// <summary>
        /// The name of the field that contains the value
        /// </summary>
        private string _name;

        /// <summary>
        /// The value contained in the field
        /// </summary>
        private T _newValue;

        /// <summary>
        /// The old value contained in the field
        /// </summary>
        private T _oldValue;

        /// <summary>
        /// Only the model is checked for null; the name is stored as given.
        /// </summary>
        public FieldChange(T oldValue, T newValue, NotifyPropertyChangedBase model, string name)
        {
            if (model == null)
            {
                throw new SmartArgumentNullException(() => model);
            }

            _oldValue = oldValue;
            _newValue = newValue;
            _name = name;
            _model = new WeakReference<NotifyPropertyChangedBase>(model);
        }

        public override void Redo()
        {
            SetProperty(_newValue);
        }

        public override void Undo()
        {
            SetProperty(_oldValue);
        }

        private void SetProperty(T value)
        {
            // The value goes back through the property's setter; the undo engine is performing the
            // change, so the setter records no new step.
            NotifyPropertyChangedBase model;
            if (_model.TryGetTarget(out model))
            {
                model.GetType().GetProperty(_name)?.SetValue(model, value);
            }
        }
    }

} // LORVIVIO.Editor.Model namespace
