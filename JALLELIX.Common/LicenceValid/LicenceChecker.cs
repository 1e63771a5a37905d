/*
 * Decides whether this installation may run by asking an HTTP licence endpoint from the shared
 * configuration, keyed by the company tax number. It returns the server's reply text, or an error
 * text, through the out parameter. Every path assigns validationMessage before returning, and web,
 * URI and unsupported-scheme failures return false instead of throwing.
 */
using System;
using System.IO;
using System.Net;

namespace JALLELIX.Common.LicenceValid
{
    /// <summary>Asks the licence server of the settings (LicenceServerUrl) whether the company (CompanyNIP) holds a licence:
    /// GET &lt;LicenceServerUrl&gt;?nip=&lt;NIP&gt;; only an answer 200 whose body is "VALID" is a yes.</summary>
    public static class LicenceChecker
    {
        public static bool IsLicenceValid(out string validationMessage)
        {
            var configuration = Helpers.JallelixConf.Configuration;
            if (string.IsNullOrWhiteSpace(configuration.LicenceServerUrl))
            {
                validationMessage = "Brak adresu serwera licencji w ustawieniach.";
                return false;
            }
            try
            {
                // The NIP is URL-escaped, and a null NIP becomes an empty query value. The query
                // string is appended directly to the configured URL, so that URL must not already
                // carry one.
                var request = WebRequest.Create(configuration.LicenceServerUrl + "?nip=" + Uri.EscapeDataString(configuration.CompanyNIP ?? ""));
                request.Timeout = 15000;
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    var answer = reader.ReadToEnd().Trim();
                    // The trimmed body is returned as the message even when it is not VALID, so
                    // the caller sees the server's own reason.
                    validationMessage = answer;
                    return response.StatusCode == HttpStatusCode.OK && answer == "VALID";
                }
            }
            catch (WebException ex)
            {
                // A non-success status arrives here with the response attached, and its trimmed
                // body becomes the message. A timeout or refused connection has no response and
                // yields the exception text.
                var response = ex.Response as HttpWebResponse;
                validationMessage = response == null
                    ? "Serwer licencji nie odpowiada: " + ex.Message
                    : new StreamReader(response.GetResponseStream()).ReadToEnd().Trim();
                return false;
            }
            catch (Exception ex) when (ex is UriFormatException || ex is NotSupportedException)
            {
                validationMessage = "Błędny adres serwera licencji: " + ex.Message;
                return false;
            }
        }
    }
}
