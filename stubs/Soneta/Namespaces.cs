// Stand-in for enova365: namespaces that src/ imports without using a type from them. Each holds a marker class
// so that the import resolves. Written from the callers in src/.
namespace Soneta.Kadry
{
    /// <summary>Marker of the namespace.</summary>
    public static class KadryNamespace { }
}

namespace Soneta.Handel.DaneHandlowe
{
    /// <summary>Marker of the namespace.</summary>
    public static class DaneHandloweNamespace { }
}

namespace Soneta.Handel.RelacjeHandloweWorker
{
    /// <summary>Marker of the namespace.</summary>
    public static class RelacjeHandloweWorkerNamespace { }
}

namespace Soneta.Zadania.Rozszerzenia
{
    /// <summary>Marker of the namespace.</summary>
    public static class RozszerzeniaNamespace { }
}

namespace Soneta.Data
{
    /// <summary>Marker of the namespace.</summary>
    public static class DataNamespace { }
}
