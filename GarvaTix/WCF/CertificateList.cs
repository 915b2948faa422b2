namespace WCF
{
    /// <summary>
    /// Declares no members, so an instance holds no state.
    /// </summary>
    public class CertificateList
    {
        public CertificateList()
        { }
    }
}
