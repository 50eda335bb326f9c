/*
 * Integration tests that talk over HTTP to an OCR web service already listening locally. Most
 * tests draw text lines onto a white bitmap, send the picture base64-encoded in a JSON body to
 * GetIdOcrData, deserialise the reply into CardResult and check the recognised fields. One test
 * calls the TestService echo endpoint instead.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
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
                // The reply is a JSON string, so the expected text keeps its surrounding quotes.
                Assert.Equal("\"You entered: hello\"", client.DownloadString(BaseUrl + "TestService/hello"));
            }
        }

        [Fact]
        public void FrontCardComesBackWithItsFields()
        {
            CardResult result = GetIdOcrData(CardPicture("Name: Li Ming", "Sex: Male", "Nation: Han",
                "BirthDay: 1990-05-17", "Address: 12 Park Road", "CardID: 110101199005170011"));

            Assert.True(result.Recoged);
            Assert.Equal(1, result.CardType);
            Assert.Equal("Li Ming", result.Name);
            Assert.Equal("Male", result.Sex);
            Assert.Equal("Han", result.Nation);
            Assert.Equal("1990-05-17", result.Birthday);
            Assert.Equal("12 Park Road", result.Address);
            Assert.Equal("110101199005170011", result.CardId);
            // The relative path only reaches the service's bin folder when the tests run four
            // directory levels below the folder holding OCRWebService.
            Assert.Empty(Directory.GetFiles(Path.Combine("..", "..", "..", "..", "OCRWebService", "bin"), "*.jpg"));
        }

        [Fact]
        public void BackCardComesBackAsType0WithPoliceUnitAndValidDate()
        {
            CardResult result = GetIdOcrData(CardPicture("Police Unit: City Police", "Valid Date: 2030-01-01"));

            Assert.True(result.Recoged);
            Assert.Equal(0, result.CardType);
            Assert.Equal("City Police", result.PoliceUnit);
            Assert.Equal("2030-01-01", result.ValidDate);
            // A back card leaves the front fields as empty strings, not null.
            Assert.Equal("", result.Name);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void BlankPictureOrNonBase64IsNotRecognised(bool blankPicture)
        {
            // With no lines the picture is a plain white 1400 by 80 bitmap, and "not base64!" is
            // not valid base64. Either way the expected CardType is -1.
            CardResult result = GetIdOcrData(blankPicture ? CardPicture() : "not base64!");

            Assert.False(result.Recoged);
            Assert.Equal(-1, result.CardType);
        }

        /// <summary>
        /// Draws the lines large in black on white and returns the picture as base64 PNG.
        /// </summary>
        static string CardPicture(params string[] lines)
        {
            // The height allows 100 pixels per line plus 80 of margin, so six lines give 680
            // pixels.
            using (var bitmap = new Bitmap(1400, 100 * lines.Length + 80))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font("DejaVu Sans", 36))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.White);
                for (int i = 0; i < lines.Length; i++)
                {
                    // Line i starts 40 pixels from the left at y = 40 + 100 * i, so 36-point lines
                    // do not overlap.
                    graphics.DrawString(lines[i], font, Brushes.Black, 40, 40 + 100 * i);
                }
                bitmap.Save(stream, ImageFormat.Png);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        static CardResult GetIdOcrData(string image)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // The image text goes into the JSON unescaped. Base64 and "not base64!" contain no
                // quote or backslash, so the body stays valid JSON.
                string json = client.UploadString(BaseUrl + "GetIdOcrData", "{\"image\":\"" + image + "\"}");
                var serializer = new DataContractJsonSerializer(typeof(CardResult));
                return (CardResult)serializer.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(json)));
            }
        }
    }
}
