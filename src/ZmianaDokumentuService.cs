/*
 * Reacts to trading document events through the IZmianaDokumentuHandlowego callbacks, and most of
 * the work happens in ZmianaStanu. That method is called both before and after a state change, as
 * args.PrzedZmianą shows. It runs a series of independent checks on the document's symbol,
 * category, current Stan and NowyStan. Depending on the case it settles or reverses ROZ
 * settlements, reserves and archives order positions, checks contractors in VIES, creates a ZO
 * from a ZF, records the approving operator and assigns batch numbers. Batch numbering relies on
 * kalkulujNumerKregu, which scans earlier receipts for the highest number already used.
 */
using System;
using System.Collections.Generic;

using Soneta.Types;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Towary;
using Soneta.Handel;
using Soneta.Core;
using DachyExt.Zamowienia;
using DachyExt.Utils;
using DachyDBExt;
using Soneta.CRM;
using Soneta.Zadania;
using DachyExt;
using DokumentLibraryCore;


namespace DachyExt {
	public class ZmianaDokumentuService : IZmianaDokumentuHandlowego {
		public void ZmianaWartości(ZmianaDokumentuHandlowegoArgs args) {

		}

		public void ZmianaPozycji(ZmianaPozycjiDokumentuArgs args) {
		}

		/// <summary>
		/// Uses the worker's price only when it is non-zero, so a zero result leaves args.Cena as
		/// the module computed it.
		/// </summary>
		public void WyliczenieCenyPozycji(WyliczenieCenyPozycjiDokumentuArgs args) {
			PozZamDachuWorker worker = new PozZamDachuWorker();
			worker.Pozycja = args.Pozycja;
			Currency c = worker.Cena;
			if (c.Value != decimal.Zero) {
				args.Cena = c;
			}
		}

		public void ZmianaPłatności(ZmianaDokumentuHandlowegoArgs args) {
		}

		public void ZmianaStanu(ZmianaStanuDokumentuHandlowegoArgs args) {

			// Documents with symbol KPW or KWPZ, or any symbol starting with KMM, skip every block
			// below.
			if ((args.Dokument.Definicja.Symbol == "KPW") ||
				(args.Dokument.Definicja.Symbol.StartsWith("KMM")) ||
				(args.Dokument.Definicja.Symbol == "KWPZ"))
				return;

			// Before a category 302 document moves from Bufor to Zatwierdzony, each position whose
			// goods are a service is passed to UstawKartotekeTowar. One worker is reused, with its
			// Pozycja reassigned for each position.
			if (
				args.PrzedZmianą == true &&
				(int)args.Dokument.Kategoria == 302 &&
				args.Dokument.Stan == StanDokumentuHandlowego.Bufor && args.NowyStan == StanDokumentuHandlowego.Zatwierdzony
				) {
				PozZamDachuWorker worker = new PozZamDachuWorker();
				foreach (PozycjaDokHandlowego pdh in args.Dokument.Pozycje) {
					if (pdh.Towar.Typ == TypTowaru.Usługa) {
						worker.Pozycja = pdh;
						worker.UstawKartotekeTowar();
					}
				}
			}



			if (args.PrzedZmianą == true && args.Dokument.Definicja.Symbol == "ROZ" &&
				args.Dokument.Stan == StanDokumentuHandlowego.Bufor && args.NowyStan == StanDokumentuHandlowego.Zatwierdzony) {
				RozliczenieWorker.PorzadkiPrzedZatwierdzeniem(args.Dokument);
			}

			// Runs after the change when both the current and the new state are Zatwierdzony, so
			// TworzPWP is called on an already approved ROZ document.
			if (args.PrzedZmianą == false && args.Dokument.Definicja.Symbol == "ROZ" &&
				args.Dokument.Stan == StanDokumentuHandlowego.Zatwierdzony && args.NowyStan == StanDokumentuHandlowego.Zatwierdzony)
				RozliczenieWorker.TworzPWP(args.Dokument);


			//Cofanie rozliczenia 
			if (args.PrzedZmianą == true && args.Dokument.Definicja.Symbol == "ROZ" &&
				args.Dokument.Stan == StanDokumentuHandlowego.Zatwierdzony && args.NowyStan == StanDokumentuHandlowego.Bufor) {
				// Reversing a ROZ runs in one transaction committed at the end. For each
				// subordinate "Przyjęcie" document, positions linked to its positions by delivery
				// (WgDostawa) that sit on RD documents are deleted. Any document left without
				// positions is deleted, and then the receipt is returned to Bufor and deleted.
				using (ITransaction trans = args.Dokument.Session.Logout(true)) {
					foreach (DokumentHandlowy dh in args.Dokument.Podrzędne["Przyjęcie"].Dokumenty) {

						foreach (PozycjaDokHandlowego poz in dh.Pozycje) {
							//Szukanie powstałego dokumentu RD rozliczenia
							foreach (PozycjaDokHandlowego posRD in HandelModule.GetInstance(args.Dokument).PozycjeDokHan.WgDostawa[poz]) {
								//Usunięcie dodatkowo powstałej pozycji RD
								if (posRD.Dokument.Definicja.Symbol == "RD")
									posRD.Delete();
								//Usuwanie dokumentu, który został bez pozycji
								if (posRD.Dokument.Pozycje.Count == 0)
									posRD.Dokument.Delete();


							}
						}


						dh.Stan = StanDokumentuHandlowego.Bufor;
						dh.Delete();
					}
					//Cofanie stanu dokumentów przyjęcia odpadów
					foreach (DokumentHandlowy dh in args.Dokument.Podrzędne["Przyjęcie odpadów"].Dokumenty) {
						// Waste receipt documents are only moved back to Bufor, not deleted.
						dh.Stan = StanDokumentuHandlowego.Bufor;
					}
					//Zdjęcie archwizacji dla powstałek po rozliczeniu
					foreach (PozycjaDokHandlowego poz in args.Dokument.Pozycje) {
						PozycjaDokHandlowego pozD = null;
						// Climbs two Rozliczenie relations upward. Any exception in this lookup is
						// swallowed, leaving pozD null so the position is skipped.
						try {
							pozD =
							poz.Nadrzędne[TypRelacjiHandlowej.Rozliczenie].Nadrzędne[TypRelacjiHandlowej.Rozliczenie];

						} catch { }
						if (pozD != null &&
							pozD.Dokument.Kontrahent.Kod == "UNIBLACH") {
							// Undoes the archiving that the PWP block sets for the same contractor
							// code.
							pozD.Features["Archiwalna"] = false;
						}
					}
					trans.CommitUI();
				}

			}

			
			//Z programu
			if (args.PrzedZmianą == false && args.Dokument.Definicja.Symbol == "ROZ" &&
				args.Dokument.Stan == StanDokumentuHandlowego.Bufor && args.NowyStan == StanDokumentuHandlowego.Bufor) {
				//Porządek typu wpisanie wartości po wyliczeniu
				foreach (PozycjaDokHandlowego poz in args.Dokument.Pozycje) {
					// After a save that keeps the ROZ in Bufor, every position is recalculated
					// first.
					RozliczenieWorker.PrzeliczPozycje(poz);
				}


				//Usunięcie przyjęć zewnętrznych
				PozycjaRozliczeniaWorker prw = new PozycjaRozliczeniaWorker();
				// The Contains check collects each realisation document once, even when several
				// waste elements point at it, so none is deleted twice.
				List<DokumentHandlowy> dokumentyRealizacji = new List<DokumentHandlowy>();
				// The links from waste elements are cleared and committed in this transaction. The
				// collected documents are deleted in a separate, later transaction.
				using (ITransaction trans = args.Dokument.Session.Logout(true)) {

					foreach (PozycjaDokHandlowego poz in args.Dokument.Pozycje) {
						prw.Pozycja = poz;
						foreach (RozDachElem rde in prw.PozycjeOdpadow) {
							if (rde.RealizacjaPozycja != null && !dokumentyRealizacji.Contains(rde.RealizacjaPozycja.Dokument))
								dokumentyRealizacji.Add(rde.RealizacjaPozycja.Dokument);
							rde.RealizacjaPozycja = null;
						}
					}
					trans.CommitUI();
				}
				using (ITransaction trans = args.Dokument.Session.Logout(true)) {
					foreach (DokumentHandlowy dokRealizacji in dokumentyRealizacji) {
						dokRealizacji.Stan = StanDokumentuHandlowego.Bufor;
						dokRealizacji.Delete();
					}
					trans.CommitUI();
				}

			}


			if (args.PrzedZmianą == false && args.Dokument.Definicja.Symbol == "PWP" &&
				args.Dokument.Stan == StanDokumentuHandlowego.Zatwierdzony && args.NowyStan == StanDokumentuHandlowego.Zatwierdzony
				) {
				List<PozycjaDokHandlowego> pozycjeDoRezerwacji = new List<PozycjaDokHandlowego>();
				foreach (PozycjaDokHandlowego poz in args.Dokument.Pozycje) {
					PozycjaDokHandlowego pozZ = null;
					// Climbs three Rozliczenie relations upward. Any failure leaves pozZ null, and
					// then neither reservation nor archiving applies to that position.
					try {
						pozZ =
						poz.Nadrzędne[TypRelacjiHandlowej.Rozliczenie].Nadrzędne[TypRelacjiHandlowej.Rozliczenie].Nadrzędne[TypRelacjiHandlowej.Rozliczenie];

					} catch { }
					if (pozZ != null &&
						(bool)poz.Features["Rezerwowac"]) {
						pozycjeDoRezerwacji.Add(pozZ);
					}

					if (pozZ != null &&
						pozZ.Dokument.Kontrahent.Kod == "UNIBLACH") {
						pozZ.Features["Archiwalna"] = true;
					}
				}

				// All collected positions are reserved together in one call, and only if at least
				// one was found.
				if (pozycjeDoRezerwacji.Count > 0) {
					PanelZamowienOperacjeWorker.RezerwujPozycje(pozycjeDoRezerwacji.ToArray());
				}

			}


			//archiwizacja zamówień przy zatwierdzaniu i cofaniu dokumentów
			if (args.PrzedZmianą &&
				(args.Dokument.Kategoria == KategoriaHandlowa.SprzedażKraj ||
				args.Dokument.Kategoria == KategoriaHandlowa.ZakupKraj)) {
				bool zatwierdzenie, cofniecie;
				if (args.Dokument.Kategoria == KategoriaHandlowa.SprzedażKraj) {
					// For a domestic sale with an empty series, the standard warehouse symbol
					// becomes the series if it starts with "F"; otherwise "F01" is used. For
					// example, a warehouse "F03" gives series "F03" and a warehouse "MAG" gives
					// "F01".
					if (args.Dokument.Seria == "") {
						Soneta.Handel.Config.UstawieniaHandloweWorker uhw = new Soneta.Handel.Config.UstawieniaHandloweWorker(args.Dokument.Session);
						if (uhw.StandardowyMagazyn.Symbol.StartsWith("F"))
							args.Dokument.Seria = uhw.StandardowyMagazyn.Symbol;
						else
							args.Dokument.Seria = "F01";
					}
				}
				zatwierdzenie = args.Dokument.Stan == StanDokumentuHandlowego.Bufor && args.NowyStan == StanDokumentuHandlowego.Zatwierdzony;
				cofniecie = args.Dokument.Stan == StanDokumentuHandlowego.Zatwierdzony && args.NowyStan == StanDokumentuHandlowego.Bufor;
				// Any other transition, for example Bufor to Bufor, leaves the order archiving
				// untouched.
				if (zatwierdzenie | cofniecie) {
					using (ITransaction trans = args.Dokument.Session.Logout(true)) {
						foreach (PozycjaDokHandlowego poz in args.Dokument.Pozycje) {
							PozycjaDokHandlowego pozZam = null;
							// A sale reaches the order position through its warehouse document
							// ("Magazynowy" then "Zamówienie"), while a purchase is linked to
							// "Zamówienie" directly. A failed lookup leaves pozZam null.
							if (args.Dokument.Kategoria == KategoriaHandlowa.SprzedażKraj) {
								try {
									pozZam =
									poz.Nadrzędne["Magazynowy"].Pozycja.Nadrzędne["Zamówienie"].Pozycja;
								} catch { }
							}
							if (args.Dokument.Kategoria == KategoriaHandlowa.ZakupKraj) {
								try {
									pozZam = poz.Nadrzędne["Zamówienie"].Pozycja;
								} catch { }
							}
							if (pozZam != null) {
								// Approval archives the order position and reversal un-archives
								// it.
								if (zatwierdzenie)
									pozZam.Features["Archiwalna"] = true;
								if (cofniecie)
									pozZam.Features["Archiwalna"] = false;
							}
						}
						trans.CommitUI();
					}
				}
			}


			// Before approval of a domestic sale or a category 302 document, contractors that are
			// neither incidental nor of final status are checked in VIES.
			if (args.PrzedZmianą &&
				(args.Dokument.Kategoria == KategoriaHandlowa.SprzedażKraj ||
				(int)args.Dokument.Kategoria == 302) &&
				(args.NowyStan == StanDokumentuHandlowego.Zatwierdzony && args.Dokument.Stan == StanDokumentuHandlowego.Bufor)
				&& !args.Dokument.Kontrahent.JestIncydentalny
				&& args.Dokument.Kontrahent.StatusPodmiotu != StatusPodmiotu.Finalny) {
				try {
					DaneZViesWorker vies = new DaneZViesWorker();
					vies.Kontrahent = args.Dokument.Kontrahent;
					vies.DaneZVies();
				} catch (Exception e) {
					System.Diagnostics.Trace.Write("SHOWOUTPUT", "Błędy");
					System.Diagnostics.Trace.WriteLine("Błąd podczas weryfikacji kontrahenta w VIES:" + args.Dokument.Kontrahent + ". " + e.ToString(), "Błędy");
				}
			}




			if (args.PrzedZmianą == false && args.Dokument.Definicja.Symbol == "ZF" &&
			args.Dokument.Stan == StanDokumentuHandlowego.Zatwierdzony && args.NowyStan == StanDokumentuHandlowego.Zatwierdzony) {
				// After a ZF is saved in the approved state, a subordinate ZO is created with a
				// callback that picks warehouse "MWG".
				Soneta.Handel.RelacjeDokumentow.Api.IRelacjeService rds = args.Dokument.Session.GetService(typeof(Soneta.Handel.RelacjeDokumentow.Api.IRelacjeService))
					as Soneta.Handel.RelacjeDokumentow.Api.IRelacjeService;
				DokumentHandlowy[] dZO = rds.NowyPodrzednyIndywidualny(new DokumentHandlowy[] { args.Dokument }, "ZO", null,
				new Soneta.Handel.RelacjeDokumentow.Api.HandlerSet() {
					WybierzMagazynCallback = delegate (Context cx) {
						return Soneta.Magazyny.MagazynyModule.GetInstance(cx).Magazyny.WgSymbol["MWG"];
					}
				});

				// The break means only the first created document gets the ZF's warehouse symbol
				// as its series and, when the ZF has a positive ID, the ZF's number.
				foreach (DokumentHandlowy dh in dZO) {
					using (ITransaction t = dh.Session.Logout(true)) {
						dh.Seria = args.Dokument.Magazyn.Symbol;
						if (args.Dokument.ID > 0)//żeby nie blokowało założenia dokumentu w nowej transakcji
							dh.Numer.Numer = args.Dokument.Numer.Numer;
						t.CommitUI();
					}
					break;
				}
			}

			if (args.PrzedZmianą == true && args.Dokument.Stan == StanDokumentuHandlowego.Bufor && args.NowyStan == StanDokumentuHandlowego.Zatwierdzony) {
				// Stores the logged-in operator in the "Zatwierdzajacy" feature just before
				// approval.
				args.Dokument.Features["Zatwierdzajacy"] = args.Dokument.Session.Login.Operator;
			}

			if (args.PrzedZmianą == true && args.Dokument.Stan == StanDokumentuHandlowego.Bufor && args.NowyStan == StanDokumentuHandlowego.Zatwierdzony) {
				DodajNumeryPartii(args.Dokument);
			}
		}

		public static void DodajNumeryPartii(DokumentHandlowy dokument) {

			// Only documents whose symbol starts with "PZ" get numbers, and only on positions with
			// a "KR." or "TA." goods code and an empty "NrPartii".
			if (dokument.Definicja.Symbol.StartsWith("PZ")) {
				int numer = -1;

				foreach (PozycjaDokHandlowego pdh in dokument.Pozycje) {
					if (pdh.Towar != null && (pdh.Towar.Kod.StartsWith("KR.") || pdh.Towar.Kod.StartsWith("TA.")) && string.IsNullOrEmpty((string)pdh.Features["NrPartii"])) {
						// The starting number is fetched once, on the first qualifying position.
						// The "TA." flag comes from that first position, and later positions just
						// increment the number.
						if (numer < 0)
							numer = kalkulujNumerKregu(dokument.Session, pdh.Towar.Kod.StartsWith("TA."));

						numer++;
						// The batch is a 4-digit zero-padded counter, the last two digits of the
						// position's year, the first two characters of the goods code and its
						// "Szerokość" feature. For example, a counter of 41 becomes 42 and gives
						// "0042_", then the two year digits, then "_KR_" and the width.
						string partia = numer.ToString().PadLeft(4, '0') + "_" +
						pdh.Data.Year.ToString().Substring(2, 2) + "_" + pdh.Towar.Kod.Substring(0, 2) + "_" +
						(string)pdh.Towar.Features["Szerokość"];

						pdh.Features["NrPartii"] = partia;
					}
				}
			}
		}

		/// <summary>
		/// Returns the highest leading counter found in "NrPartii" on inward, normal-batch
		/// positions of goods-type items on PZ 2, PZ or BO documents. It returns 0 when there is
		/// none. Codes "KR.%" are always included, and "TA.%" only when tasma is true.
		/// </summary>
		public static int kalkulujNumerKregu(Session sess, bool tasma) {
			HandelModule hm = HandelModule.GetInstance(sess);
			RowCondition rc = new FieldCondition.Equal("KierunekMagazynu", Soneta.Magazyny.KierunekPartii.Przychodowa) & new FieldCondition.Equal("Dokument.TypPartii", Soneta.Magazyny.TypPartii.Normalna);
			rc &= new RowCondition.Or(
				new FieldCondition.Equal("Dokument.Definicja", hm.DefDokHandlowych.WgSymbolu["PZ 2"]),
				new FieldCondition.Equal("Dokument.Definicja", hm.DefDokHandlowych.WgSymbolu["PZ"]),
				new FieldCondition.Equal("Dokument.Definicja", hm.DefDokHandlowych.WgSymbolu["BO"])
			);
			rc &= new FieldCondition.Equal("Towar.Typ", TypTowaru.Towar);
			if (!tasma)
				rc &= new FieldCondition.Like("Towar.Kod", "KR.%");
			else
				rc &= new RowCondition.Or(new FieldCondition.Like("Towar.Kod", "KR.%"), new FieldCondition.Like("Towar.Kod", "TA.%"));
			int numer = 0;
			foreach (PozycjaDokHandlowego pdh in hm.PozycjeDokHan.WgDokument[rc]) {
				if (pdh.Towar.Kod.StartsWith("KR.") || (!tasma || pdh.Towar.Kod.StartsWith("TA."))) {

					string partia = (string)pdh.Features["NrPartii"];
					if (!string.IsNullOrEmpty(partia)) {
						// Only the part before the first '_' is used, so "0042_..." yields 42. A
						// part that does not parse counts as 0 and cannot raise the maximum.
						string[] lPart = partia.Split('_');
						int nrP = 0;
						if (lPart.Length > 0) {
							try {
								nrP = int.Parse(lPart[0]);
							} catch { }
							if (numer < nrP)
								numer = nrP;
						}
					}
				}
			}

			return numer;
		}

		public void Zatwierdzanie(ZmianaDokumentuHandlowegoArgs args) {
		}

		public void Zatwierdzony(ZmianaDokumentuHandlowegoArgs args) {


		}

		
	}

}




namespace DachyExt.Zamowienia {
	class DolaczZaliczkiWorker {
		public void DolaczZaliczki(){
		}
	}
}
