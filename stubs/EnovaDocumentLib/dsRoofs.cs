// Stands in for the maker's own import library (EnovaDocumentLib / DokumentLibraryCore), which is not available;
// written from its callers in src/ (src/Dachy/Rozliczenie/FakturaRozliczenia.cs). XML layout: see Erp.cs.

using System;
using System.Collections.Generic;
using System.Data;

#pragma warning disable CS8981 // the library's own lower-case type names

namespace DokumentLibraryCore
{
    // The roofs-production data of the file Erp.conn names: a schema's settlements (Rozliczenia), the items of one
    // settlement (Pozycje) and the material sub-items of one item (SubPozycje). A subclass writes each settlement
    // into the ERP (saveToERP).
    public abstract class dsRoofs : DataSet
    {
        private DataSet source;

        protected dsRoofs()
        {
            DataSetName = "dsRoofs";
            Rozliczenia = new RozliczeniaDataTable();
            Pozycje = new PozycjeDataTable();
            SubPozycje = new SubPozycjeDataTable();
            Tables.Add(Rozliczenia);
            Tables.Add(Pozycje);
            Tables.Add(SubPozycje);
        }

        public RozliczeniaDataTable Rozliczenia { get; private set; }

        public PozycjeDataTable Pozycje { get; private set; }

        public SubPozycjeDataTable SubPozycje { get; private set; }

        // Writes one settlement into the ERP.
        public abstract dsSchematyImportu.ImportResoult saveToERP(RozliczeniaRow rozliczenie, dsSchematyImportu.ImportSchematRow schemat);

        // Reads the file (Erp.conn) afresh, fills Rozliczenia with the settlements of the schema (SchematId = Isc_Id)
        // and calls saveToERP for each, in the file's order. The maker's meaning of the four flags is not known; the
        // stand-in takes them and does not use them.
        public List<dsSchematyImportu.ImportResoult> importSchemat(dsSchematyImportu.ImportSchematRow schemat, bool option1, bool option2, bool option3, bool option4)
        {
            if (schemat == null)
            {
                throw new ArgumentNullException("schemat");
            }
            source = ReadSource();
            Rozliczenia.Clear();
            Pozycje.Clear();
            SubPozycje.Clear();
            foreach (RozliczeniaRow row in source.Tables["Rozliczenia"].Rows)
            {
                if (row.SchematId == schemat.Isc_Id)
                {
                    Rozliczenia.ImportRow(row);
                }
            }
            AcceptChanges();

            List<dsSchematyImportu.ImportResoult> results = new List<dsSchematyImportu.ImportResoult>();
            foreach (RozliczeniaRow rozliczenie in new List<RozliczeniaRow>(Rozliczenia))
            {
                results.Add(saveToERP(rozliczenie, schemat));
            }
            return results;
        }

        // Fills Pozycje with the items of the settlement rozliczenieId.
        public void getPozycje(dsSchematyImportu.ImportSchematRow schemat, int rozliczenieId)
        {
            Pozycje.Clear();
            foreach (PozycjeRow row in Source.Tables["Pozycje"].Rows)
            {
                if (row.RozliczenieId == rozliczenieId)
                {
                    Pozycje.ImportRow(row);
                }
            }
            Pozycje.AcceptChanges();
        }

        // Fills SubPozycje with the material sub-items of the item itemId.
        public void getSubPozycje(dsSchematyImportu.ImportSchematRow schemat, int itemId)
        {
            SubPozycje.Clear();
            foreach (SubPozycjeRow row in Source.Tables["SubPozycje"].Rows)
            {
                if (row.PozycjaId == itemId)
                {
                    SubPozycje.ImportRow(row);
                }
            }
            SubPozycje.AcceptChanges();
        }

        // The file's data, as read by the last importSchemat (read now if there was none).
        private DataSet Source
        {
            get
            {
                if (source == null)
                {
                    source = ReadSource();
                }
                return source;
            }
        }

        private static DataSet ReadSource()
        {
            return ErpXml.Read(Erp.conn, new RozliczeniaDataTable(), new PozycjeDataTable(), new SubPozycjeDataTable());
        }

        public class RozliczeniaDataTable : TypedTableBase<RozliczeniaRow>
        {
            public RozliczeniaDataTable()
            {
                TableName = "Rozliczenia";
                ErpXml.AddColumn(this, "Id", typeof(int), 0);
                ErpXml.AddColumn(this, "SchematId", typeof(int), 0);
                ErpXml.AddColumn(this, "RepositoryId", typeof(int), 0);
                ErpXml.AddColumn(this, "Description", typeof(string), "");
                ErpXml.AddColumn(this, "NumberString", typeof(string), "");
            }

            protected override Type GetRowType()
            {
                return typeof(RozliczeniaRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new RozliczeniaRow(builder);
            }

            protected override DataTable CreateInstance()
            {
                return new RozliczeniaDataTable();
            }
        }

        public class RozliczeniaRow : DataRow
        {
            internal RozliczeniaRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public int Id
            {
                get { return (int)this["Id"]; }
                set { this["Id"] = value; }
            }

            public int SchematId
            {
                get { return (int)this["SchematId"]; }
                set { this["SchematId"] = value; }
            }

            public int RepositoryId
            {
                get { return (int)this["RepositoryId"]; }
                set { this["RepositoryId"] = value; }
            }

            public string Description
            {
                get { return (string)this["Description"]; }
                set { this["Description"] = value; }
            }

            public string NumberString
            {
                get { return (string)this["NumberString"]; }
                set { this["NumberString"] = value; }
            }
        }

        public class PozycjeDataTable : TypedTableBase<PozycjeRow>
        {
            public PozycjeDataTable()
            {
                TableName = "Pozycje";
                ErpXml.AddColumn(this, "Id", typeof(int), 0);
                ErpXml.AddColumn(this, "RozliczenieId", typeof(int), 0);
                ErpXml.AddColumn(this, "ItemId", typeof(int), 0);
                ErpXml.AddColumn(this, "Quantity", typeof(double), 0.0);
                ErpXml.AddColumn(this, "OrderLineId", typeof(int), 0);
                ErpXml.AddColumn(this, "OrderId", typeof(int), 0);
                ErpXml.AddColumn(this, "Foil", typeof(bool), false);
            }

            protected override Type GetRowType()
            {
                return typeof(PozycjeRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new PozycjeRow(builder);
            }

            protected override DataTable CreateInstance()
            {
                return new PozycjeDataTable();
            }
        }

        public class PozycjeRow : DataRow
        {
            internal PozycjeRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public int Id
            {
                get { return (int)this["Id"]; }
                set { this["Id"] = value; }
            }

            public int RozliczenieId
            {
                get { return (int)this["RozliczenieId"]; }
                set { this["RozliczenieId"] = value; }
            }

            public int ItemId
            {
                get { return (int)this["ItemId"]; }
                set { this["ItemId"] = value; }
            }

            public double Quantity
            {
                get { return (double)this["Quantity"]; }
                set { this["Quantity"] = value; }
            }

            public int OrderLineId
            {
                get { return (int)this["OrderLineId"]; }
                set { this["OrderLineId"] = value; }
            }

            public int OrderId
            {
                get { return (int)this["OrderId"]; }
                set { this["OrderId"] = value; }
            }

            public bool Foil
            {
                get { return (bool)this["Foil"]; }
                set { this["Foil"] = value; }
            }
        }

        public class SubPozycjeDataTable : TypedTableBase<SubPozycjeRow>
        {
            public SubPozycjeDataTable()
            {
                TableName = "SubPozycje";
                ErpXml.AddColumn(this, "Id", typeof(int), 0);
                ErpXml.AddColumn(this, "PozycjaId", typeof(int), 0);
                ErpXml.AddColumn(this, "MaterialId", typeof(int), 0);
                ErpXml.AddColumn(this, "ProductQuantity", typeof(double), 0.0);
                ErpXml.AddColumn(this, "Quantity", typeof(double), 0.0);
                ErpXml.AddColumn(this, "MaterialClosed", typeof(bool), false);
            }

            protected override Type GetRowType()
            {
                return typeof(SubPozycjeRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new SubPozycjeRow(builder);
            }

            protected override DataTable CreateInstance()
            {
                return new SubPozycjeDataTable();
            }
        }

        public class SubPozycjeRow : DataRow
        {
            internal SubPozycjeRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public int Id
            {
                get { return (int)this["Id"]; }
                set { this["Id"] = value; }
            }

            public int PozycjaId
            {
                get { return (int)this["PozycjaId"]; }
                set { this["PozycjaId"] = value; }
            }

            public int MaterialId
            {
                get { return (int)this["MaterialId"]; }
                set { this["MaterialId"] = value; }
            }

            public double ProductQuantity
            {
                get { return (double)this["ProductQuantity"]; }
                set { this["ProductQuantity"] = value; }
            }

            public double Quantity
            {
                get { return (double)this["Quantity"]; }
                set { this["Quantity"] = value; }
            }

            public bool MaterialClosed
            {
                get { return (bool)this["MaterialClosed"]; }
                set { this["MaterialClosed"] = value; }
            }
        }
    }
}
