//Stand-in for the LumenWorks CSV reader, which no package registry here serves.
//It holds only the members Program calls and hands the parsing on to the framework's TextFieldParser.
using System.IO;
using Microsoft.VisualBasic.FileIO;

namespace LumenWorks.Framework.IO.Csv
{
    public class CsvReader
    {
        private TextFieldParser parser;
        private bool hasHeaders;
        private string[] headers;
        private string[] fields = new string[0];

        public CsvReader(TextReader reader, bool hasHeaders)
        {
            parser = new TextFieldParser(reader);
            parser.SetDelimiters(",");
            parser.HasFieldsEnclosedInQuotes = true;
            this.hasHeaders = hasHeaders;
        }

        public int FieldCount
        {
            get { return fields.Length; }
        }

        public string this[int field]
        {
            get { return fields[field]; }
        }

        public string[] GetFieldHeaders()
        {
            //The header row is read once, before the first record.
            if (headers == null)
            {
                headers = new string[0];
                if (hasHeaders)
                {
                    headers = parser.ReadFields();
                }
            }
            return headers;
        }

        public bool ReadNextRecord()
        {
            GetFieldHeaders();
            string[] next = parser.ReadFields();
            if (next == null)
            {
                return false;
            }
            fields = next;
            return true;
        }
    }
}
