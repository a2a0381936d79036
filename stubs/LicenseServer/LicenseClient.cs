// Stand-in for the licence server, which can't be reached here: it ALWAYS refuses a product key,
// with a reason, so no key ever activates the full version.
namespace LicenseServer
{
    public static class LicenseClient
    {
        /// <summary>
        /// Asks the server whether the product key may activate the computer with this id. Returns
        /// true when it is accepted; otherwise false, with the server's reason in failureReason.
        /// </summary>
        public static bool CheckKey(string productKey, string computerId, out string failureReason)
        {
            failureReason = "The licence server is not available in this build, so the product key could not be verified.";
            return false;
        }
    }
}
