using System;

namespace LORVIVIO.Pipeline.Core
{

    /// <summary>
    /// An object that carries named parameters.
    /// </summary>
    public interface IHasParameters
    {
        /// <summary>
        /// Determines whether a parameter has been set.
        /// </summary>
        bool HasParameter(String name);

        /// <summary>
        /// Sets the value of a parameter.
        /// </summary>
        void SetParameter<T>(String name, T value);

        /// <summary>
        /// Sets the value of a parameter.
        /// </summary>
        void SetParameter(String name, Object value);

        /// <summary>
        /// Gets the value of a parameter, or defaultValue if it is not set.
        /// </summary>
        T GetParameter<T>(String name, T defaultValue);

        /// <summary>
        /// Gets the value of a parameter, or defaultValue if it is not set.
        /// </summary>
        Object GetParameter(String name, Object defaultValue);
    } // IHasParameters interface

} // LORVIVIO.Pipeline.Core namespace
