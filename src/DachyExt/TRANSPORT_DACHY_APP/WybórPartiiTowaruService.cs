/*
 * Narrows the stock resources offered for a finished-product position on an outgoing warehouse
 * document. Each available resource with a normal batch is checked against the position that
 * created its batch. For "PWP" and "MMP" sources the code climbs parent relations to an order
 * position. It keeps the resource when that order position matches the one the current position
 * hangs from, when its "Archiwalna" feature is true, or when PozycjaZamInfoWorker reports a WZ for
 * it. Resources from any other source document are kept, and the filtered list replaces
 * args.Zasoby.
 */
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Towary;
using System;
using System.Collections.Generic;

namespace DachyExt
{
    class WybórPartiiTowaruService : IWybórPartiiTowaru
    {
        public void WybierzPartie(WybórPartiiTowaruArgs args)
        {
            // Positions on documents whose definition symbol starts with "INW" leave args
            // untouched, as does any position not matched by the next condition.
            if (args.Pozycja.Dokument.Definicja.Symbol.StartsWith("INW", StringComparison.CurrentCulture))
            {
            
            }
            else if (args.Pozycja.Towar.Typ == TypTowaru.Wyrób && (args.Pozycja.Dokument.KierunekMagazynu == KierunekMagazynu.Rozchód))
            {

                List<Zasob> zasoby = new List<Zasob>();
                foreach (Zasob zas in args.DostępneZasoby)
                {
                    // Batches of any type other than Normalna are dropped from the result,
                    // whatever document they came from.
                    if (zas.Partia.Typ != TypPartii.Normalna) continue;
                    PozycjaDokHandlowego pozycja = zas.Partia.Pozycja;
                    if(pozycja.Dokument.Definicja.Symbol == "PWP")
                    {
                        try
                        {
                            // Three Zaangażowania hops up from the batch's PWP position; if any
                            // hop throws, the outer catch keeps the resource.
                            PozycjaDokHandlowego elementzamówienia = pozycja.Nadrzędne[TypRelacjiHandlowej.Zaangażowania].Nadrzędne[TypRelacjiHandlowej.Zaangażowania].Nadrzędne[TypRelacjiHandlowej.Zaangażowania];
                            PozycjaDokHandlowego wybzam = null;
                            try
                            {
                                if (args.Pozycja.Dokument.Definicja.Symbol == "MMW")
                                {
                                    // For an MMW document the order link is reached through the
                                    // Realizacja parent first. A failure here is swallowed and
                                    // leaves wybzam null, so the resource falls through to the
                                    // archival/WZ test.
                                    wybzam = args.Pozycja.Nadrzędne[TypRelacjiHandlowej.Realizacja].Nadrzędne[TypRelacjiHandlowej.Zaangażowania];
                                }
                                else
                                {
                                    wybzam = args.Pozycja.Nadrzędne[TypRelacjiHandlowej.Zaangażowania];
                                }
                            }
                            catch
                            {

                            }
                            if (wybzam == elementzamówienia)
                            {
                                zasoby.Add(zas);
                            }
                            else
                            {
                                PozycjaZamInfoWorker zamInfo = new PozycjaZamInfoWorker();
                                zamInfo.Pozycja = elementzamówienia;
                                // The feature value is unboxed to bool, so a non-bool value throws
                                // and the outer catch keeps the resource.
                                if ((bool)elementzamówienia.Features["Archiwalna"] || zamInfo.WZ != null)
                                {
                                    zasoby.Add(zas);
                                }
                            }
                        }
                        catch
                        {
                            zasoby.Add(zas);
                        }
                    }
                    else if(pozycja.Dokument.Definicja.Symbol == "MMP")
                    {
                        try
                        {
                            // For MMP batches the first hop follows ZadysponujZAP, then two
                            // Zaangażowania hops. The current position is matched through a single
                            // Zaangażowania hop, with no MMW special case.
                            PozycjaDokHandlowego elementzamówienia = pozycja.Nadrzędne[TypRelacjiHandlowej.ZadysponujZAP].Nadrzędne[TypRelacjiHandlowej.Zaangażowania].Nadrzędne[TypRelacjiHandlowej.Zaangażowania];
                            PozycjaDokHandlowego wybzam = null;
                            try
                            {
                                wybzam = args.Pozycja.Nadrzędne[TypRelacjiHandlowej.Zaangażowania];
                            }
                            catch
                            {

                            }
                            if (wybzam == elementzamówienia)
                            {
                                zasoby.Add(zas);
                            }
                            else
                            {
                                PozycjaZamInfoWorker zamInfo = new PozycjaZamInfoWorker();
                                zamInfo.Pozycja = elementzamówienia;
                                if ((bool)elementzamówienia.Features["Archiwalna"] || zamInfo.WZ != null)
                                {
                                    zasoby.Add(zas);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            zasoby.Add(zas);
                        }
                    }
                    else
                    {
                        zasoby.Add(zas);
                    }
                    
                   
                   
                }
                // Assigned only in the finished-product outgoing branch; the list keeps the order
                // of args.DostępneZasoby.
                args.Zasoby = zasoby;
              
            }

        }
    }
}
