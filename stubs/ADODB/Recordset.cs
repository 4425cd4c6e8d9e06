// Stand-in for ADODB, the host's recordset library (see README.md): an in-memory Recordset with just
// the members that the viewer's conversion to and from DataTable calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ADODB
{
    public enum DataTypeEnum { adInteger = 3, adSingle = 4, adDate = 7, adBoolean = 11, adVariant = 12, adVarWChar = 202 }

    public class Field
    {
        private readonly Recordset owner;
        internal Field(Recordset owner, string name) { this.owner = owner; Name = name; }
        public string Name { get; }

        /// <summary>The value in the current record; Null where it was never assigned.</summary>
        public object Value
        {
            get => owner.Current.TryGetValue(Name, out object value) ? value : DBNull.Value;
            set => owner.Current[Name] = value;
        }
    }

    public class Fields : IEnumerable
    {
        private readonly Recordset owner;
        private readonly List<Field> fields = new List<Field>();
        internal Fields(Recordset owner) { this.owner = owner; }

        public Field this[string name] => fields.First(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        /// <summary>
        /// Type and size are ignored, so any field takes any value; ADO keeps them as Type and
        /// DefinedSize.
        /// </summary>
        public void Append(string name, DataTypeEnum type, int definedSize = 0) => fields.Add(new Field(owner, name));
        public IEnumerator GetEnumerator() => fields.GetEnumerator();
    }

    public class Recordset
    {
        private readonly List<Dictionary<string, object>> records = new List<Dictionary<string, object>>();
        private int position;

        public Recordset() { Fields = new Fields(this); }

        public Fields Fields { get; }
        public int RecordCount => records.Count;
        public bool EOF => position >= records.Count;

        internal Dictionary<string, object> Current
        {
            get
            {
                if (EOF) throw new InvalidOperationException("There is no current record: the recordset stands before its first or after its last record.");
                return records[position];
            }
        }

        public void Open() => position = 0;

        public void AddNew()
        {
            records.Add(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase));
            position = records.Count - 1;
        }

        /// <summary>
        /// Empty: values are stored as soon as they are assigned; in ADO, Update saves the current
        /// record's pending changes.
        /// </summary>
        public void Update() { }
        public void MoveFirst() => position = 0;
        public void MoveNext() => position++;
    }
}
