using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Editor;
using IConfigProvider = LORVIVIO.Configuration.IConfigProvider;
using LORVIVIO.Editor.Controls;
using LORVIVIO.Editor.Controls.Settings;
using LORVIVIO.Editor.Model;
using LORVIVIO.TechArt.Interop.Perforce;
using LORVIVIO.TechArt.UI.Extensions;
using LORVIVIO.TechArt.UI.Utilities;

namespace LORVIVIO.TechArt.UI
{
    /// <summary>
    /// Represents the base class that all developer application view models must inherit from.
    /// </summary>
    public class ViewModelBase : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Gets the current <see cref="RsApplication" /> instance for the current application domain.
        /// </summary>
        [Browsable(false)]
        public static RsApplication Application
        {
            get
            {
                return ApplicationUtilities.Current;
            }
        }

        /// <summary>
        /// Gets the object containing the command line options that where passed into this application.
        /// </summary>
        [Browsable(false)]
        public static CommandOptions CommandOptions
        {
            get
            {
                return ApplicationUtilities.CommandOptions;
            }
        }

        /// <summary>
        /// Gets the loaded config provider that was setup for this application.
        /// </summary>
        [Browsable(false)]
        public static IConfigProvider ConfigProvider
        {
            get
            {
                return ApplicationUtilities.ConfigProvider;
            }
        }
       
        /// <summary>
        /// Gets the logger implementation to be used when logging during execution of this application.
        /// </summary>
        [Browsable(false)]
        public ILog Log
        {
            get
            {
                return ApplicationUtilities.Log;
            }
        }

        /// <summary>
        /// Gets the message box service object that is used to display message boxes.
        /// </summary>
        [Browsable(false)]
        public static IMessageBoxService MessageBoxService
        {
            get
            {
                return ApplicationUtilities.MessageBoxService;
            }
        }

        /// <summary>
        /// Gets the perforce session currently being used.
        /// </summary>
        [Browsable(false)]
        public static Interop.Perforce.PerforceSession Perforce
        {
            get
            {
                return ApplicationUtilities.Perforce;
            }
        }

        /// <summary>
        /// Gets the view-model that represents the global settings for the current application.
        /// </summary>
        [Browsable(false)]
        public static ISettingsStore SettingsStore
        {
            get
            {
                return ApplicationUtilities.SettingsStore;
            }
        }

        /// <summary>
        /// Gets the tokenizer to be used to tokenize localisation files for the software.
        /// </summary>
        public static Tokenizer Tokenizer
        {
            get
            {
                // This lazy creation is not locked, so two threads arriving together may each
                // build a Tokenizer and only the last one stored is kept.
                if (ViewModelBase._tokenizer == null)
                {
                    ViewModelBase._tokenizer = new Tokenizer(ConfigProvider);
                }
                return ViewModelBase._tokenizer;
            }
        }

        [Browsable(false)]
        public PerforceClient PerforceClient
        {
            get
            {
                return ApplicationUtilities.PerforceClient;
            }
        }

        /// <summary>
        /// Marks the specified settings group as dirty and invokes the
        /// <see cref="NotifyPropertyChanged"/> method for the specified property name.
        /// </summary>
        /// <typeparam name="T">The type for the <paramref name="value"/> parameter.</typeparam>
        /// <param name="key">The key this setting should be stored against.</param>
        /// <param name="value">The value for the property.</param>
        /// <param name="name">The caller member name.</param>
        public void SetProperty<T>(SettingStoreKey key, T value,
            [CallerMemberName] string name = "")
        {
            // The value goes to the settings store, not a field; the getter has to read it back
            // from the store using the same key.
            SettingsStore.SetSetting<T>(key, value);
            this.NotifyPropertyChanged(name);
        }

        /// <summary>
        /// Passes in the old value and new value to the undo engine to add an undo event when its not null otherwise just sets the value as normal
        /// </summary>
        protected bool SetPropertyWithUndo<T>(
            UndoEngine undoEngine,
            ref T field,
            T value,
            [CallerMemberName] string name = "",
            bool undo = true)
        {
            // Skipped while the undo engine replays an event, so undoing or redoing does not
            // record a new undo event.
            if (undo && undoEngine != null && !undoEngine.PerformingEvent)
            {
                // The event is recorded even when the value is unchanged, before SetProperty
                // compares the two.
                undoEngine.CreateUndoEvent<T>(field, value, this, name);
            }

            return base.SetProperty<T>(ref field, value, name);
        }

        // A shared Tokenizer across all ViewModels for efficiency.
        private static Tokenizer _tokenizer;
    }

    /// <summary>
    /// Represents the application developer base view-model class that provides access to the parent application user interface and also keeps a
    /// reference to the model so that the model's properties can be easily accessed from the view-model.
    /// </summary>
    /// <typeparam name="T">
    /// The type for the model this view model wraps.
    /// </typeparam>
    public class ViewModelBase<T> : ViewModelBase
    {
        /// <summary>
        /// Gets or protected sets the model this view-model is wrapping.
        /// </summary>
        [Browsable(false)]
        public T Model
        {
            get;
            protected set;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ViewModelBase{T}"/> class based off the specified model.
        /// </summary>
        /// <param name="model">
        /// The model this view-model wraps.
        /// </param>
        public ViewModelBase(T model)
        {
            this.Model = model;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ViewModelBase{T}"/> class based off the specified model,
        /// raising the model's property changes on this view-model when asked to.
        /// </summary>
        /// <param name="model">
        /// The model this view-model wraps.
        /// </param>
        /// <param name="forwardPropertyChanges">
        /// A value indicating whether property changes of the model are raised on this view-model.
        /// </param>
        public ViewModelBase(T model, bool forwardPropertyChanges)
            : this(model)
        {
            if (forwardPropertyChanges && model is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged += (sender, e) => this.NotifyPropertyChanged(e.PropertyName);
            }
        }

        /// <summary>
        /// Gets or sets the text shown for this view-model.
        /// </summary>
        public string Text
        {
            get { return this._text; }
            set { this.SetProperty(ref this._text, value); }
        }

        /// <summary>
        /// Backing field for <see cref="Text"/>.
        /// </summary>
        private string _text;
        
        /// <summary>
        /// Passes in the old value and new value to the undo engine to add an undo event when its not null otherwise just sets the value as normal
        /// </summary>
        protected bool SetPropertyOnModelWithUndo<T2>(
            UndoEngine undoEngine,
            T2 value,
            [CallerMemberName] string modelPropertyName = "",
            [CallerMemberName] string name = "",
            bool undo = true)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            // Both names default to the caller's member name, so by default the view-model
            // property must have the same name as the model property.
            PropertyInfo property = this.Model.GetType().GetProperty(modelPropertyName, flags);
            if (property == null)
            {
                // A missing model property is reported as no change rather than thrown.
                return false;
            }

            // This cast throws when the model property type does not convert to T2.
            T2 field = (T2)property.GetValue(this.Model);
            if (undo && undoEngine != null && !undoEngine.PerformingEvent)
            {
                undoEngine.CreateUndoEvent<T2>(field, value, this, name);
            }

            // Object.Equals handles null on either side, so setting null over null is no change
            // and raises no notification.
            bool result = !Object.Equals(field, value);
            if (result)
            {
                property.SetValue(this.Model, value, null);
                base.NotifyPropertyChanged(name);
            }

            return result;
        }
    } // LORVIVIO.TechArt.UI.ViewModelBase{T} {Class}
} // LORVIVIO.TechArt.UI {Namespace}
