/*
 * Keeps the connection details for one server: address, port, key, and whether they count as
 * authenticated. Login signs a check request with the candidate key, posts it to /api/logincheck,
 * stores the values only if the server accepts them, and reports either result through OnLogin.
 * Logout and CheckAuth overwrite the stored values directly. ApiService reads all three for every
 * later request, so they are shared state.
 */
using Blazored.LocalStorage;
using CaltaZa.DataProcess;
using CaltaZa.Languages;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System;
using System.Globalization;
using System.IO.Compression;
using System.Text;

namespace CaltaZa.Services
{
    public class AuthService
    {
        // 通知 UI 更新
        public event Action<string, int, string, bool, string>? OnLogin;
        public event Action? OnLogout;

        /// <summary>
        /// Empty until a Login or CheckAuth succeeds; ApiService builds request URLs from it.
        /// </summary>
        public string ServerIP { get; private set; } = "";
        /// <summary>
        /// Starts at 1820; Logout and a rejected CheckAuth set it to 1819.
        /// </summary>
        public int ServerPort { get; private set; } = 1820;
        /// <summary>
        /// Hashed into the request signature rather than sent as a header.
        /// </summary>
        public string ServerKey { get; private set; } = "";

        public bool IsAuthenticated { get; private set; } = false;
        private readonly IStringLocalizer<AppStrings> L;
        private readonly ILocalStorageService localStorage;

        public AuthService(IStringLocalizer<AppStrings> l, ILocalStorageService ls)
        {
            L = l;
            localStorage = ls;
        }

        /// <summary>
        /// 向服务端校验连接凭据（签名内容：语言、Nonce、时间戳、VersionCode、ClientType、服务端Key）
        /// </summary>
        /// <param name="serverip">服务端IP</param>
        /// <param name="serverport">服务端端口</param>
        /// <param name="serverkey">服务端Key</param>
        /// <returns></returns>
        public async Task<bool> Login(string serverip, int serverport, string serverkey)
        {
            var language = System.Globalization.CultureInfo.CurrentUICulture.Name;
            var nonce = Utils.GID;
            var timestamp = Utils.Unix_TimeStamp(DateTime.UtcNow);
            var versioncode = DataProcess.BaseProcess.VersionCode;
            var clienttype = DataProcess.BaseProcess.ClientType;
            // Signs with the serverkey argument rather than the stored key, so a new server can be
            // checked before anything stored is replaced.
            var signature = Utils.ComputeMD5($"{language}:{nonce}:{timestamp}:{versioncode}:{clienttype}:{serverkey}");

            string[] Headers = ["X-Client-Language:" + language,
                                "X-Client-Nonce:" + nonce,
                                "X-Client-Timestamp:" + timestamp.ToString(),
                                "X-Client-VersionCode:" + versioncode,
                                "X-Client-ClientType:" + clienttype,
                                "X-Client-Signature:" + signature];

            // Sends no body and an empty content type; the signed headers are the whole request
            // content.
            var (OutResponse, HttpCode, Error) = await HttpClientUtils.RequestAsync("http://" + serverip + ":" + serverport.ToString() + "/api/logincheck", "POST", "", Encoding.UTF8, null, "", "", "", true, "", Headers);
            // Stays empty only on success; every failure path sets it, and this one value decides
            // below whether the credentials are stored.
            string message = "";
            // On 200 the envelope's Success flag decides; a failed check with no Message falls
            // back to the localized Login_Failed text, and a body that cannot be parsed gives
            // Failed_to_parser_data.
            if(HttpCode == "200")
            {
                try
                {
                    var response = JsonHelper.Deserialize<DTO.ApiResponse<string>>(OutResponse);
                    if (response != null)
                    {
                        if (response.Success == true)
                        {
                            //登录成功
                            message = "";
                        }
                        else
                        {
                            //登录失败
                            message = response.Message ?? (L["Login_Failed"]).ToString()!;
                        }
                    }
                    else
                    {
                        //解析数据失败
                        message = (L["Failed_to_parser_data"]).ToString()!;
                    }
                }
                catch
                {
                    //解析数据失败
                    message = (L["Failed_to_parser_data"]).ToString()!;
                }
            }
            else
            {
                // For any other status the transport error text comes first, then an empty body
                // gives Unknown_Error, and otherwise the envelope's Message is used, or
                // Login_Failed when it is null.
                if(Error != "")
                {
                    message = Error;
                    //登录失败
                }
                else if (OutResponse == "")
                {
                    //未知错误
                    message = (L["Unknown_Error"]).ToString()!;
                }
                else
                {
                    try
                    {
                        var response = JsonHelper.Deserialize<DTO.ApiResponse<string>>(OutResponse);
                        if(response != null)
                        {
                            message = response.Message ?? (L["Login_Failed"]).ToString()!;
                        }
                        else
                        {
                            //解析数据失败
                            message = (L["Failed_to_parser_data"]).ToString()!;
                        }
                    }
                    catch
                    {
                        //解析数据失败
                        message = (L["Failed_to_parser_data"]).ToString()!;
                    }
                }
            }

            // Stored values change only on success, so a rejected check keeps the previous
            // address, port, key and IsAuthenticated.
            if (message == "")
            {
                //校验成功
                ServerIP = serverip;
                ServerPort = serverport;
                ServerKey = serverkey;
                IsAuthenticated = true;
                // OnLogin receives the address, port, key, a success flag and a message, which is
                // empty on success.
                OnLogin?.Invoke(serverip, serverport, serverkey, true, "");
                return true;
            }
            else
            {
                //校验失败
                OnLogin?.Invoke(serverip, serverport, serverkey, false, message);
                return false;
            }
        }

        /// <summary>
        /// 退出当前账户
        /// </summary>
        public void Logout()
        {
            // ApiService calls this when the server answers 401; subscribers to OnLogout are
            // notified after the values are cleared.
            ServerIP = "";
            ServerPort = 1819;
            ServerKey = "";
            IsAuthenticated = false;
            OnLogout?.Invoke();
        }

        /// <summary>
        /// 检查是否已经登录
        /// </summary>
        /// <param name="serverip"></param>
        /// <param name="serverport"></param>
        /// <param name="serverkey"></param>
        public void CheckAuth(string serverip, int serverport, string serverkey)
        {
            // Restores a session from saved values without contacting the server: all three must
            // be present and the port positive, so port 0 or an empty key resets to the logged-out
            // values. Unlike Logout, neither branch raises an event.
            if (!string.IsNullOrEmpty(serverip) && serverport > 0 && !string.IsNullOrEmpty(serverkey))
            {
                ServerIP = serverip;
                ServerPort = serverport;
                ServerKey = serverkey;
                IsAuthenticated = true;
            }
            else
            {
                ServerIP = "";
                ServerPort = 1819;
                ServerKey = "";
                IsAuthenticated = false;
            }
        }
    }
}
