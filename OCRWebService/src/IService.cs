/*
 * WCF REST contract with a JSON GET echo at TestService/{code} and a JSON POST at GetIdOcrData
 * that returns a CardResult.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace OCRWebService
{
    [ServiceContract]
    public interface IService
    {
        [WebGet(UriTemplate = "TestService/{code}",
            BodyStyle = WebMessageBodyStyle.WrappedRequest,
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        string TestService(string code);

        /// <summary>
        /// WrappedRequest means the POST body is a JSON object whose member named image carries the
        /// base64 text, whatever the implementing parameter is called.
        /// </summary>
        [WebInvoke(UriTemplate = "GetIdOcrData",
            Method = "POST",
            BodyStyle = WebMessageBodyStyle.WrappedRequest,
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        CardResult GetIdOcrData(string image);
    }
}
