// Stands in for the Microsoft Excel application (ProgId "Excel.Application"): workbooks of named
// worksheets whose cells keep the values written into them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace OfficeHosts.Excel
{
    /// <summary>
    /// Excel's application object.
    /// </summary>
    [ProgId("Excel.Application")]
    public class Application
    {
        public Application()
        {
            this.Workbooks = new Workbooks();
        }

        public String Name { get { return "Microsoft Excel"; } }

        public String Version { get { return "16.0"; } }

        public bool Visible { get; set; }

        public Workbooks Workbooks { get; private set; }

        /// <summary>
        /// True once Quit has been called.
        /// </summary>
        public bool HasQuit { get; private set; }

        public void Quit()
        {
            this.HasQuit = true;
        }
    }

    /// <summary>
    /// The open workbooks; Item takes a one-based number or a name.
    /// </summary>
    public class Workbooks
    {
        private readonly List<Workbook> _workbooks = new List<Workbook>();

        public int Count { get { return _workbooks.Count; } }

        /// <summary>
        /// A new workbook named BookN with the default three sheets, Sheet1 active.
        /// </summary>
        public Workbook Add()
        {
            Workbook workbook = new Workbook("Book" + (_workbooks.Count + 1));
            _workbooks.Add(workbook);
            return workbook;
        }

        public Workbook Item(object index)
        {
            return Collection.Find(_workbooks, index, w => w.Name);
        }
    }

    public class Workbook
    {
        public Workbook(String name)
        {
            this.Name = name;
            this.Worksheets = new Worksheets();
            for (int i = 1; i <= 3; ++i)
                this.Worksheets.Insert(i - 1, "Sheet" + i);
        }

        public String Name { get; private set; }

        public Worksheets Worksheets { get; private set; }
    }

    /// <summary>
    /// The sheets of a workbook; the indexer takes a one-based number or a name. Add puts the new
    /// sheet before the active one and makes it active, as Excel does.
    /// </summary>
    public class Worksheets
    {
        private readonly List<Worksheet> _sheets = new List<Worksheet>();
        private Worksheet _active;

        public int Count { get { return _sheets.Count; } }

        public Worksheet this[object index]
        {
            get { return Collection.Find(_sheets, index, s => s.Name); }
        }

        public Worksheet Add()
        {
            int position = (_active == null ? 0 : _sheets.IndexOf(_active));
            String name = "Sheet" + (_sheets.Count + 1);
            while (_sheets.Any(s => String.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)))
                name += "_";
            _active = this.Insert(position, name);
            return _active;
        }

        internal Worksheet Insert(int position, String name)
        {
            Worksheet sheet = new Worksheet(this, name);
            _sheets.Insert(position, sheet);
            if (_active == null)
                _active = sheet;
            return sheet;
        }

        internal void Remove(Worksheet sheet)
        {
            if (_sheets.Count == 1)
                throw new COMException("A workbook must contain at least one visible worksheet.");
            _sheets.Remove(sheet);
            if (_active == sheet)
                _active = _sheets[0];
        }
    }

    /// <summary>
    /// A worksheet: its cells by address ("B2").
    /// </summary>
    public class Worksheet
    {
        private readonly Worksheets _parent;
        private String _name;

        internal Worksheet(Worksheets parent, String name)
        {
            _parent = parent;
            _name = name;
            this.Cells = new Dictionary<String, object>(StringComparer.OrdinalIgnoreCase);
        }

        public String Name
        {
            get { return _name; }
            set
            {
                if (String.IsNullOrEmpty(value) || value.Length > 31)
                    throw new COMException("The sheet name is not valid: '" + value + "'.");
                _name = value;
            }
        }

        /// <summary>
        /// Values written into the cells, by address.
        /// </summary>
        public Dictionary<String, object> Cells { get; private set; }

        public void Delete()
        {
            _parent.Remove(this);
        }

        /// <summary>
        /// The range of one cell or a block ("A1" or "A1:C3").
        /// </summary>
        public Range Range(String cell)
        {
            return new Range(this, cell);
        }
    }

    /// <summary>
    /// A cell or block of cells. Value2 of a block reads and writes object[rows, columns].
    /// </summary>
    public class Range
    {
        private readonly Worksheet _sheet;
        private readonly int _firstRow, _firstColumn, _lastRow, _lastColumn;

        internal Range(Worksheet sheet, String address)
        {
            _sheet = sheet;
            String[] corners = address.Replace("$", "").Split(':');
            ParseCell(corners[0], out _firstRow, out _firstColumn);
            if (corners.Length > 1)
                ParseCell(corners[1], out _lastRow, out _lastColumn);
            else
            {
                _lastRow = _firstRow;
                _lastColumn = _firstColumn;
            }
        }

        public object Value2
        {
            get
            {
                if (_firstRow == _lastRow && _firstColumn == _lastColumn)
                    return this.Read(_firstRow, _firstColumn);
                object[,] values = new object[_lastRow - _firstRow + 1, _lastColumn - _firstColumn + 1];
                for (int r = _firstRow; r <= _lastRow; ++r)
                    for (int c = _firstColumn; c <= _lastColumn; ++c)
                        values[r - _firstRow, c - _firstColumn] = this.Read(r, c);
                return values;
            }
            set
            {
                object[,] values = value as object[,];
                for (int r = _firstRow; r <= _lastRow; ++r)
                {
                    for (int c = _firstColumn; c <= _lastColumn; ++c)
                    {
                        object cell = (values != null ? values[r - _firstRow, c - _firstColumn] : value);
                        if (cell == null)
                            _sheet.Cells.Remove(Address(r, c));
                        else
                            _sheet.Cells[Address(r, c)] = cell;
                    }
                }
            }
        }

        private object Read(int row, int column)
        {
            object value;
            return (_sheet.Cells.TryGetValue(Address(row, column), out value) ? value : null);
        }

        private static void ParseCell(String cell, out int row, out int column)
        {
            int i = 0;
            column = 0;
            while (i < cell.Length && Char.IsLetter(cell[i]))
                column = column * 26 + (Char.ToUpperInvariant(cell[i++]) - 'A' + 1);
            if (column == 0 || !Int32.TryParse(cell.Substring(i), out row) || row < 1)
                throw new COMException("Not a cell address: '" + cell + "'.");
        }

        private static String Address(int row, int column)
        {
            String letters = String.Empty;
            for (int c = column; c > 0; c = (c - 1) / 26)
                letters = (char)('A' + (c - 1) % 26) + letters;
            return letters + row;
        }
    }

    /// <summary>
    /// Looks up an item of an Office collection by one-based number or by name.
    /// </summary>
    internal static class Collection
    {
        public static T Find<T>(IList<T> items, object index, Func<T, String> name)
        {
            String key = index as String;
            if (key != null)
            {
                foreach (T item in items)
                {
                    if (String.Equals(name(item), key, StringComparison.OrdinalIgnoreCase))
                        return item;
                }
            }
            else
            {
                int number = Convert.ToInt32(index);
                if (number >= 1 && number <= items.Count)
                    return items[number - 1];
            }
            throw new COMException("The requested member of the collection does not exist.");
        }
    }
}
