using System;
using System.Net.Http;

namespace DorroZo.Core
{
    /// <summary>
    /// Hands out the HTTP clients for the vendor console.
    /// </summary>
    public class HttpManager
    {
        public HttpClient Client(string baseUrl)
        {
            return new HttpClient { BaseAddress = new Uri(baseUrl) };
        }
    }
}
