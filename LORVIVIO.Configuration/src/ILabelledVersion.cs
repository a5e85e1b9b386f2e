namespace LORVIVIO.Configuration
{
    using System;
    
    /// <summary>
    /// 
    /// </summary>
    public interface ILabelledVersion : IVersion, IComparable<IVersion>
    {
        /// <summary>
        /// The label name associated with this build
        /// </summary>
        string LabelName { get; }
    } // ILabelledVersion
} // LORVIVIO.Configuration
