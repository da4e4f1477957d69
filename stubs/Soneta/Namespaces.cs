// Stand-in for enova365: the namespaces src/ imports. Written from the callers in src/.
// Namespaces src/ imports without using a type from them: each holds a marker so that the import resolves.
namespace Soneta.Kadry { /// <summary>Marker of the namespace.</summary>
    public static class KadryNamespace { } }
namespace Soneta.Handel.DaneHandlowe { /// <summary>Marker of the namespace.</summary>
    public static class DaneHandloweNamespace { } }
namespace Soneta.Handel.RelacjeHandloweWorker { /// <summary>Marker of the namespace.</summary>
    public static class RelacjeHandloweWorkerNamespace { } }
namespace Soneta.Zadania.Rozszerzenia { /// <summary>Marker of the namespace.</summary>
    public static class RozszerzeniaNamespace { } }
namespace Soneta.Data { /// <summary>Marker of the namespace.</summary>
    public static class DataNamespace { } }
