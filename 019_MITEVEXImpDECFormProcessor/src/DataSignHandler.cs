/*
 * Provides a static signing call that ignores its input, returns false, and leaves both outputs
 * empty.
 */
namespace MITEVEX.Imp.DECFormProcessor
{
    public class DataSignHandler
    {
        public static bool SignData(string data, out string signData, out string err)
        {
            signData = string.Empty;
            err = string.Empty;
            return false;
        }
    }
}
