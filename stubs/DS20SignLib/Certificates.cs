// Stand-in for the DS20SignLib interop type Certificates: the certificates on the virtual USB key.
namespace DS20SignLib
{
    public class Certificates
    {
        public int Count
        {
            get { return VirtualKey.CertCount; }
        }

        /// <summary>
        /// 选择证书. 没有对话框: 只有一个证书时选它, 有多个时选第一个, 没有证书返回 -1.
        /// </summary>
        public int Select()
        {
            return Count > 0 ? 0 : -1;
        }

        public Certificate GetCertByIndexEx(int index)
        {
            return index >= 0 && index < Count ? new Certificate(VirtualKey.LoadCert(index), index) : null;
        }
    }

    public enum CERT_ENCODING
    {
        CERTENCODING_BASE64 = 0
    }
}
