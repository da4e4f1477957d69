// Stands in for the maker's own import library (EnovaDocumentLib / DokumentLibraryCore), which is not available;
// written from its callers in src/ (src/Dachy/Rozliczenie/SchematRozliczeniaWorker.cs).
//
// Erp.conn names an XML file of the roofs-production data, read with System.Data (DataSet.ReadXml, schema of the
// tables below, XmlReadMode.IgnoreSchema: unknown elements are skipped, a missing column takes its default:
// 0, "" or false). The root element's name is free. Layout:
//
//   <DachyProdukcja>
//     <ImportSchemat>                       import schemas (dsSchematyImportu.ImportSchemat)
//       <Isc_Id>1</Isc_Id>                   int
//       <Isc_Name>Rozliczenia</Isc_Name>     string
//     </ImportSchemat>
//     <Rozliczenia>                         settlements (dsRoofs.Rozliczenia)
//       <Id>10</Id>                          int
//       <SchematId>1</SchematId>             int, the Isc_Id of the schema the settlement belongs to
//       <RepositoryId>1</RepositoryId>       int, ID of the warehouse (Magazyn)
//       <Description>...</Description>      string
//       <NumberString>R/1/2024</NumberString> string, the production's own number
//     </Rozliczenia>
//     <Pozycje>                             items of a settlement (dsRoofs.Pozycje)
//       <Id>100</Id>                         int
//       <RozliczenieId>10</RozliczenieId>    int, Id of the settlement
//       <ItemId>5</ItemId>                   int, ID of the product (Towar)
//       <Quantity>12.5</Quantity>            double
//       <OrderLineId>0</OrderLineId>         int, ID of the order position (PozycjaDokHandlowego), 0 = none
//       <OrderId>0</OrderId>                 int, ID of the order (DokumentHandlowy)
//       <Foil>false</Foil>                   bool
//     </Pozycje>
//     <SubPozycje>                          material sub-items of an item (dsRoofs.SubPozycje)
//       <Id>1000</Id>                        int
//       <PozycjaId>100</PozycjaId>           int, Id of the item
//       <MaterialId>7</MaterialId>           int, ID of the coil's delivery position (PozycjaDokHandlowego)
//       <ProductQuantity>12.5</ProductQuantity> double
//       <Quantity>80.25</Quantity>           double
//       <MaterialClosed>false</MaterialClosed> bool, end of the coil
//     </SubPozycje>
//   </DachyProdukcja>
//
// Numbers and booleans are written as in XML (invariant: 12.5, true/false). Rows keep the file's order.

using System;
using System.Data;
using System.IO;

namespace DokumentLibraryCore
{
    public class Erp
    {
        // The data file; a relative name is resolved in the current directory when it is read.
        public static string conn = "dachy-produkcja.xml";

        public static readonly Erp ERP = new Erp();

        public dsRoofs dachy { get; set; }
    }

    // A typed table of the data file: its name and how its rows are made.
    public class ErpTable<TRow> : TypedTableBase<TRow> where TRow : DataRow
    {
        private readonly Func<DataRowBuilder, TRow> nowyWiersz;

        protected ErpTable(string name, Func<DataRowBuilder, TRow> nowyWiersz)
        {
            TableName = name;
            this.nowyWiersz = nowyWiersz;
        }

        protected override Type GetRowType()
        {
            return typeof(TRow);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return nowyWiersz(builder);
        }

        protected override DataTable CreateInstance()
        {
            return (DataTable)Activator.CreateInstance(GetType());
        }
    }

    internal static class ErpXml
    {
        // Reads the file named by conn into a new DataSet holding the given (empty, typed) tables.
        internal static DataSet Read(string conn, params DataTable[] tables)
        {
            if (string.IsNullOrEmpty(conn))
            {
                throw new ArgumentException("No data file given (Erp.conn).", "conn");
            }
            string path = Path.GetFullPath(conn);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Roofs-production data file not found: " + path, path);
            }
            DataSet ds = new DataSet("DachyProdukcja");
            foreach (DataTable table in tables)
            {
                ds.Tables.Add(table);
            }
            ds.ReadXml(path, XmlReadMode.IgnoreSchema);
            return ds;
        }

        internal static void AddColumn(DataTable table, string name, Type type, object defaultValue)
        {
            DataColumn column = table.Columns.Add(name, type);
            column.DefaultValue = defaultValue;
            column.AllowDBNull = false;
        }
    }
}
