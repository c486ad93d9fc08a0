/*
 * Small helpers sharing one static HttpClient: a GET that blocks until the body arrives and turns
 * any failure into its message text, an MD5 digest as upper-case hex without dashes, and a
 * digits-only test.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace CustomRenderer.Models
{
    public class FunClass
    {
        static readonly HttpClient client = new HttpClient();

        // The body of the answer, or the error's text when the request fails.
        public string Get(string url)
        {
            try
            {
                return client.GetStringAsync(url).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public string GetMD5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
            }
        }

        public bool IsNumber(string text)
        {
            // Needs at least one ASCII digit, so empty text fails; null text throws.
            return Regex.IsMatch(text, "^[0-9]+$");
        }
    }
}
