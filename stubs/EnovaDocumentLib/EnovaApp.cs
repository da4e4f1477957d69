// Stands in for the maker's own import library (EnovaDocumentLib / DokumentLibraryCore), which is not available;
// written from its callers in src/ (src/Dachy/Rozliczenie/SchematRozliczeniaWorker.cs).

using System;
using Soneta.Business;

namespace EnovaDocumentLib
{
    // Keeps the login of the enova365 function that started an import, for EnovaErp.CreateSession.
    public static class EnovaApp
    {
        private static Login login;

        public static void StartEnovaFunction(Context cx)
        {
            if (cx == null)
            {
                throw new ArgumentNullException("cx");
            }
            login = cx.Login;
        }

        internal static Login Login
        {
            get { return login; }
        }
    }

    // Opens sessions on the login EnovaApp.StartEnovaFunction kept.
    public static class EnovaErp
    {
        public static Session CreateSession(bool readOnly, bool config)
        {
            Login login = EnovaApp.Login;
            if (login == null)
            {
                throw new InvalidOperationException("No enova365 login: EnovaApp.StartEnovaFunction was not called.");
            }
            return login.CreateSession(readOnly, config);
        }
    }
}
