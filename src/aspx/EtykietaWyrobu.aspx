<%@ Page Language="C#" %>
<%@ Import Namespace="Soneta.Business" %>
<%@ Import Namespace="Soneta.Handel" %>
<%-- Etykieta wyrobu: jedna etykieta na każdą pozycję dokumentów, które wydruk dostaje w kontekście
     (ListaDokumentow.DrukujWszystkie: DokumentHandlowy[]). --%>
<script runat="server">
    private DokumentHandlowy[] dokumenty = new DokumentHandlowy[0];

    [Context]
    public DokumentHandlowy[] Dokumenty
    {
        set { dokumenty = value ?? new DokumentHandlowy[0]; }
    }
</script>
<html>
<head>
    <title>Etykiety wyrobów</title>
    <style>
        .etykieta { width: 10cm; border: 1px solid black; margin: 2mm; padding: 2mm; page-break-inside: avoid; font-family: Arial; }
        .kod { font-size: 14pt; font-weight: bold; }
    </style>
</head>
<body>
<% foreach (DokumentHandlowy dok in dokumenty) { foreach (PozycjaDokHandlowego poz in dok.Pozycje) { %>
    <div class="etykieta">
        <div class="kod"><%= poz.Towar.Kod %></div>
        <div><%= poz.Towar.Nazwa %></div>
        <div>Ilość: <%= poz.Ilosc %></div>
        <div>Dokument: <%= dok.Numer.NumerPelny %></div>
        <div>Odbiorca: <%= dok.Kontrahent %></div>
    </div>
<% } } %>
</body>
</html>
