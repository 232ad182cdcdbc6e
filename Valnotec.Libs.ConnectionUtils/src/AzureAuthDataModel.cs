/*
 * Carries the three OAuth2 settings that the auth endpoint returns as JSON.
 */
namespace Valnotec.Libs.ConnectionUtils
{
    public class AzureAuthDataModel
    {
        public string Tenant { get; set; }
        public string NativeAppId { get; set; }
        public string WebAppUri { get; set; }
    }
}
