// Stand-in for the ReadWriteCsv library (CsvFileReader, CsvFileWriter, CsvRow): comma-separated rows, one a line,
// where a field holding a comma or a quote is quoted and its quotes doubled.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ReadWriteCsv
{
	/// <summary>One row of fields.</summary>
	public class CsvRow : List<string>
	{
	}

	public class CsvFileReader : StreamReader
	{
		public CsvFileReader(Stream stream) : base(stream) { }

		/// <summary>Reads the next row into row (its fields replaced); false at the end.</summary>
		public bool ReadRow(CsvRow row)
		{
			string line = ReadLine();
			if (null == line) return false;
			row.Clear();
			var field = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < line.Length; ++i)
			{
				char c = line[i];
				if (quoted && '"' == c && i + 1 < line.Length && '"' == line[i + 1]) { field.Append('"'); ++i; }
				else if ('"' == c) quoted = !quoted;
				else if (',' == c && !quoted) { row.Add(field.ToString()); field.Clear(); }
				else field.Append(c);
			}
			row.Add(field.ToString());
			return true;
		}
	}

	public class CsvFileWriter : StreamWriter
	{
		public CsvFileWriter(string path) : base(path) { }

		public void WriteRow(CsvRow row)
		{
			for (int i = 0; i < row.Count; ++i)
			{
				string field = row[i] ?? string.Empty;
				if (0 < i) Write(',');
				if (0 <= field.IndexOfAny(new[] { ',', '"' })) Write('"' + field.Replace("\"", "\"\"") + '"');
				else Write(field);
			}
			WriteLine();
		}
	}
}
