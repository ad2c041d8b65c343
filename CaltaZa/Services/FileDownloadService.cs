/*
 * Lets Blazor code turn a byte array into a browser file download by handing it to a JavaScript
 * function as base64 text.
 */
using Microsoft.JSInterop;
using System.Threading.Tasks;

namespace CaltaZa.Services
{
    public class FileDownloadService
    {
        private readonly IJSRuntime _jsRuntime;

        public FileDownloadService(IJSRuntime jsRuntime)
        {
            _jsRuntime = jsRuntime;
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="contentType">文件类型</param>
        /// <param name="fileBytes">字节数组</param>
        /// <returns></returns>
        public async Task DownloadFileAsync(string fileName, string contentType, byte[] fileBytes)
        {
            // Null or empty content returns without a download and without an error.
            if (fileBytes == null || fileBytes.Length == 0)
            {
                return;
            }

            // Base64 text is about four thirds of the byte count, so 3 bytes become 4 characters,
            // and the whole file travels in a single interop call.
            var base64 = Convert.ToBase64String(fileBytes);
            await _jsRuntime.InvokeVoidAsync("downloadFileFromBase64", fileName, contentType, base64);
        }
    }
}
