/*
 * Keeps a working list of trade documents with one selected entry and runs bulk actions on it.
 * These actions are approving or deleting buffered documents, rebinding the list to another
 * session, and printing all of them with one report template. Documents belong to the session that
 * loaded them, so PrzepiszSesje or DokumentySesji is needed before using them in another session.
 */
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Handel;
using System;
using System.Collections.Generic;
using System.Linq;
using static Soneta.Handel.HandelModule;

namespace DachyExt
{
    public class ListaDokumentow
    {
        private List<DokumentHandlowy> dokumenty = new List<DokumentHandlowy>();
        /// <summary>
        /// Session used by DrukujWszystkie; PrzepiszSesje updates it.
        /// </summary>
        public Session ses;
        public List<DokumentHandlowy> Dokumenty { get { return dokumenty; } }
        private DokumentHandlowy wybrany;

        public void Dodaj(DokumentHandlowy dok)
        {
            // Duplicates are skipped here, unlike DodajTablice, which appends the whole array as
            // is.
            if (!Dokumenty.Contains(dok))
            {
                Dokumenty.Add(dok);
            }
        }
        public void DodajS(DokumentHandlowy dok)
        {
        }
        public void DodajTablice(DokumentHandlowy[] doks)
        {
            Dokumenty.AddRange(doks);
        }
        public void PrzepiszSesje(Session newSession)
        {
            HandelModule hm = HandelModule.GetInstance(newSession);
            List<DokumentHandlowy> nowe = new List<DokumentHandlowy>();
            foreach(DokumentHandlowy dok in Dokumenty)
            {
                // Rows with ID 0 or less are dropped, so documents not yet stored fall out of the
                // list. The field then points at a new list, so references to the old Dokumenty
                // list keep the old rows.
                if(dok.ID>0)nowe.Add(hm.DokHandlowe[dok.ID]);
            }
            dokumenty = nowe;
            ses = newSession;
        }
        public DokumentHandlowy WybranyDokument { get { return wybrany; }
            set {
                wybrany = value;
                // Signals a change on the selected document's session; setting null signals
                // nothing.
                if(wybrany!=null)wybrany.Session.InvokeChanged();
            } }
        public object PozycjeDokumentu {
            get
            {
                if (WybranyDokument != null)
                {
                    try { return WybranyDokument.Pozycje; } catch { }
                }
                else if (Dokumenty.Count > 0)
                {
                    // Without a selection, the first document's positions are shown; any exception
                    // reading positions yields null.
                    try { return Dokumenty[0].Pozycje; } catch { }
                }
                return null;
            }
        }
        public void ZatwierdzWszystkie()
        {
            foreach (DokumentHandlowy dok in Dokumenty)
            {
                if (dok.Stan == StanDokumentuHandlowego.Bufor)
                {
                    using (ITransaction tr = dok.Session.Logout(true))
                    {
                        // Only Bufor documents are touched, each in its own transaction: an empty
                        // one is deleted, any other is set to Zatwierdzony.
                        if (dok.Pozycje.Count == 0)
                        {
                            dok.Delete();
                        }
                        else
                        {
                            dok.Stan = StanDokumentuHandlowego.Zatwierdzony;
                        }
                        tr.CommitUI();
                    }
                }
            }
        }
        public DokumentHandlowy PokazDokument()
        {
            return WybranyDokument;
        }
        public List<DokumentHandlowy> DokumentySesji(Session ses)
        {
            HandelModule hm = HandelModule.GetInstance(ses);
            List<DokumentHandlowy> doki = new List<DokumentHandlowy>();
            foreach (var dok in Dokumenty)
            {
                // Looks rows up by Guid in the target session's module.
                doki.Add(hm.DokHandlowe[dok.Guid]);
            }
            return doki;
        }
        public ReportResult DrukujWszystkie()
        {
            // The context is built on the ses field and filled with the documents as seen in that
            // session.
            Context cx = Context.Empty.Clone(ses);
            cx.Set(DokumentySesji(cx.Session).ToArray());
            return new ReportResult { TemplateFileSource = AspxSource.File, TemplateFileName = "aspx/EtykietaWyrobu.aspx", Context = cx };
        }
    }
}
