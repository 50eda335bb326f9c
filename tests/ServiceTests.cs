using System;
using System.Net;
using Xunit;

namespace OCRWebService.Tests
{
    /// <summary>
    /// Calls the service that test.sh started, on 127.0.0.1 at $OCR_PORT (default 8080).
    /// </summary>
    public class ServiceTests
    {
        static readonly string BaseUrl = "http://127.0.0.1:"
            + (Environment.GetEnvironmentVariable("OCR_PORT") ?? "8080") + "/Service.svc/";

        [Fact]
        public void TestServiceEchoesTheCode()
        {
            using (var client = new WebClient())
            {
                Assert.Equal("\"You entered: hello\"", client.DownloadString(BaseUrl + "TestService/hello"));
            }
        }
    }
}
