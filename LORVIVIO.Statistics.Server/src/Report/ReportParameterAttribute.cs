using System;

namespace LORVIVIO.Statistics.Server.Report
{
    /// <summary>
    /// When applied to a report parameter this attribute tells 
    /// the reporting service to check if an additional user defined
    /// method should be called to complete and host validation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ReportParameterAttribute : Attribute
    {
        /// <summary>
        /// Indicates whether this parameter is required
        /// for the report or not.
        /// </summary>
        public Boolean Required { get; set; }

        /// <summary>
        /// The name of the method to call to perform additional
        /// validation on the parameter.
        /// </summary>
        public String ValidationMethodName { get; private set; }

        /// <summary>
        /// The type that declares the validation method for the parameter.
        /// </summary>
        public Type ValidationDeclaringType { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportParameterAttribute"/> class.
        /// </summary>
        public ReportParameterAttribute()
        {            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportParameterAttribute"/> class.
        /// </summary>
        /// <param name="validationMethodName">
        /// The name of the method to call to perform additional
        /// validation on the parameter.
        /// </param>
        /// <param name="validationDeclaringType">
        /// The type that declares the validation method for the parameter.
        /// </param>
        public ReportParameterAttribute(String validationMethodName, Type validationDeclaringType)
        {
            // These are only set through this constructor; the parameterless form leaves both
            // null, meaning there is no extra validation.
            this.ValidationMethodName = validationMethodName;
            this.ValidationDeclaringType = validationDeclaringType;
        }
    } // ReportParameterAttribute
}
