// Stands in for the maker's own import library (EnovaDocumentLib / DokumentLibraryCore), which is not available;
// written from its callers in src/ (src/Dachy/Rozliczenie/SchematRozliczeniaWorker.cs). XML layout: see Erp.cs.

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
            Wypelnij(Pozycje, "RozliczenieId", rozliczenieId);
        }

        // Fills SubPozycje with the material sub-items of the item itemId.
        public void getSubPozycje(dsSchematyImportu.ImportSchematRow schemat, int itemId)
        {
            Wypelnij(SubPozycje, "PozycjaId", itemId);
        }

        // Fills the table with the rows of the file's table of the same name whose column holds the id.
        private void Wypelnij(DataTable tabela, string kolumna, int id)
        {
            tabela.Clear();
            foreach (DataRow row in Source.Tables[tabela.TableName].Rows)
            {
                if ((int)row[kolumna] == id)
                {
                    tabela.ImportRow(row);
                }
            }
            tabela.AcceptChanges();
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

        public class RozliczeniaDataTable : ErpTable<RozliczeniaRow>
        {
            public RozliczeniaDataTable()
                : base("Rozliczenia", builder => new RozliczeniaRow(builder))
            {
                ErpXml.AddColumn(this, "Id", typeof(int), 0);
                ErpXml.AddColumn(this, "SchematId", typeof(int), 0);
                ErpXml.AddColumn(this, "RepositoryId", typeof(int), 0);
                ErpXml.AddColumn(this, "Description", typeof(string), "");
                ErpXml.AddColumn(this, "NumberString", typeof(string), "");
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
            }

            public int SchematId
            {
                get { return (int)this["SchematId"]; }
            }

            public int RepositoryId
            {
                get { return (int)this["RepositoryId"]; }
            }

            public string Description
            {
                get { return (string)this["Description"]; }
            }

            public string NumberString
            {
                get { return (string)this["NumberString"]; }
            }
        }

        public class PozycjeDataTable : ErpTable<PozycjeRow>
        {
            public PozycjeDataTable()
                : base("Pozycje", builder => new PozycjeRow(builder))
            {
                ErpXml.AddColumn(this, "Id", typeof(int), 0);
                ErpXml.AddColumn(this, "RozliczenieId", typeof(int), 0);
                ErpXml.AddColumn(this, "ItemId", typeof(int), 0);
                ErpXml.AddColumn(this, "Quantity", typeof(double), 0.0);
                ErpXml.AddColumn(this, "OrderLineId", typeof(int), 0);
                ErpXml.AddColumn(this, "OrderId", typeof(int), 0);
                ErpXml.AddColumn(this, "Foil", typeof(bool), false);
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
            }

            public int RozliczenieId
            {
                get { return (int)this["RozliczenieId"]; }
            }

            public int ItemId
            {
                get { return (int)this["ItemId"]; }
            }

            public double Quantity
            {
                get { return (double)this["Quantity"]; }
            }

            public int OrderLineId
            {
                get { return (int)this["OrderLineId"]; }
            }

            public int OrderId
            {
                get { return (int)this["OrderId"]; }
            }

            public bool Foil
            {
                get { return (bool)this["Foil"]; }
            }
        }

        public class SubPozycjeDataTable : ErpTable<SubPozycjeRow>
        {
            public SubPozycjeDataTable()
                : base("SubPozycje", builder => new SubPozycjeRow(builder))
            {
                ErpXml.AddColumn(this, "Id", typeof(int), 0);
                ErpXml.AddColumn(this, "PozycjaId", typeof(int), 0);
                ErpXml.AddColumn(this, "MaterialId", typeof(int), 0);
                ErpXml.AddColumn(this, "ProductQuantity", typeof(double), 0.0);
                ErpXml.AddColumn(this, "Quantity", typeof(double), 0.0);
                ErpXml.AddColumn(this, "MaterialClosed", typeof(bool), false);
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
            }

            public int PozycjaId
            {
                get { return (int)this["PozycjaId"]; }
            }

            public int MaterialId
            {
                get { return (int)this["MaterialId"]; }
            }

            public double ProductQuantity
            {
                get { return (double)this["ProductQuantity"]; }
            }

            public double Quantity
            {
                get { return (double)this["Quantity"]; }
            }

            public bool MaterialClosed
            {
                get { return (bool)this["MaterialClosed"]; }
            }
        }
    }
}
