/*
 * Exposes a Towar's roof-product card settings as bindable properties, forwarding nearly every
 * value and pick list to a DachyKartotekaWorker that shares the same Towar. The constructor takes
 * the Towar from the context and hands it to the worker. It then records whether the current name
 * matches the automatic one and copies option flags from the configuration session. The remaining
 * members either pass straight through to the worker or are visibility flags computed from the
 * worker's Typ, so changing Typ changes which flags are true. Kod2, AutoNazwa and UzyjNazwy also
 * write back into the Towar's code, name and features.
 */
using System;
using System.Collections.Generic;
using Soneta.Business;
using Soneta.Towary;
using Soneta.Magazyny;
using Soneta.Types;
using DachyDBExt;
using Soneta.Handel;
using Soneta.Core;

namespace DachyExt
{
    public class DachyKartotekaExtender
    {
        public enum TypKaroteki
        {
            Blacha,
            Obróbka,
            Krąg,
            Akcesoria,
            Profil,
            TowarHandlowy,
            Opakowania,
            Usługi
        }

        public DachyKartotekaExtender(Context cx)
        {
            Towar = (Towar)cx[typeof(Towar)];
            worker = new DachyKartotekaWorker();
            worker.Towar = Towar;
            // Must run after worker.Towar is assigned, because NazwaAutomatyczna is read from the
            // worker. Going through the AutoNazwa setter also stores the flag in the worker, and
            // when it is true the two names compared here already match.
            AutoNazwa = NazwaAutomatyczna == Towar.Nazwa;
            // The configuration extender needs the login's configuration session before any of its
            // flags are read.
            CfgDachyConfigExtender cfg = new CfgDachyConfigExtender();
            cfg.Session = cx.Login.ConfigSession;
            UzywajCynk = cfg.UzywajCynk;
            // Only this flag is resolved for the given Towar; the other three come from
            // configuration without reference to the card.
            UzywajHute = cfg.GetUzywajHute(Towar);
            UzywajGatuek = cfg.UzywajGatuek;
            uzywajMaterial = cfg.UzywajMaterial;
        }
        public bool UzywajCynk { get; set; }
        public bool UzywajHute { get; set; }
        public bool UzywajGatuek { get; set; }
        /// <summary>
        /// Raw configuration value; the public UzywajMaterial adds type-based cases on top of it.
        /// </summary>
        bool uzywajMaterial;
        /// <summary>
        /// True when configuration enables material, and also true for ObróbkaUsługa and Parapet
        /// cards whatever the configuration says.
        /// </summary>
        public bool UzywajMaterial
        {
            get
            {
                return ((uzywajMaterial || (Typ == DachyKartotekaWorker.TypKaroteki.ObróbkaUsługa)) || (Typ == DachyKartotekaWorker.TypKaroteki.Parapet));
            }
        }
        public Towar Towar { get; set; }
        /// <summary>
        /// Holds the card state; every forwarding property below reads and writes through it, so it
        /// must be assigned before any of them is used, which the constructor does.
        /// </summary>
        public DachyKartotekaWorker worker;

        /// <summary>
        /// Every Is, Show and Uzywaj flag in this class is recomputed from this value on each read,
        /// so setting it immediately changes which fields those flags enable.
        /// </summary>
        public DachyKartotekaWorker.TypKaroteki Typ
        {
            get
            {
                return worker.Typ;
            }
            set
            {
                worker.Typ = value;
            }
        }
        public Towar SurowiecKrag
        {
            get
            {
                return worker.SurowiecKrag;
            }
            set
            {
                worker.SurowiecKrag = value;
            }
        }
        public object GetListSurowiecKrag()
        {
            return worker.GetListSurowiecKrag();
        }
        public Towar Profil
        {
            get
            {
                return worker.Profil;
            }
            set
            {
                worker.Profil = value;
            }
        }
        /// <summary>
        /// Calls the worker's static helper with the Towar's session instead of the worker
        /// instance; the same helper feeds the profile list in FunkcjaGenerujKartoteki.
        /// </summary>
        public object GetListProfil()
        {
            return DachyKartotekaWorker.GetListProfilFN(Towar.Session);
        }
        public string Material
        {
            get
            {
                return worker.Material;
            }
            set
            {
                worker.Material = value;
            }
        }
        public object GetListMaterial()
        {
            return worker.GetListMaterial();
        }
        public string Szerokosc
        {
            get
            {
                return worker.Szerokosc;
            }
            set
            {
                worker.Szerokosc = value;
            }
        }
        public object GetListSzerokosc()
        {
            return worker.GetListSzerokosc();
        }
        public string SzerokoscObrobki
        {
            get
            {
                return worker.SzerokoscObrobki;
            }
            set
            {
                worker.SzerokoscObrobki = value;
            }
        }
        public object GetListSzerokoscObrobki()
        {
            return worker.GetListSzerokoscObrobki();
        }
        public string Grubosc
        {
            get
            {
                return worker.Grubosc;
            }
            set
            {
                worker.Grubosc = value;
            }
        }
        public object GetListGrubosc()
        {
            return worker.GetListGrubosc();
        }
        public string Kolor
        {
            get
            {
                return worker.Kolor;
            }
            set
            {
                worker.Kolor = value;
            }
        }
        public object GetListKolor()
        {
            return worker.GetListKolor();
        }
        public string Huta
        {
            get
            {
                return worker.Huta;
            }
            set
            {
                worker.Huta = value;
            }
        }
        public object GetListHuta()
        {
            return worker.GetListHuta();
        }
        /// <summary>
        /// False for ObróbkaUsługa and Parapet, the same two types for which UzywajMaterial is
        /// forced true; UzywajKolor below uses the identical test.
        /// </summary>
        public bool UzywajGrubosc
        {
            get
            {
                return ((Typ != DachyKartotekaWorker.TypKaroteki.ObróbkaUsługa) && (Typ != DachyKartotekaWorker.TypKaroteki.Parapet));
            }
        }
        public bool UzywajKolor
        {
            get
            {
                return ((Typ != DachyKartotekaWorker.TypKaroteki.ObróbkaUsługa) && (Typ != DachyKartotekaWorker.TypKaroteki.Parapet));
            }
        }
        public string Gatunek
        {
            get
            {
                return worker.Gatunek;
            }
            set
            {
                worker.Gatunek = value;
            }
        }
        public object GetListGatunek()
        {
            return worker.GetListGatunek();

        }
        public string Cynk
        {
            get
            {
                return worker.Cynk;
            }
            set
            {
                worker.Cynk = value;
            }
        }
        public object GetListCynk()
        {
            return worker.GetListCynk();

        }
        public bool ZamowienieWymiary
        {
            get
            {
                return worker.ZamowienieWymiary;
            }
            set
            {
                worker.ZamowienieWymiary = value;
            }
        }
        public bool ZamowienieSzerokosc
        {
            get
            {
                return worker.ZamowienieSzerokosc;
            }
            set
            {
                worker.ZamowienieSzerokosc = value;
            }
        }
        public bool ZlecajNaProdukcje
        {
            get
            {
                return worker.ZlecajNaProdukcje;
            }
            set
            {
                worker.ZlecajNaProdukcje = value;
            }
        }
        public Magazyn MagazynWyrobu
        {
            get
            {
                return worker.MagazynWyrobu;
            }
            set
            {
                worker.MagazynWyrobu = value;
            }
        }
        public string KodAutomatyczny
        {
            get
            {
                return worker.KodAutomatyczny;
            }
        }
        public bool IsKod2
        {
            get
            {
                return worker.IsKod2;
            }
        }
        /// <summary>
        /// Turning the flag on immediately overwrites Towar.Nazwa with the automatic name when the
        /// two differ; turning it off leaves the current name as it is.
        /// </summary>
        public bool AutoNazwa
        {
            get
            {
                return worker.AutoNazwa;
            }
            set
            {
                worker.AutoNazwa = value;
                if (value && (Towar.Nazwa != NazwaAutomatyczna))
                {
                    Towar.Nazwa = NazwaAutomatyczna;
                }
            }
        }
        /// <summary>
        /// Shows and edits only the part of Towar.Kod that follows the automatic prefix.
        /// </summary>
        public string Kod2
        {
            get
            {
                // Example: with KodAutomatyczny "AB." and Kod "AB.123" the getter returns "123".
                // If the code does not start with the prefix, or the prefix is empty, the whole
                // Kod is returned.
                if (KodAutomatyczny != "" && Towar.Kod.StartsWith(KodAutomatyczny))
                {
                    return Towar.Kod.Substring(KodAutomatyczny.Length);
                }
                else
                {
                    return Towar.Kod;
                }
            }
            set
            {
                // Setting "123" with prefix "AB." stores Kod "AB.123". The prefix is always added,
                // so a code "XYZ" shown whole by the getter becomes "AB.XYZ" when written back.
                // The _szukajProfil feature receives the suffix alone.
                Towar.Kod = KodAutomatyczny + value;
                Towar.Features["_szukajProfil"] = value;

            }
        }
        public string NazwaAutomatyczna
        {
            get
            {
                return worker.NazwaAutomatyczna;
            }
        }
        public string KodKregu
        {
            get
            {
                return worker.KodKregu;
            }
        }
        public string Grupa
        {
            get
            {
                return worker.Grupa;
            }
            set
            {
                worker.Grupa = value;
            }
        }
        public object GetListGrupa()
        {
            return worker.GetListGrupa();
        }
        /// <summary>
        /// Looks up the module for the Towar's session on each read and returns a new view over the
        /// ProfilCeny rows indexed by this Towar.
        /// </summary>
        public object CenyProfilPowloki
        {
            get
            {
                DachyExtModule dachyModule = DachyExtModule.GetInstance(Towar.Session);
                return dachyModule.ProfilCeny.WgProfil[Towar].CreateView();
            }
        }
        /// <summary>
        /// Applies the automatic name once without changing the AutoNazwa flag held by the worker.
        /// </summary>
        public void UzyjNazwy()
        {
            Towar.Nazwa = NazwaAutomatyczna;
        }
        public bool IsNotKod2
        {
            get
            {
                return !IsKod2;
            }
        }

        public bool IsProfil
        {
            get
            {
                return (Typ == DachyKartotekaWorker.TypKaroteki.Profil);
            }
        }
        /// <summary>
        /// Taśma counts as a coil here, so IsNotKrag is false for both Krąg and Taśma.
        /// </summary>
        public bool IsKrag
        {
            get
            {
                return ((Typ == DachyKartotekaWorker.TypKaroteki.Krąg) || (Typ == DachyKartotekaWorker.TypKaroteki.Taśma));
            }
        }
        public bool IsNotKrag
        {
            get
            {
                return !IsKrag;
            }
        }

        /// <summary>
        /// Covers only Blacha and Obróbka; ShowGrupa below adds ObróbkaUsługa and Parapet to these
        /// two.
        /// </summary>
        public bool isWyrob
        {
            get
            {
                return (Typ == DachyKartotekaWorker.TypKaroteki.Blacha) || (Typ == DachyKartotekaWorker.TypKaroteki.Obróbka);
            }
        }

        public bool ShowGrupa
        {
            get
            {
                return (Typ == DachyKartotekaWorker.TypKaroteki.Blacha) || (Typ == DachyKartotekaWorker.TypKaroteki.Obróbka) || (Typ == DachyKartotekaWorker.TypKaroteki.ObróbkaUsługa) || (Typ == DachyKartotekaWorker.TypKaroteki.Parapet);
            }
        }

        /// <summary>
        /// Also true for Parapet, matching the grouping used by UzywajMaterial, UzywajGrubosc and
        /// UzywajKolor.
        /// </summary>
        public bool isObrobkaUsluga
        {
            get
            {
                return (Typ == DachyKartotekaWorker.TypKaroteki.ObróbkaUsługa) || (Typ == DachyKartotekaWorker.TypKaroteki.Parapet);
            }
        }

        public bool isParapet
        {
            get
            {
                return (Typ == DachyKartotekaWorker.TypKaroteki.Parapet);
            }
        }

        /// <summary>
        /// Covers six types: Blacha, Obróbka, Krąg, Taśma, ObróbkaUsługa and Parapet; Profil cards
        /// are not among them.
        /// </summary>
        public bool ShowParametry
        {
            get
            {
                return ((Typ == DachyKartotekaWorker.TypKaroteki.Blacha) || (Typ == DachyKartotekaWorker.TypKaroteki.Obróbka) || (Typ == DachyKartotekaWorker.TypKaroteki.Krąg) || (Typ == DachyKartotekaWorker.TypKaroteki.Taśma) || (Typ == DachyKartotekaWorker.TypKaroteki.ObróbkaUsługa) || (Typ == DachyKartotekaWorker.TypKaroteki.Parapet));

            }
        }
        public IEnumerable<Towar> WyrobyPochodne
        {
            get
            {
                return worker.WyrobyPochodne;
            }
        }

    }
}
