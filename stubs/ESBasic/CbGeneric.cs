// Stand-in for ESBasic (third-party, not served): the generic callback delegates the updater uses.
namespace ESBasic
{
    public delegate void CbGeneric();

    public delegate void CbGeneric<T>(T obj);

    public delegate void CbGeneric<T1, T2>(T1 obj1, T2 obj2);

    public delegate void CbGeneric<T1, T2, T3>(T1 obj1, T2 obj2, T3 obj3);

    /// <summary>Severity of a logged error.</summary>
    public enum ErrorLevel
    {
        Low,
        Standard,
        High,
        Fatal
    }
}
