/*
 * Wraps image URLs in XImage2 objects and posts raw image bytes to an upload URL over HTTP. The
 * upload turns an HTTP failure into a ProcessResult that carries the error instead of throwing.
 * Bad arguments and non-HTTP errors still throw to the caller.
 */
using ElviRix.Utility;
using System;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using System.Net.Http;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;

namespace ElviRix.Service
{
    class XImageManager
    {
        /// <summary>
        /// Get a user specified image
        /// </summary>
        /// <param name="PhotoUrl">URL of the image</param>
        public static XImage2 GetXImage(string PhotoUrl)
        {
            return new XImage2(PhotoUrl);
        }

        /// <summary>
        /// Upload an image to a specified URL
        /// </summary>
        /// <param name="UploadUrl">Upload URL</param>
        /// <param name="datas">Image datas</param>
        public static async Task<ProcessResult> UploadXImage(string UploadUrl, IBuffer datas)
        {
            // A whitespace-only URL counts as missing, just like null.
            if (UploadUrl == null || UploadUrl.Trim() == "" || datas == null)
            {
                throw new NullReferenceException();
            }

            ProcessResult res = null;

            try
            {
                HttpClient httpClient = new HttpClient();

                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, UploadUrl);
                // The buffer's bytes become the raw POST body.
                Stream stream = datas.AsStream();
                StreamContent streamContent = new StreamContent(stream);
                request.Content = streamContent;

                HttpResponseMessage response = await httpClient.SendAsync(request);
                // A non-success status throws HttpRequestException, which the catch below turns
                // into a result carrying its HResult and message.
                response.EnsureSuccessStatusCode();

                await response.Content.ReadAsStringAsync();
                // Success yields a ProcessResult with none of the error fields set.
                res = new ProcessResult();
            }
            catch (HttpRequestException hre)
            {
                res = new ProcessResult();
                res.ErrorCode = hre.HResult;
                res.ErrorMessage = hre.Message;
                res.InnerException = hre;
            }

            return res;
        }
    }
}
