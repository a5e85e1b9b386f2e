/*
 * Keeps a collection of Record rows and the columns of a DataGrid in step. Each key in a row's
 * dictionary becomes a text column bound two-way to Properties[key]. The column is added only the
 * first time its key appears. An "Analogies" column is added in the constructor and again after
 * Clear. Clear unbinds and removes every column, empties the rows and restores "Analogies".
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Base.Collections;
using System.Windows.Controls;
using System.Windows.Data;

namespace LORVIVIO.MaxUtils
{
    public class MaterialComparatorModel
    {
        #region Properties
        public ObservableCollection<Record> Records
        {
            get;
            set;
        }
        #endregion // Properties

        public MaterialComparatorModel(ref DataGrid dg)
        {
            m_dg = dg;
            Records = new ObservableCollection<Record>();

            AddColumn("Analogies");
        }

        public void AddColumn(string name)
        {
            // For the key "fresnel" the path is Properties[fresnel], an indexer lookup into the
            // row's dictionary.
            Binding bd = new Binding(String.Format("Properties[{0}]", name));
            bd.Mode = BindingMode.TwoWay;
            m_dg.Columns.Add(new DataGridTextColumn
            {
                Header = name,
                Binding = bd
            });
        }

        public void AddRow(string name, MaxDictionary cols)
        {
            Record row = new Record(name);
            foreach (var colPair in cols)
            {
                row.Set(colPair.Key, colPair.Value);

                List<DataGridColumn> columnsList = new List<DataGridColumn>(m_dg.Columns);
                // Columns are matched by header text, so a key seen in an earlier row gets no
                // second column.
                if (columnsList.FindIndex(dgc => dgc.Header as string == colPair.Key) == -1)
                {
                    AddColumn(colPair.Key);
                }

            }
            Records.Add(row);
        }

        public void Clear()
        {
            // The loop casts every column to DataGridTextColumn, which matches the kind AddColumn
            // creates.
            foreach (DataGridTextColumn dgCol in m_dg.Columns)
            {
                dgCol.Binding = new Binding(null);
            }
            m_dg.Columns.Clear();
             System.GC.Collect();

            Records.Clear();
            AddColumn("Analogies");
        }
        #region Member Data
        private DataGrid m_dg;
        #endregion // Member Data
    }
}
