/*
 * Hold what every report shares: a description set through AssetBase's SetPropertyValue mechanism,
 * and a table of which data sources the report supports. Both constructors build that table with
 * Local on and Network off, so subclasses only change the flags that differ. DataSourceCollection
 * sizes its array from the number of DataSource members and indexes it by each value's integer
 * form.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Editor.Command;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Model.Report
{
    /// <summary>
    /// Abstract base class for reports.
    /// </summary>
    public abstract class Report : AssetBase, IReport
    {
        #region Constructor(s)
        public Report()
            : base()
        {
            DataSourceModes = new DataSourceCollection();
            DataSourceModes[DataSource.Local] = true;
            DataSourceModes[DataSource.Network] = false;
        }

        public Report(String name, String desc)
            : base(name)
        {
            // Description goes through the property setter, so it takes the same SetPropertyValue
            // path as any later change instead of writing the field directly.
            this.Description = desc;
            DataSourceModes = new DataSourceCollection();
            DataSourceModes[DataSource.Local] = true;
            DataSourceModes[DataSource.Network] = false;
        }
        #endregion
        #region IReport Interface Properties
        /// <summary>
        /// Description for this report
        /// </summary>
        private string m_sDescription;
        public string Description
        {
            get
            {
                return m_sDescription;
            }
            set
            {
                // The lambda identifies the property to SetPropertyValue, while the delegate is
                // what actually stores the new value in the backing field.
                SetPropertyValue(value, () => this.Description,
                    new PropertySetDelegate(delegate(Object newValue)
                    {
                        m_sDescription = (String)newValue;
                    }
                ));
            }
        }
        #endregion
        #region Properties
        public DataSourceCollection DataSourceModes
        {
            get;
            private set;
        }
        #endregion
    } // Report
    #region DataSourceCollection Class

    /// <summary>
    /// Class containing the data sources the report supports.
    /// </summary>
    public class DataSourceCollection
    {
        #region Member Data
        private Boolean[] m_dataSources;
        #endregion
        #region Indexers
        /// <summary>
        /// Indexing operation used to access data source availability.
        /// </summary>
        /// <param name="index">Data source to access.</param>
        /// <returns>Availability of the queried data source.</returns>
        public Boolean this[DataSource index]
        {
            get
            {
                return m_dataSources[(int)index];
            }
            set
            {
                m_dataSources[(int)index] = value;
            }
        }
        #endregion
        #region Constructor(s)
        public DataSourceCollection()
        {
            // The array length is the number of DataSource members and every entry starts false;
            // an enum value whose integer form is at or past that length throws
            // IndexOutOfRangeException in the indexer. With two members valued 0 and 1, the length
            // is 2 and both fit.
            m_dataSources = new Boolean[Enum.GetValues(typeof(DataSource)).Length];
        }
        #endregion
    } // DataSourceCollection
    #endregion
}
