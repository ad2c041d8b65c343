/*
 * Sends signed GET and POST requests to the server held by AuthService and turns every outcome
 * into a DTO.ApiResponse envelope instead of an exception. Both request methods take the same
 * path: build six X-Client headers, sign them with an MD5 hash that includes the stored server
 * key, join the base URL with the endpoint and query, send, then map the status and body to an
 * envelope. Failures also go to the global snackbar, and a 401 logs out through the shared
 * AuthService. JsGetAsync exposes the GET path to JavaScript as JSON text.
 */
using CaltaZa.DataProcess;
using CaltaZa.Languages;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace CaltaZa.Services
{
    /// <summary>
    /// Holds no server details of its own; address, port and key are read from AuthService on each
    /// call, so requests made after a Logout or a new Login use the current values.
    /// </summary>
    public class ApiService
    {
        /// <summary>
        /// Shared source of ServerIP, ServerPort and ServerKey, and the object logged out when the
        /// server answers 401.
        /// </summary>
        private readonly AuthService _authService;
        private readonly IStringLocalizer<AppStrings> L;

        public ApiService(AuthService authService, IStringLocalizer<AppStrings> l)
        {
            _authService = authService;
            L = l;
        }

        /// <summary>
        /// Lets JavaScript run a GET through .NET; the envelope is returned as JSON text because
        /// the result has to cross the interop boundary.
        /// </summary>
        [JSInvokable]
        public async Task<string> JsGetAsync(string endpoint, string querystring = "")
        {
            try
            {
                // Using object as the type argument lets any payload shape through without a typed
                // DTO.
                var result = await GetAsync<object>(endpoint, querystring);
                return JsonSerializer.Serialize(result);
            }
            catch (Exception ex)
            {
                // Reached only if an exception escapes GetAsync, which handles its own errors, or
                // the serialization; the fallback mirrors the envelope fields with HttpCode 500
                // and an empty Data string.
                return DataProcess.JsonHelper.Serialize(new
                {
                    Success = false,
                    HttpCode = 500,
                    Message = ex.Message,
                    Data = ""
                });
            }
        }

        /// <summary>
        /// The checks run in a fixed order: status 401, then 403 or 404, then the transport error
        /// text, then the body. A 401 therefore wins even when an error text is also set, and the
        /// body is read as the server's envelope only when none of the earlier cases applied.
        /// </summary>
        public async Task<DTO.ApiResponse<T>> GetAsync<T>(string endpoint, string querystring = "")
        {
            try
            {
                string ClientLanguage = CultureInfo.CurrentUICulture.Name;
                string ClientNonce = Utils.GID;
                long ClientTimestamp = Utils.Unix_TimeStamp(DateTime.UtcNow);
                string ClientVersionCode = DataProcess.BaseProcess.VersionCode;
                string ClientClientType = DataProcess.BaseProcess.ClientType;
                // The signed string joins the five header values and the stored key with colons;
                // for language "en-US", nonce N, timestamp T, version V, type C and key K it is
                // the MD5 of "en-US:N:T:V:C:K". Only the hash leaves the client, not the key.
                string ClientSignature = Utils.ComputeMD5($"{ClientLanguage}:{ClientNonce}:{ClientTimestamp}:{ClientVersionCode}:{ClientClientType}:{_authService.ServerKey}");

                // Headers are passed as "Name:Value" strings, and each value must be exactly the
                // one that went into the signature above.
                string[] Headers = ["X-Client-Language:" + ClientLanguage,
                                    "X-Client-Nonce:" + ClientNonce,
                                    "X-Client-Timestamp:" + ClientTimestamp.ToString(),
                                    "X-Client-VersionCode:" + ClientVersionCode,
                                    "X-Client-ClientType:" + ClientClientType,
                                    "X-Client-Signature:" + ClientSignature];

                string url = "http://" + _authService.ServerIP + ":" + _authService.ServerPort.ToString();
                // A missing leading slash is added, so "api/list" and "/api/list" give the same
                // URL.
                if (!endpoint.StartsWith("/"))
                {
                    endpoint = "/" + endpoint;
                }
                url += endpoint;

                // The query may come with or without "?": "page=2" gives ".../api/list?page=2" and
                // "?page=2" is appended as is, while an empty or null query adds nothing.
                if (!string.IsNullOrEmpty(querystring))
                {
                    if (querystring.StartsWith("?"))
                    {
                        url += querystring;
                    }
                    else
                    {
                        url = url + "?" + querystring;
                    }
                }

                (string OutResponse, string HttpCode, string Error) = await HttpClientUtils.RequestAsync(url, "GET", "", Encoding.UTF8, null, "", "application/json", "", true, "", Headers);
                // RequestAsync yields the body, the status as text and an error text; the status
                // is compared as a string, so "401" must match exactly.
                if (HttpCode == "401")
                {
                    // Logout clears the stored address, port and key and raises OnLogout, so later
                    // calls use the reset values until the next login.
                    _authService?.Logout();
                    ShowMessage((L["Unauthorized_access_notice"]).ToString(), Severity.Error);
                    return new DTO.ApiResponse<T>()
                    {
                        Success = false,
                        HttpCode =401,
                        Message = (L["Unauthorized_access_notice"]).ToString(),
                        Data = default
                    };
                }
                else if(HttpCode == "403" || HttpCode == "404")
                {
                    // For 403 and 404 the body is parsed as JSON and its "title" property, if
                    // present, becomes the message; a body that is not valid JSON makes Parse
                    // throw and ends in the catch block with code 500.
                    if (!string.IsNullOrEmpty(OutResponse))
                    {
                        var title = JsonDocument.Parse(OutResponse).RootElement.Get("title").ToStringOrDefault("");
                        if (title != "")
                        {
                            ShowMessage(title, Severity.Error);
                            return new DTO.ApiResponse<T>()
                            {
                                Success = false,
                                HttpCode = HttpCode.GetInt(),
                                Message = title,
                                Data = default
                            };
                        }
                        else
                        {
                            ShowMessage((L["Unknown_Error"]).ToString(), Severity.Error);
                            return new DTO.ApiResponse<T>()
                            {
                                Success = false,
                                HttpCode = HttpCode.GetInt(),
                                Message = (L["Unknown_Error"]).ToString() + "(" + HttpCode + ")",
                                Data = default
                            };
                        }
                    }
                    else
                    {
                        ShowMessage((L["Unknown_Error"]).ToString() + "(" + HttpCode + ")", Severity.Error);
                        return new DTO.ApiResponse<T>()
                        {
                            Success = false,
                            HttpCode = HttpCode.GetInt(),
                            Message = (L["Unknown_Error"]).ToString() + "(" + HttpCode + ")",
                            Data = default
                        };
                    }
                }
                else if (!string.IsNullOrEmpty(Error))
                {
                    // The error text is used only when the status is not 401, 403 or 404; the
                    // envelope then reports HttpCode 200 whatever the real status was, so callers
                    // should test Success rather than HttpCode.
                    ShowMessage(Error, Severity.Error);
                    return new DTO.ApiResponse<T>()
                    {
                        Success = false,
                        HttpCode = 200,
                        Message = Error,
                        Data = default
                    };
                }
                else if (!string.IsNullOrEmpty(OutResponse))
                {
                    // A non-empty body with no error text is taken as the server's own envelope,
                    // with Success, HttpCode, Message and Data from the server and no snackbar;
                    // this also applies to statuses other than 2xx.
                    return JsonHelper.Deserialize<DTO.ApiResponse<T>>(OutResponse);
                }
                // Reached when there is no error text and the body is empty; HttpCode.GetInt()
                // turns the status text into the number reported.
                return new DTO.ApiResponse<T>()
                {
                    Success = false,
                    HttpCode = HttpCode.GetInt(),
                    Message = (L["Unknown_Error"]).ToString() + "(" + HttpCode + ")",
                    Data = default
                };
            }
            catch (Exception ex)
            {
                // Any exception, including a JSON parse failure above, is shown and returned as a
                // failed envelope with code 500 and the exception message, so callers normally get
                // an envelope rather than a throw.
                ShowMessage(ex.Message, Severity.Error);
                return new DTO.ApiResponse<T>()
                {
                    Success = false,
                    HttpCode = 500,
                    Message = ex.Message,
                    Data = default
                };
            }
        }

        /// <summary>
        /// Runs the same pipeline as GetAsync with the request object sent as a JSON body; TRequest
        /// is the body type and TResponse the type of Data in the returned envelope.
        /// </summary>
        public async Task<DTO.ApiResponse<TResponse>> PostAsync<TRequest, TResponse>(string endpoint, string querystring, TRequest reqschema)
        {
            try
            {
                string ClientLanguage = CultureInfo.CurrentUICulture.Name;
                string ClientNonce = Utils.GID;
                long ClientTimestamp = Utils.Unix_TimeStamp(DateTime.UtcNow);
                string ClientVersionCode = DataProcess.BaseProcess.VersionCode;
                string ClientClientType = DataProcess.BaseProcess.ClientType;
                // Same signed string as in GetAsync; the request body is not part of it.
                string ClientSignature = Utils.ComputeMD5($"{ClientLanguage}:{ClientNonce}:{ClientTimestamp}:{ClientVersionCode}:{ClientClientType}:{_authService.ServerKey}");

                string[] Headers = ["X-Client-Language:" + ClientLanguage,
                                    "X-Client-Nonce:" + ClientNonce,
                                    "X-Client-Timestamp:" + ClientTimestamp.ToString(),
                                    "X-Client-VersionCode:" + ClientVersionCode,
                                    "X-Client-ClientType:" + ClientClientType,
                                    "X-Client-Signature:" + ClientSignature];

                string url = "http://" + _authService.ServerIP + ":" + _authService.ServerPort.ToString();
                if (!endpoint.StartsWith("/"))
                {
                    endpoint = "/" + endpoint;
                }
                url += endpoint;

                if (!string.IsNullOrEmpty(querystring))
                {
                    if (querystring.StartsWith("?"))
                    {
                        url += querystring;
                    }
                    else
                    {
                        url = url + "?" + querystring;
                    }
                }

                // A null request sends an empty body rather than the JSON literal null.
                string jsonString = "";
                if (reqschema != null)
                {
                    jsonString = DataProcess.JsonHelper.Serialize(reqschema);
                }

                (string OutResponse, string HttpCode, string Error) = await HttpClientUtils.RequestAsync(url, "POST", jsonString, Encoding.UTF8, null, "", "application/json", "", true, "", Headers);
                if (HttpCode == "401")
                {
                    _authService?.Logout();
                    ShowMessage((L["Unauthorized_access_notice"]).ToString(), Severity.Error);
                    return new DTO.ApiResponse<TResponse>()
                    {
                        Success = false,
                        HttpCode = 401,
                        Message = (L["Unauthorized_access_notice"]).ToString(),
                        Data = default
                    };
                }
                else if (HttpCode == "403" || HttpCode == "404")
                {
                    if(!string.IsNullOrEmpty(OutResponse))
                    {
                        // As in GetAsync, a 403 or 404 body that is not JSON throws and is
                        // reported as 500 by the catch block below.
                        var title = JsonDocument.Parse(OutResponse).RootElement.Get("title").ToStringOrDefault("");
                        if (title != "")
                        {
                            ShowMessage(title, Severity.Error);
                            return new DTO.ApiResponse<TResponse>()
                            {
                                Success = false,
                                HttpCode = HttpCode.GetInt(),
                                Message = title,
                                Data = default
                            };
                        }
                        else
                        {
                            ShowMessage((L["Unknown_Error"]).ToString(), Severity.Error);
                            return new DTO.ApiResponse<TResponse>()
                            {
                                Success = false,
                                HttpCode = HttpCode.GetInt(),
                                Message = (L["Unknown_Error"]).ToString() + "(" + HttpCode + ")",
                                Data = default
                            };
                        }
                    }
                    else
                    {
                        ShowMessage((L["Unknown_Error"]).ToString() + "(" + HttpCode + ")", Severity.Error);
                        return new DTO.ApiResponse<TResponse>()
                        {
                            Success = false,
                            HttpCode = HttpCode.GetInt(),
                            Message = (L["Unknown_Error"]).ToString() + "(" + HttpCode + ")",
                            Data = default
                        };
                    }
                }
                else if (!string.IsNullOrEmpty(Error))
                {
                    // Transport errors report HttpCode 200 here too, so Success is the field to
                    // check.
                    ShowMessage(Error, Severity.Error);
                    return new DTO.ApiResponse<TResponse>()
                    {
                        Success = false,
                        HttpCode = 200,
                        Message = Error,
                        Data = default
                    };
                }
                else if (!string.IsNullOrEmpty(OutResponse))
                {
                    // The server envelope is returned without a snackbar, so the caller has to
                    // show any failure message it carries.
                    return JsonHelper.Deserialize<DTO.ApiResponse<TResponse>>(OutResponse);
                }
                return new DTO.ApiResponse<TResponse>()
                {
                    Success = false,
                    HttpCode = HttpCode.GetInt(),
                    Message = (L["Unknown_Error"]).ToString() + "(" + HttpCode + ")",
                    Data = default
                };
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, Severity.Error);
                return new DTO.ApiResponse<TResponse>()
                {
                    Success = false,
                    HttpCode = 500,
                    Message = ex.Message,
                    Data = default
                };
            }
        }

        /// <summary>
        /// Posts to the layout's static snackbar; when GlobalSnackbar is null the message is
        /// dropped without error.
        /// </summary>
        private void ShowMessage(string msg, Severity severity)
        {
            Components.Layout.MainLayout.GlobalSnackbar?.Add(msg, severity);
        }

        /// <summary>
        /// Returns the address AuthService currently holds, which is empty after Logout.
        /// </summary>
        public string GetServerIpAddress()
        {
            return _authService.ServerIP;
        }

        /// <summary>
        /// Returns the port AuthService currently holds: the last accepted value, 1820 before any
        /// login, or 1819 after Logout or a rejected CheckAuth.
        /// </summary>
        public int GetServerPort()
        {
            return _authService.ServerPort;
        }
    }
}
