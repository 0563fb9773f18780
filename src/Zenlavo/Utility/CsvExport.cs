namespace Zenlavo.Utility {
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    public class CsvExport {
        private string _columnSeparator;
        private bool _includeSeparatorLine;
        private List<string> _columns;
        private List<Dictionary<string, object>> _rows;

        public CsvExport(string columnSeparator, bool includeSeparatorLine) {
            _columnSeparator = columnSeparator;
            _includeSeparatorLine = includeSeparatorLine;
            _columns = new List<string>();
            _rows = new List<Dictionary<string, object>>();
        }

        /// <summary>
        /// Sets a cell in the last added row, so AddRow must come first or the index -1 throws. A
        /// new column is appended, keeping first-seen order.
        /// </summary>
        public object this[string column] {
            set {
                if (!_columns.Contains(column)) {
                    _columns.Add(column);
                }
                _rows[_rows.Count - 1][column] = value;
            }
        }

        public void AddRow() {
            _rows.Add(new Dictionary<string, object>());
        }

        public string Export(bool includeHeaderLine) {
            List<string> lines = new List<string>();
            if (_includeSeparatorLine) {
                // A leading sep= line names the separator for spreadsheet programs that read it.
                lines.Add("sep=" + _columnSeparator);
            }
            if (includeHeaderLine) {
                lines.Add(string.Join(_columnSeparator, _columns.ConvertAll(Quote)));
            }
            foreach (Dictionary<string, object> row in _rows) {
                // A cell the row never set comes out empty, the same as null.
                lines.Add(string.Join(_columnSeparator, _columns.ConvertAll(column => Quote(row.TryGetValue(column, out object value) ? value : null))));
            }
            // Every line ends with CRLF, the last one included.
            return string.Concat(lines.ConvertAll(line => line + "\r\n"));
        }

        private string Quote(object value) {
            string text = value == null || value is DBNull ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
            // Quotes text holding the separator, a quote or a line break, and doubles inner
            // quotes: x"y becomes "x""y".
            if (text.Contains(_columnSeparator) || text.IndexOfAny(new char[] { '"', '\r', '\n' }) >= 0) {
                return "\"" + text.Replace("\"", "\"\"") + "\"";
            }
            return text;
        }
    }
}
