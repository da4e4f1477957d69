/*
 * Provides a task view for transport orders and a worker that drives the settlement document
 * through its life: attaching orders, pricing positions, checking and tidying before approval,
 * creating follow-up stock documents, undoing and repairing. The view finds its definition by the
 * symbol in Trans_DEF and reads a TransportParms object from the context. The worker methods read
 * settlement elements from DachyExtModule.RozDachElementy, indexed by position. They write through
 * separate Session.Logout(true) transactions, each closed with CommitUI.
 * PorzadkiPrzedZatwierdzeniem calls NaprawRozliczenie, and TworzPWP expects the settlement's
 * "Rozchód" child documents to exist already.
 */
using System;
using System.Collections.Generic;
using Soneta.Business;
using Soneta.Types;
using Soneta.Handel;
using Soneta.Towary;
using Soneta.Magazyny;
using Soneta.CRM;
using Soneta.Zadania;

namespace DachyExt
{
	#region TransportyViewInfo
	/// <summary>
	/// View definition registered under the resource name "Transporty"; its context setup must put
	/// TransportParms in place before CreateView can build anything.
	/// </summary>
	public class TransportyViewInfo : ViewInfo
        {
            /// <summary>
            /// Symbol used to look up both the task definition and the relation name passed to the
            /// new-row attribute.
            /// </summary>
            public static string Trans_DEF = "TRANS";
            public TransportyViewInfo()
            {
                this.ResourceName = "Transporty";
                this.InitContext += new ContextEventHandler(TransportyViewInfo_InitContext);
                this.CreateView += new CreateViewEventHandler(TransportyViewInfo_CreateView);
            }
            void TransportyViewInfo_InitContext(object sender, ContextEventArgs args)
            {
                // TryAdd keeps an existing TransportParms in the context, so a reopened view keeps
                // the Kontrahent and Stan already chosen.
                args.Context.TryAdd<TransportParms>(() => new TransportParms(args.Context));
            }

            void TransportyViewInfo_CreateView(object sender, CreateViewEventArgs args)
            {
                TransportParms parms;
                // When no TransportParms is found, args.View stays unset and no view is produced.
                if (!args.Context.Get<TransportParms>(out parms))
                    return;
                args.View = ViewCreate(parms);
            }

            protected View ViewCreate(TransportParms pars)

            {
                // Resolves the task definition whose symbol equals Trans_DEF, then builds a view
                // over only the tasks of that definition; a missing definition symbol makes the
                // indexer lookup fail here.
                View view = ZadaniaModule.GetInstance(pars.Session).Zadania.WgDefinicja[ZadaniaModule.GetInstance(pars).DefZadan.WgSymbolu[Trans_DEF]].CreateView();
                // Replaces the default new-row choices with a single MyNewTransportyAttribute, so
                // new rows are created through it with the "Rozliczenie" label and Trans_DEF
                // symbol.
                view.NewRows = new NewRowAttribute[] { new MyNewTransportyAttribute("Rozliczenie", Trans_DEF) };
                return view;
            }

            /// <summary>
            /// Context parameters for the view; each setter calls OnChanged so that dependents of
            /// the context are notified of the new value.
            /// </summary>
            public class TransportParms : ContextBase
            {
                #region Parametry Sesji
                private Kontrahent knt;
                private StanZlecen stan;

                public enum StanZlecen { Nierozliczone, Rozliczone, Wszystkie };
                public Kontrahent Kontrahent
                {
                    get { return knt; }
                    set
                    {
                        knt = value;
                        this.OnChanged();
                    }
                }
                public StanZlecen Stan
                {
                    get { return stan; }
                    set
                    {
                        stan = value;
                        this.OnChanged();
                    }
                }
                #endregion

                public TransportParms(Context context) : base(context) { }
               
            }
		}


	#endregion

	#region RozliczenieWorker
		/// <summary>
		/// Holds the actions and helpers for a settlement document; the instance methods act on
		/// Dokument, while the static helpers receive the document or position directly.
		/// </summary>
		public class RozliczenieWorker
		{
			/// <summary>
			/// Filled from the context when an action runs; DodajZlecenieFN, CofnijRozliczenie and
			/// NaprawRozliczenie read it and fail when it is null.
			/// </summary>
			[Context]
			public DokumentHandlowy Dokument { get; set; }
			
			public void DodajZlecenieFN(DokumentHandlowy zlec)
			{
				// Gets the document relation service from the session; the handler set answers the
				// service's document-selection callback with Dokument, so the order is attached
				// under this settlement and no user choice is needed.
				var ServRelac = (Soneta.Handel.RelacjeDokumentow.Api.IRelacjeService)Dokument.Session.GetService(typeof(Soneta.Handel.RelacjeDokumentow.Api.IRelacjeService));
				var handlers = new Soneta.Handel.RelacjeDokumentow.Api.HandlerSet()
					{
						WybierzDokumentyCallback = (p => p.DokumentWybrany = Dokument)
					};
				ServRelac.DolaczPodrzednyIndywidualny(new DokumentHandlowy[] { zlec }, "Rozliczenie", null, handlers);

				// Only the first position of the order is handled, because of the break; its
				// "Rozliczenie" child position gets foil added through
				// PozycjaRozliczeniaWorker.DodajFolie(false).
				foreach (PozycjaDokHandlowego poz in zlec.Pozycje)
				{
					var Worker = new PozycjaRozliczeniaWorker();
					Worker.Pozycja = poz.Podrzędne["Rozliczenie"].Pozycja;
					Worker.DodajFolie(false);
					break;
				}
			}
			/// <summary>
			/// Computes the cost of a settlement position and stores it on the position; the
			/// computed total is returned even if storing it throws.
			/// </summary>
			public static Currency PrzeliczPozycje(PozycjaDokHandlowego pozycja)
			{
                Currency suma = new Currency();
                Currency narzutRobocizny, nakladyWydzialowe;

                var module = DachyDBExt.DachyExtModule.GetInstance(pozycja.Session);
                // Outgoing elements (Ujemny) add their value and incoming ones (Dodatni) subtract
                // it; elements with any other direction are ignored.
                foreach (var el in module.RozDachElementy.WgPozycja[pozycja])
                {
                    if (el.KierunekMagazynu == KierunekPartii.Ujemny)
                    {
                        suma += el.Wartosc;
                    }
                    if (el.KierunekMagazynu == KierunekPartii.Dodatni)
                    {
                        suma -= el.Wartosc;
                    }
                }


                CfgDachyConfigExtender cfg = new CfgDachyConfigExtender();
                cfg.Session = pozycja.Session;

                // Example: elements netting to 80 with WspRobocizna 0.5 give labour 40, then
                // WspKosztyWydzialowe 0.1 gives (80+40)*0.1 = 12, so the total becomes 132.
                narzutRobocizny = suma * cfg.WspRobocizna;
                nakladyWydzialowe = (suma + narzutRobocizny) * cfg.WspKosztyWydzialowe;

                suma += narzutRobocizny + nakladyWydzialowe;

                // Any exception during the write is caught and discarded, so the position may keep
                // its old values while the method still returns suma.
                try
                {
                    using (var cc = pozycja.Session.Logout(true))
                    {

                        // The unit price is filled in only when it is still zero and the quantity
                        // is nonzero; with a total of 132 and quantity 4 it becomes 33. A price
                        // that is already set is kept.
                        if (pozycja.Cena.Value == 0 && pozycja.Ilosc.Value != 0)
                        {
                            pozycja.Cena = (DoubleCy)new Currency((double)suma.Value / pozycja.Ilosc.Value);
                        }
                        pozycja.NettoCy = suma;
                        // The two surcharges are kept in the features "KW" and "KR" next to the
                        // net value, so the makeup of NettoCy can be read back later.
                        pozycja.Features["KW"] = nakladyWydzialowe;
                        pozycja.Features["KR"] = narzutRobocizny;
                        cc.CommitUI();
                    }
                }
                catch (Exception)
                {


                }

                return suma;

			}
			/// <summary>
			/// Returns how much of the position's quantity is not yet covered by length elements;
			/// for example, quantity 10 with Dugość elements of 3 and 4 leaves 3.
			/// </summary>
			public static Quantity iloscWyrobuPozostala(PozycjaDokHandlowego pozycja)
			{
				Quantity ilWyrobu = Quantity.Zero;
				var module = DachyDBExt.DachyExtModule.GetInstance(pozycja.Session);
				foreach (var el in module.RozDachElementy.WgPozycja[pozycja])
				{
					if (el.Typ == DachyDBExt.TypElementuRozliczenia.Dugość)
					{
						ilWyrobu += el.IloscWyrobu;
					}
				}
				return pozycja.Ilosc - ilWyrobu;
			}
			
			/// <summary>
			/// Must run before the settlement is approved: it rejects positions that are not fully
			/// settled, removes unused issue lines and documents, repairs the settlement and
			/// realigns position values.
			/// </summary>
			public static void PorzadkiPrzedZatwierdzeniem(Soneta.Handel.DokumentHandlowy Rozliczenie)
			{
                PozycjaRozliczeniaWorker pozRoz = new PozycjaRozliczeniaWorker();

                // A single worker is reused for every position by reassigning Pozycja; any
                // position with a positive remaining product quantity throws and stops the whole
                // procedure before anything is deleted.
                foreach (PozycjaDokHandlowego poz in Rozliczenie.Pozycje)
                {
                    pozRoz.Pozycja = poz;
                    if (pozRoz.PozostalaIloscWyrobu.Value > 0)
                    {
                        throw new Exception("Pozycja " + poz + " nie jest prawidłowo rozliczona."
                            + " Popraw rozliczenie tej pozycji lub usuń ją z dokumentu");
                    }

                }
                DachyDBExt.DachyExtModule module;
				module = DachyDBExt.DachyExtModule.GetInstance(Rozliczenie);
				// For each "Rozchód" child, lines with no settlement element referring to them as
				// their realisation are deleted.
				foreach (DokumentHandlowy dok in Rozliczenie.Podrzędne["Rozchód"].Dokumenty)
				{
					using (var tr = Rozliczenie.Session.Logout(true))
					{
						foreach (var poz in dok.Pozycje)
						{
							if (module.RozDachElementy.WgRealizacjaPozycja[poz].CreateView().Count == 0)
							{
								poz.Delete();
							}
						}


						tr.CommitUI();
					}
					// Deletion is committed first so the count reflects it; a child document left
					// with no lines is deleted as a whole.
					if (((SubTable)dok.Pozycje).Count == 0)
					{
						using (var tr = Rozliczenie.Session.Logout(true))
						{
							dok.Delete();
							tr.CommitUI();
						}
					}
				}
				// Elements are repaired before values are recomputed, because WartoscNettoDokCalc
				// is computed from the repaired state.
				RozliczenieWorker rozliczenieWorker = new RozliczenieWorker();
				rozliczenieWorker.Dokument = Rozliczenie;
				rozliczenieWorker.NaprawRozliczenie();
				PozycjaRozliczeniaWorker pozRozliczeniaWkr = new PozycjaRozliczeniaWorker();
				using (var tr = Rozliczenie.Session.Logout(true))
				{
					foreach (PozycjaDokHandlowego pozRozl in Rozliczenie.Pozycje)
					{
						pozRozliczeniaWkr.Pozycja = pozRozl;
						// A position is rewritten only when its value differs from the computed
						// one; the price is derived as value divided by quantity, for example 150
						// over 3 gives 50, and it is skipped for zero quantity.
						if (pozRozl.WartoscCy != (Currency)pozRozliczeniaWkr.WartoscNettoDokCalc)
						{
							if (pozRozl.Ilosc.Value != 0)
								pozRozl.Cena = (DoubleCy)new Currency(pozRozliczeniaWkr.WartoscNettoDokCalc / (decimal)pozRozl.Ilosc.Value);
							pozRozl.WartoscCy = new Currency(pozRozliczeniaWkr.WartoscNettoDokCalc);
						}
                        
                    }
					tr.CommitUI();
				}
			}
			public static void PrzeksztalceniaRozliczenie(Soneta.Handel.DokumentHandlowy Rozliczenie)
			{
            }
			/// <summary>
			/// Builds the output documents after settlement: issue lines for each delivery that
			/// closes a coil, a PWP receipt with batch numbers and converted goods, and a PWO
			/// receipt for waste.
			/// </summary>
			public static void TworzPWP(Soneta.Handel.DokumentHandlowy Rozliczenie)
			{
				DokumentHandlowy rozchod = null;
				// When several "Rozchód" children exist, the last one enumerated is used.
				foreach (DokumentHandlowy rozch in Rozliczenie.Podrzędne["Rozchód"].Dokumenty)
				{
					rozchod = rozch;
				}

				DachyDBExt.DachyExtModule module;
				module = DachyDBExt.DachyExtModule.GetInstance(Rozliczenie);
				// Keys are deliveries named by elements marked KoniecKregu, each recorded once;
				// values are filled later with the issue line created for that delivery.
				Dictionary<PozycjaDokHandlowego, PozycjaDokHandlowego> konceKregow = new Dictionary<PozycjaDokHandlowego, PozycjaDokHandlowego>();

				foreach (PozycjaDokHandlowego poz in Rozliczenie.Pozycje)
				{
					foreach (var el in module.RozDachElementy.WgPozycja[poz])
					{
						if (el.KoniecKregu)
						{
							if (!konceKregow.ContainsKey(el.Dostawa))
							{
								konceKregow.Add(el.Dostawa, null);
							}
						}
					}
				}

				HandelModule mod = HandelModule.GetInstance(Rozliczenie.Session);
				using (var tr = Rozliczenie.Session.Logout(true))
				{
					List<PozycjaDokHandlowego> dostawy = new List<PozycjaDokHandlowego>(konceKregow.Keys);
					foreach (PozycjaDokHandlowego poz in dostawy)
					{
						PozycjaDokHandlowego pd = new PozycjaDokHandlowego(rozchod);

						mod.PozycjeDokHan.AddRow(pd);
						pd.Towar = poz.Towar;
						pd.Dostawa = poz.Dostawa;
						Quantity il = Quantity.Zero;
						// The issued quantity is the sum of stock in the issue document's
						// warehouse whose original batch comes from this delivery position.
						foreach (Zasob z in poz.Towar.Zasoby)
						{
							if (z.Magazyn == rozchod.Magazyn && z.PartiaPierwotna.Pozycja == poz)
							{
								il += z.Ilosc;
							}

						}
						pd.Ilosc = il;
						konceKregow[poz] = pd;
					}
					tr.CommitUI();
				}

				// The issue document is approved before the PWP is created from the settlement.
				if (rozchod.Stan == StanDokumentuHandlowego.Bufor)
				{
					using (var tr = Rozliczenie.Session.Logout(true))
					{
						rozchod.Stan = StanDokumentuHandlowego.Zatwierdzony;
						tr.CommitUI();
					}
				}


				var ServRelac = (Soneta.Handel.RelacjeDokumentow.Api.IRelacjeService)Rozliczenie.Session.GetService(typeof(Soneta.Handel.RelacjeDokumentow.Api.IRelacjeService));
				// The relation service creates the child "PWP" document, and the warehouse
				// callback always answers with the warehouse whose symbol is "MWG".
				var pwp = ServRelac.NowyPodrzednyIndywidualny(new DokumentHandlowy[] { Rozliczenie }, "PWP", null,
					new Soneta.Handel.RelacjeDokumentow.Api.HandlerSet()
					{
						WybierzMagazynCallback = (Cx => Cx.Session.GetMagazyny().Magazyny.WgSymbol["MWG"])
					});
				if (pwp != null&&pwp.Length>0)
				{
					foreach (PozycjaDokHandlowego poz in pwp[0].Pozycje)
					{
                        // Only goods whose code starts with "TA." get a new batch number, derived
                        // from the batch of the delivery referenced by the element.
                        if (poz.Towar.Kod.StartsWith("TA."))
                        {
							DachyDBExt.DachyExtModule dach = DachyDBExt.DachyExtModule.GetInstance(poz.Session);
							foreach (var element in dach.RozDachElementy.WgPozycja[poz.Nadrzędne[TypRelacjiHandlowej.Dostawa]])
							{
                                if(element.Dostawa != null)
                                {
									string partiaDostawy = (string)element.Dostawa.Features["NrPartii"];
									// The prefix is the delivery batch up to "_KR", or up to "_TA"
									// when "_KR" is absent; with neither, the prefix is empty.
									int i = partiaDostawy.IndexOf("_KR");
									if (i<0)
									{
										i = partiaDostawy.IndexOf("_TA");
									}
									string partia = "";
									if (i >= 0)
                                    {
										 partia = partiaDostawy.Substring(0, i);
                                    }
									// Example: delivery batch "ABC_KR_05" and Szerokość 125 give
									// "ABC_TA_125".
									partia += "_TA_" + poz.Towar.Features["Szerokość"];
									// Searches incoming delivery lines on "PW" documents for goods
									// of type Towar whose code matches "TA.%".
									RowCondition warunek = new FieldCondition.Equal("KierunekMagazynu", KierunekPartii.Dodatni)
										& new FieldCondition.Equal("Dokument.TypPartii", TypPartii.Dostawa);
									warunek &= new FieldCondition.Equal("Dokument.Definicja", poz.Module.DefDokHandlowych.WgSymbolu["PW"]);
									warunek &= new FieldCondition.Equal("Towar.Typ", TypTowaru.Towar) 
										& new FieldCondition.Like("Towar.Kod", "TA.%");

									int numer = 0;
									foreach (PozycjaDokHandlowego pozycjaPW in HandelModule.GetInstance(poz.Session).PozycjeDokHan.WgDokument[warunek])
									{
										if (pozycjaPW.Towar.Kod.StartsWith("TA."))
										{
											string nrPartii = (string)pozycjaPW.Features["NrPartii"];
											if (!string.IsNullOrEmpty(nrPartii))
											{
												if (!nrPartii.StartsWith(partia))
												{
													continue;
												}
												// The last underscore-separated part of a matching
												// batch is parsed as its sequence number;
												// non-numeric endings are treated as 0.
												string[] czesci = nrPartii.Split('_');
												int nrP=0;
												if (czesci.Length>0)
												{
													try
													{
														nrP = Int32.Parse(czesci[czesci.Length-1]);
                                                    }
													catch (Exception)
													{
                                                    }
                                                    if (numer < nrP)
													{
                                                        numer = nrP;
                                                    }
												}
											}
										}
									}
									// The next number is the highest found plus one, padded to two
									// digits: "ABC_TA_125_03" existing gives "ABC_TA_125_04". If
									// several elements carry a delivery, each writes NrPartii and
									// the last write stays.
									numer++;
									partia += "_" + numer.ToString().PadLeft(2, '0');
									using (var tr = Rozliczenie.Session.Logout(true))
									{
										poz.Features["NrPartii"] = partia;
										tr.CommitUI();
									}
								}
							}
						}
					}
					TowaryModule towaryModule = TowaryModule.GetInstance(Rozliczenie.Session);
					using (var tr = Rozliczenie.Session.Logout(true))
					{
						// Each issue line created above gets a matching PWP line with the same
						// quantity, price and value.
						foreach (PozycjaDokHandlowego poz in konceKregow.Values)
						{
							PozycjaDokHandlowego pd = new PozycjaDokHandlowego(pwp[0]);
							mod.PozycjeDokHan.AddRow(pd);
							string kod = "KR.";
							// The goods code is the first three characters of the source goods'
							// "Kolor" feature; when that fails, "KR." is used.
							try
							{
								kod = ((string)poz.Towar.Features["Kolor"]).Substring(0, 3);

							}
							catch (Exception)
							{
                            }
							pd.Towar = towaryModule.Towary.WgKodu[kod];
							pd.Ilosc = poz.Ilosc;
							pd.Cena = poz.Cena;
							pd.WartoscCy = poz.WartoscCy;

						}
						tr.CommitUI();
					}
					using (var tr = Rozliczenie.Session.Logout(true))
					{
						pwp[0].Stan = (StanDokumentuHandlowego.Zatwierdzony);
						tr.CommitUI();
					}
				}
				// Waste positions with no realisation line get a line on a single PWO document in
				// the waste warehouse, created only when the first such position is found; each is
				// then linked to its new line so a later run skips it.
				PozycjaRozliczeniaWorker pozRoz = new PozycjaRozliczeniaWorker();
				DokumentHandlowy pwo = null;
				using (var tr = Rozliczenie.Session.Logout(true))
				{

					foreach (PozycjaDokHandlowego poz in Rozliczenie.Pozycje)
					{
						pozRoz.Pozycja = poz;
						
						foreach (var el in pozRoz.PozycjeOdpadow)
						{
							if (el.RealizacjaPozycja == null)
							{
								if (pwo == null)
								{
									pwo = new DokumentHandlowy();
									pwo.Definicja = mod.DefDokHandlowych.WgSymbolu["PWO"];
									pwo.Magazyn = Rozliczenie.Session.GetMagazyny().Magazyny.WgSymbol[RozliczenieExtender.MAG_ODPADOW];

									mod.DokHandlowe.AddRow(pwo);
								}
								
								PozycjaDokHandlowego pd = new PozycjaDokHandlowego(pwo);
								mod.PozycjeDokHan.AddRow(pd);
								pd.Towar = el.Towar;
								pd.Ilosc = el.Ilosc;
								pd.Cena = (DoubleCy)el.Cena;
								el.RealizacjaPozycja = pd;
							}
						}
					}
					// With waste lines, the PWO is linked to the settlement by a copy relation and
					// approved in the same transaction.
					if (pwo != null)
					{
						var def = mod.DefRelHandlowych[145];
						RelacjaHandlowa r = new RelacjaHandlowa.Kopiowania(def, Rozliczenie, pwo);
						mod.RelacjeHandlowe.AddRow(r);
						pwo.Stan = (StanDokumentuHandlowego.Zatwierdzony);

						tr.CommitUI();
					}
                    else
                    {
						// Without waste lines, the transaction is ended without committing.
						tr.Dispose();
                    }
				}

			}
			public void PrzypisanieDostawPWP(DokumentHandlowy PWP)
			{
				foreach (PozycjaDokHandlowego poz in PWP.Pozycje)
				{
					PozycjaDokHandlowego dostawa = null ;
					try
					{
						dostawa = poz.Nadrzędne[TypRelacjiHandlowej.Dostawa].Nadrzędne[TypRelacjiHandlowej.Dostawa].Nadrzędne[TypRelacjiHandlowej.Dostawa];
					}
					catch (Exception)
					{

					}
					if (dostawa != null)
					{
					}
				}
			}
			/// <summary>
			/// Reverses a settlement: it moves child documents back to the buffer, deletes all
			/// settlement elements and the buffered children, then returns the settlement itself to
			/// the buffer.
			/// </summary>
			[Soneta.Business.Action("Cofnij Rozliczenie", Mode = Soneta.Business.ActionMode.SingleSession, Target = Soneta.Business.ActionTarget.Toolbar)]
			public void CofnijRozliczenie()
			{
				if (IsVisibleCofnijRozliczenie(Dokument))
				{
					foreach (var rel in Dokument.PodrzedneRelacje)
					{
						// Approved children are first moved back to the buffer so that the
						// deletion pass below, which deletes only buffered documents, also removes
						// them.
						if (rel.Podrzedny.Stan != StanDokumentuHandlowego.Bufor)
						{
							using (var tr = Dokument.Session.Logout(true))
							{
								rel.Podrzedny.Stan = StanDokumentuHandlowego.Bufor;
								tr.CommitUI();
							}
						}

					}
					var module2 = DachyDBExt.DachyExtModule.GetInstance(Dokument.Session);
					foreach (var poz in Dokument.Pozycje)
					{
						// Each element is deleted in its own transaction.
						foreach (var el in module2.RozDachElementy.WgPozycja[poz])
						{
							using (var tr = Dokument.Session.Logout(true))
							{
								el.Delete();
								tr.CommitUI();
							}
						}
					}
					foreach (var rel in Dokument.PodrzedneRelacje)
					{
						if (rel.Podrzedny.Stan == StanDokumentuHandlowego.Bufor)
						{
							using (var tr = Dokument.Session.Logout(true))
							{
								rel.Podrzedny.Delete();
								tr.CommitUI();
							}
						}
					}
					if (Dokument.Stan != StanDokumentuHandlowego.Bufor)
					{
						using (var tr = Dokument.Session.Logout(true))
						{
							Dokument.Stan = StanDokumentuHandlowego.Bufor;
							tr.CommitUI();
						}
					}
				}
			}
			/// <summary>
			/// The undo action is shown only for documents whose definition symbol equals
			/// RozliczeniaViewInfo.ROZ_DEF.
			/// </summary>
			public static bool IsVisibleCofnijRozliczenie(DokumentHandlowy dok)
			{
				return (dok.Definicja.Symbol == RozliczeniaViewInfo.ROZ_DEF);
			}
			/// <summary>
			/// Re-applies each unrealised element's quantity, then ensures the issue document of an
			/// approved settlement is approved too.
			/// </summary>
			[Soneta.Business.Action("Napraw Rozliczenie", Mode = Soneta.Business.ActionMode.SingleSession, Target = Soneta.Business.ActionTarget.Toolbar)]
			public void NaprawRozliczenie()
			{
				var mod = DachyDBExt.DachyExtModule.GetInstance(Dokument.Session);
				foreach (var poz in Dokument.Pozycje)
				{
					using (var tr = Dokument.Session.Logout(true))
					{
						foreach (var el in mod.RozDachElementy.WgPozycja[poz])
						{
							if (el.RealizacjaPozycja == null)
							{
								// Assigning the current quantity back runs the element's Ilosc
								// setter again without changing the value.
								el.Ilosc = el.Ilosc;
							}
						}
						tr.CommitUI();
					}
				}
				// Skipped for buffered and cancelled settlements; otherwise the last "Rozchód"
				// child is approved if it is still buffered.
				if (Dokument.Stan != StanDokumentuHandlowego.Bufor&& Dokument.Stan != StanDokumentuHandlowego.Anulowany)
				{
					DokumentHandlowy rozchod = null;
					foreach (DokumentHandlowy rozch in Dokument.Podrzędne["Rozchód"].Dokumenty)
					{
						rozchod = rozch;
					}
					if (rozchod.Stan == StanDokumentuHandlowego.Bufor)
					{
						using (var tr = Dokument.Session.Logout(true))
						{
							rozchod.Stan = StanDokumentuHandlowego.Zatwierdzony;
							tr.CommitUI();
						}
					}
				}

			}
			/// <summary>
			/// Same visibility rule as the undo action: only documents of the ROZ_DEF definition.
			/// </summary>
			public static bool IsVisibleNaprawRozliczenie(DokumentHandlowy dok)
			{
				return (dok.Definicja.Symbol == RozliczeniaViewInfo.ROZ_DEF);
			}


		}
	#endregion
}
