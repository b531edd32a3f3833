/*
 * Posts a byte array as a multipart form to the addfile.ashx handler beside the configured web
 * service and returns the response body as text, whatever the status code.
 */
using System.Net.Http;        
using System.Threading.Tasks;

namespace Common.Core.Helpers
{    
    public static class FileUploaderPCL
    {
        public static async Task<string> UploadFile(string name, byte[] bytes)
        {
            LogHelper.WriteToLog("UploadFile", "Uploading started");
            var httpClient = HttpClientHelper.GetHttpClient(true);
          
            // The form carries a text part named fileToUpload and a file part named uploadedfile
            // that carries the given file name.
            var form = new MultipartFormDataContent();
            HttpContent content = new StringContent("fileToUpload");
            form.Add(content, "fileToUpload");

            var stream = new System.IO.MemoryStream(bytes);
            content = new StreamContent(stream);
            content.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data")
            {
                Name = "uploadedfile",
                FileName = name
            };

            form.Add(content);
            // The target URL swaps webservice.asmx for addfile.ashx in Settings.Url, so
            // …/webservice.asmx becomes …/addfile.ashx; the 600-second client is used.
            var response = await httpClient.PostAsync(Settings.Url.Replace("webservice.asmx", "addfile.ashx"), form);
            LogHelper.WriteToLog("UploadFile", "Uploading finished");
            return response.Content.ReadAsStringAsync().Result;
        }
    }
}
