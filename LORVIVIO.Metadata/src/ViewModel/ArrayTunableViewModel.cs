/*
 * Builds the editor view model for an array tunable on top of the hierarchical one. For arrays
 * whose element type is not scalar, it also lays out the elements' fields column by column, both
 * as per-field collections and as a DataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using LORVIVIO.Base;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Editor;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.ViewModel
{
    public class ArrayTunableViewModel
        : HierarchicalTunableViewModel
    {
        /// <summary>
        /// True when the element type in the array definition does not implement IMemberScalar;
        /// Model.Definition must be an ArrayMember, because the as-cast yields null otherwise.
        /// </summary>
        public bool IsArrayOfStructures
        {
            get
            {
                ArrayMember def = this.Model.Definition as Parser.ArrayMember;
                return !(def.ElementType is IMemberScalar);
            }
        }

        /// <summary>
        /// Maps each field name to that field's view models, one per element, in element order; for
        /// example, two elements with fields x and y give x → [x0, x1] and y → [y0, y1].
        /// </summary>
        public Dictionary<string, ObservableCollection<ITunableViewModel>> Data
        {
            get;
            protected set;
        }

        /// <summary>
        /// Holds the same fields as a table, with one row per element, one column per field name,
        /// and each cell holding that field's view model.
        /// </summary>
        public DataTable Data2
        {
            get;
            protected set;
        }

        #region Constructor
        public ArrayTunableViewModel(ITunableViewModel parent, ITunableArray tunable)
            : base(parent, tunable)
        {
            // Runs after the base constructor has filled Members, which InitData reads; arrays of
            // scalars leave Data and Data2 null.
            if (IsArrayOfStructures)
            {
                InitData();
            }
        }
        #endregion // Constructor

        #region Initialisation Functions
        private void InitData()
        {
            this.Data = new Dictionary<string, ObservableCollection<ITunableViewModel>>();
            foreach (KeyValuePair<string, ITunableViewModel> member in this.Members)
            {
                // Relies on every element view model being a StructureTunableViewModel, which
                // IsArrayOfStructures is the guard for.
                StructureTunableViewModel sti = member.Value as StructureTunableViewModel;
                foreach (KeyValuePair<string, ITunableViewModel> field in sti.Members)
                {
                    if (this.Data.ContainsKey(field.Key))
                    {
                        this.Data[field.Key].Add(field.Value);
                    }
                    else
                    {
                        this.Data[field.Key] = new ObservableCollection<ITunableViewModel>();
                        this.Data[field.Key].Add(field.Value);
                    }
                }
            }

            this.Data2 = new DataTable();
            foreach (KeyValuePair<string, ITunableViewModel> member in this.Members)
            {
                StructureTunableViewModel sti = member.Value as StructureTunableViewModel;
                DataRow row = this.Data2.NewRow();
                row.BeginEdit();
                
                foreach (KeyValuePair<string, ITunableViewModel> field in sti.Members)
                {
                    // Columns are added as field names first appear, so a field missing from
                    // earlier elements still gets a column, and those earlier rows stay empty in
                    // it.
                    if (!this.Data2.Columns.Contains(field.Key))
                    {
                        this.Data2.Columns.Add(field.Key);
                    }
                    DataColumn col = this.Data2.Columns[field.Key];
                    row[col] = field.Value;
                }

                row.EndEdit();
                this.Data2.Rows.Add(row);
            }
        }
        #endregion // Initialisation Functions
    }

} // LORVIVIO.Metadata.ViewModel namespace
