// Stands in for the maker's own import library (EnovaDocumentLib / DokumentLibraryCore), which is not available;
// written from its callers in src/ (src/Dachy/Rozliczenie/SchematRozliczeniaWorker.cs). XML layout: see Erp.cs.

using System;
using System.Data;

#pragma warning disable CS8981 // the library's own lower-case type names

namespace DokumentLibraryCore
{
    // The import schemas of the data file (element ImportSchemat).
    public class dsSchematyImportu : DataSet
    {
        public dsSchematyImportu()
        {
            DataSetName = "dsSchematyImportu";
            ImportSchemat = new ImportSchematDataTable();
            Tables.Add(ImportSchemat);
        }

        public ImportSchematDataTable ImportSchemat { get; private set; }

        // Loads the schemas from the file conn names (replacing any loaded before).
        public void Init(string conn)
        {
            DataSet source = ErpXml.Read(conn, new ImportSchematDataTable());
            ImportSchemat.Clear();
            foreach (DataRow row in source.Tables["ImportSchemat"].Rows)
            {
                ImportSchemat.ImportRow(row);
            }
            AcceptChanges();
        }

        public class ImportSchematDataTable : ErpTable<ImportSchematRow>
        {
            public ImportSchematDataTable()
                : base("ImportSchemat", builder => new ImportSchematRow(builder))
            {
                ErpXml.AddColumn(this, "Isc_Id", typeof(int), 0);
                ErpXml.AddColumn(this, "Isc_Name", typeof(string), "");
            }
        }

        public class ImportSchematRow : DataRow
        {
            internal ImportSchematRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public int Isc_Id
            {
                get { return (int)this["Isc_Id"]; }
            }

            public string Isc_Name
            {
                get { return (string)this["Isc_Name"]; }
            }
        }

        // What saveToERP gives back for one settlement: the ID and number of the document made (-99 on failure).
        public class ImportResoult
        {
            public ImportResoult(int id, string numer)
            {
                Id = id;
                Numer = numer;
            }

            public int Id { get; private set; }

            public string Numer { get; private set; }
        }
    }
}
