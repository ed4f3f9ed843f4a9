/*
 * Checks a licence code against the licence server. Both public calls go through LicenseRequest,
 * which builds the request from the code and this device's machine code. A 200 answer marks the
 * running instance as pro and stores the code in the local settings. StartVerifyLicense turns the
 * status into 1, 0 or -1, while GetLicensePackage passes the raw status on.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Windows.Security.Cryptography;
using Windows.Storage;
using Windows.System.Profile;

namespace libdict
{
    public partial class EuLibs
    {

        // Set only when the licence server accepts, for this run; nothing stored sets it.
        private bool _proVersion;

        public bool IsProVersion()
        {
            return _proVersion;
        }

        public string GetMachineCode()
        {
            // The package-specific hardware token's Id bytes as upper-case hex, sent as
            // machinecode on every licence call.
            return CryptographicBuffer.EncodeToHexString(HardwareIdentification.GetPackageSpecificToken(null).Id).ToUpperInvariant();
        }

        /// <summary>1 accepted, 0 refused, -1 no answer.</summary>
        public async Task<int> StartVerifyLicense(string code)
        {
            var status = await LicenseRequest(false, code);
            // Example: 200 gives 1, 403 gives 0, and the -1 of a failed request stays -1.
            return status < 0 ? -1 : status == 200 ? 1 : 0;
        }

        /// <summary>The licence server's HTTP status for the signed-in account (-1 no answer).</summary>
        public Task<int> GetLicensePackage(string code)
        {
            return LicenseRequest(true, code);
        }

        private async Task<int> LicenseRequest(bool withAccount, string code)
        {
            // withAccount picks the package path, otherwise verify. Only the code is URL-encoded;
            // the machine code is already hex.
            var url = ApiBase + "license/" + (withAccount ? "package" : "verify") + "?code=" + WebUtility.UrlEncode(code) + "&machinecode=" + GetMachineCode();
            try
            {
                // Verify is a POST with no body; package is a GET that carries the account's
                // Authorization header.
                var request = new HttpRequestMessage(withAccount ? HttpMethod.Get : HttpMethod.Post, url);
                if (withAccount)
                {
                    request.Headers.TryAddWithoutValidation("Authorization", GenerateAuthorizationHead(url));
                }
                using (var response = await Http.SendAsync(request))
                {
                    // Only 200 counts. Any other status returns its number and leaves _proVersion
                    // and the settings as they were.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        _proVersion = true;
                        ApplicationData.Current.LocalSettings.Values["MAIN_Licensed"] = "True";
                        ApplicationData.Current.LocalSettings.Values["MAIN_SerialCode"] = code;
                    }
                    return (int)response.StatusCode;
                }
            }
            catch (Exception)
            {
                // Any exception while sending becomes -1, so callers can tell no answer from a
                // refusal.
                return -1;
            }
        }
    }
}
