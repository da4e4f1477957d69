using Soneta.Business;
using Soneta.Handel;
using Soneta.Towary;
using Soneta.Zadania;
using DachyDBExt;
using DachyExt;

// Rejestracja rozszerzenia: workery dla typów wierszy, serwisy zdarzeń dokumentów i listy (ViewInfo).
[assembly: Worker(typeof(PozZamDachuWorker), typeof(PozycjaDokHandlowego))]
[assembly: Worker(typeof(PozycjaZamInfoWorker), typeof(PozycjaDokHandlowego))]
[assembly: Worker(typeof(PozycjaRozliczeniaWorker), typeof(PozycjaDokHandlowego))]
[assembly: Worker(typeof(KartaKreguWorker), typeof(PozycjaDokHandlowego))]
[assembly: Worker(typeof(PanelZamowienOperacjeWorker), typeof(PozycjaDokHandlowego))]
[assembly: Worker(typeof(ZamDachInfoWorker), typeof(DokumentHandlowy))]
[assembly: Worker(typeof(ZamWydrukInfoWorker), typeof(DokumentHandlowy))]
[assembly: Worker(typeof(ZlecenieInfoWorker), typeof(DokumentHandlowy))]
[assembly: Worker(typeof(FunkcjaSkrotyDok), typeof(DokumentHandlowy))]
[assembly: Worker(typeof(FunkcjaRozlicz), typeof(DokumentHandlowy))]
[assembly: Worker(typeof(RozliczenieWorker), typeof(DokumentHandlowy))]
[assembly: Worker(typeof(FunkcjaDodajWZdoFV), typeof(DokumentHandlowy))]
[assembly: Worker(typeof(FunkcjaDodajFaktureZaliczkowa), typeof(DokumentHandlowy))]
[assembly: Worker(typeof(FunkcjaGenerujZlecenieProdukcyjne), typeof(DokumentHandlowy))]
[assembly: Worker(typeof(KorektaRozliczeniaPWP), typeof(DokumentHandlowy))]
[assembly: Worker(typeof(DowodDostawyTransportWorker), typeof(DokumentHandlowy))]
[assembly: Worker(typeof(RozDachElemWorker), typeof(RozDachElem))]
[assembly: Worker(typeof(DachyKartotekaWorker), typeof(Towar))]
[assembly: Worker(typeof(FunkcjaGenerujKartoteki), typeof(Towar))]
[assembly: Worker(typeof(KorektaStanProduktow), typeof(Towar))]
[assembly: Worker(typeof(FunkcjaINWDostawami), typeof(Towar))]
[assembly: Worker(typeof(SpecyfikacjaTranspExtedner), typeof(Zadanie))]
[assembly: Worker(typeof(SchematRozliczeniaWorker), typeof(Context))]

[assembly: Service(typeof(IZmianaDokumentuHandlowego), typeof(ZmianaDokumentuService))]
[assembly: Service(typeof(ITworzenieDokumentuHandlowego), typeof(TworzenieDokumentuHandlowegoService))]
[assembly: Service(typeof(ITworzenieRelacjiHandlowej), typeof(TworzenieRelacjiHandlowejService))]
[assembly: Service(typeof(ITworzeniePozycjiRelacjiHandlowej), typeof(TworzeniePozycjiRelacjiHandlowejService))]
[assembly: Service(typeof(IKasowanieDokumentuHandlowego), typeof(KasowanieDokumentuHandlowegoService))]
[assembly: Service(typeof(IWybórPartiiTowaru), typeof(WybórPartiiTowaruService))]

[assembly: FolderView("Panel zamówień", typeof(PanelZamowien))]
[assembly: FolderView("Lista zamówień", typeof(ListaZamowienUB))]
[assembly: FolderView("Rozliczenia", typeof(RozliczeniaViewInfo))]
[assembly: FolderView("Panel produkcji", typeof(PanelProdukcja))]
[assembly: FolderView("Dowody dostawy", typeof(DowodyDostawyViewInfo))]
[assembly: FolderView("Transporty", typeof(TransportyViewInfo))]
[assembly: FolderView("Karty kręgów", typeof(KartyKreguView))]
