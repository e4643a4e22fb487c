using System.Collections.Generic;
using System.Text;

namespace library.data {
	public class CSVParser {
		/// <summary>
		/// The first row holds the keys; each later row becomes a map holding every key, where an
		/// empty or missing cell is null. Blank lines are skipped; null bytes give null.
		/// </summary>
		public List<Dictionary<string, object>> parseNew(byte[] bytes, bool trim) {
			if (bytes == null) {
				return null;
			}
			string[] lines = Encoding.UTF8.GetString(bytes).Split('\n');
			string[] keys = split(lines[0], trim);
			List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
			for (int i = 1; i < lines.Length; i++) {
				if (lines[i].Trim().Length == 0) {
					continue;
				}
				string[] cells = split(lines[i], trim);
				Dictionary<string, object> row = new Dictionary<string, object>();
				for (int k = 0; k < keys.Length; k++) {
					row[keys[k]] = (k < cells.Length && cells[k].Length > 0) ? cells[k] : null;
				}
				rows.Add(row);
			}
			return rows;
		}

		private string[] split(string line, bool trim) {
			string[] cells = line.TrimEnd('\r').Split(',');
			if (trim) {
				for (int i = 0; i < cells.Length; i++) {
					cells[i] = cells[i].Trim();
				}
			}
			return cells;
		}
	}
}
