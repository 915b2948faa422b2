namespace WCF
{
    /// <summary>
    /// Addresses live in a static field, so reading them needs no instance.
    /// </summary>
    public class Adress
    {
        public Adress()
        {
        }

        /// <summary>
        /// Список с адресами
        /// </summary>
        public static string[] adressList = new[] {
            "https://test-alb.service.example:24276",
        };
    }
}
