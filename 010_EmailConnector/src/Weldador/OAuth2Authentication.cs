/*
 * Runs an OAuth2 authorization-code sign-in with PKCE against Microsoft or Google mail endpoints
 * and turns the result into access and refresh tokens. A Start method picks a free loopback port,
 * starts a small HTTP listener there as the redirect target, and opens the browser on the
 * authorization URL. When the browser comes back, OnRequest hands the request to
 * HandleWebResponse, which reads code and state, answers the browser, stops the listener and, if
 * the state matches, calls the matching token method. Results leave through ref parameters, return
 * values and the AuthorizationCallBack, while errors and trace lines go to the other two
 * callbacks. The redirect URI and service chosen by the Start method are instance state the later
 * exchange relies on, and state and code verifier are static, shared by every instance for the
 * life of the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Web;
using HttpServer;
using Newtonsoft.Json;

namespace Weldador
{
    class OAuth2Authentication
    {
        // oAuth2 endpoint for Microsoft Azure AD
        const string microsoftAuthorizationEndpoint = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize";
        const string microsoftTokenRequestEndpoint = "https://login.microsoftonline.com/common/oauth2/v2.0/token";
        /// <summary>
        /// Default Microsoft scope, used when Scope is empty; offline_access asks the server to
        /// also return a refresh token alongside the SMTP send and POP access rights.
        /// </summary>
        const string microsoftScope = "offline_access https://outlook.office.com/SMTP.Send https://outlook.office.com/POP.AccessAsUser.All";

        const string googleAuthorizationEndpoint = "https://accounts.google.com/o/oauth2/v2/auth";
        const string googleTokenRequestEndpoint = "https://www.googleapis.com/oauth2/v4/token";
        /// <summary>
        /// Default Google scope, used when Scope is empty and sent both in the authorization
        /// request and in every Google token request.
        /// </summary>
        const string googleScope = "https://mail.google.com/";

        /// <summary>
        /// Tells the authorization server that code_challenge is the base64url SHA-256 hash of the
        /// code_verifier later sent to the token endpoint.
        /// </summary>
        const string code_challenge_method = "S256";

        // Authentication response
        AuthorizationCallBack authorizationCallback;
        /// <summary>
        /// The token methods test each callback for null before calling it, so the tracing and
        /// event callbacks may be omitted there.
        /// </summary>
        EventCallBack eventCallback;
        TraceCallBack traceCallback;
        /// <summary>
        /// Set by the Start method that was called and read by HandleWebResponse to pick the token
        /// exchange; while it stays Unknown, a returned code is never exchanged.
        /// </summary>
        Service service;

        // http listener
        HttpServer.HttpListener httpListener;
        /// <summary>
        /// Filled in by a Start method and sent again in every token request body, so a token call
        /// on the same instance reuses the exact redirect URI the authorization request used;
        /// before any Start call it is empty.
        /// </summary>
        string redirectUri = "";
        /// <summary>
        /// Each of these configuration values means "use the built-in default for the chosen
        /// service" while empty; the property setters trim input, and assigning null throws in
        /// Trim.
        /// </summary>
        string authorizationEndpoint = "";
        string tokenRequestEndpoint = "";
        string scope = "";
        string clientId = "";
        string clientSecret = "";

        /// <summary>
        /// Generated once per process from 32 random bytes, giving a 43-character base64url string;
        /// HandleWebResponse compares the returned state against it before exchanging any code.
        /// </summary>
        private static string state = randomDataBase64url(32);
        /// <summary>
        /// Also 43 characters; kept secret until the authorization-code exchange, where it proves
        /// the token request comes from the same client that sent the challenge.
        /// </summary>
        private static string code_verifier = randomDataBase64url(32);
        /// <summary>
        /// Static initializers run in textual order, so code_verifier is already set here; placing
        /// this line above it would pass null to sha256 and make Encoding.GetBytes throw. Both
        /// 32-byte hash and result are 43 base64url characters.
        /// </summary>
        private static string code_challenge = base64urlencodeNoPadding(sha256(code_verifier));

        private enum Service
        {
            Unknown,
            Google,
            Microsoft,
        }

        /// <summary>
        /// Receives the access token and the refresh token after each successful exchange; for
        /// browser sign-ins this is the only way the tokens leave the class.
        /// </summary>
        public delegate void AuthorizationCallBack(string accessCode, string refreshCode);

        public delegate void EventCallBack(string eventMessage, string eventTrace);

        /// <summary>
        /// traceType values used here are "Information", "Send" and "NewLine", the last with an
        /// empty traceLine marking the end of one token exchange.
        /// </summary>
        public delegate void TraceCallBack(string traceLine, string traceType);

        public OAuth2Authentication(AuthorizationCallBack authorizationCallback, EventCallBack eventCallback, TraceCallBack traceCallback)
        {
            this.authorizationCallback = authorizationCallback;
            this.eventCallback = eventCallback;
            this.traceCallback = traceCallback;
        }

        /// <summary>
        /// Shuts the loopback listener down if it is still running when the object is collected;
        /// runs on the finalizer thread.
        /// </summary>
        ~OAuth2Authentication()
        {
            StopHttpServer();
        }

        public string AuthorizationEndpoint
        {
            get { return authorizationEndpoint; }
            set { authorizationEndpoint = value.Trim(); }
        }

        public string TokenRequestEndpoint
        {
            get { return tokenRequestEndpoint; }
            set { tokenRequestEndpoint = value.Trim(); }
        }

        public string ClientId
        {
            get { return clientId; }
            set { clientId = value.Trim(); }
        }

        public string ClientSecret
        {
            get { return clientSecret; }
            set { clientSecret = value.Trim(); }
        }

        public string Scope
        {
            get { return scope; }
            set { scope = value.Trim(); }
        }

        /// <summary>
        /// Request the access token for Microsoft Azure AD
        /// </summary>
        public void StartMicrosoftAccessCodeRequest()
        {
            service = Service.Microsoft;
            int httpServerPort = GetRandomUnusedPort();
            redirectUri = string.Format("http://{0}:{1}/", IPAddress.Loopback, httpServerPort);
            StartHttpServer(httpServerPort);

            // prompt=login asks Microsoft to show the sign-in page even when a session exists;
            // state and code_challenge come from the static values, and the server echoes state
            // back to the loopback listener.
            string authorizationRequest = string.Format("{0}?response_type=code&scope={1}&redirect_uri={2}&client_id={3}&prompt=login" +
                "&state={4}&code_challenge={5}&code_challenge_method={6}",
                AuthorizationEndpoint != "" ? AuthorizationEndpoint : microsoftAuthorizationEndpoint,
                HttpUtility.UrlEncode(Scope != "" ? Scope : microsoftScope),
                HttpUtility.UrlEncode(redirectUri),
                ClientId,
                HttpUtility.UrlEncode(state),
                HttpUtility.UrlEncode(code_challenge),
                HttpUtility.UrlEncode(code_challenge_method));

            // Opens the Request authorization code URI in the browser
            System.Diagnostics.Process.Start(authorizationRequest);
        }

        /// <summary>
        /// Request the access token for Microsoft Azure AD
        /// </summary>
        public string GetMicrosoftAccessCode(string code, bool isRefreshCode, ref string refreshToken, ref int expiresIn)
        {
            // Stays empty unless a response with an access token is parsed, so callers can treat
            // an empty return as failure.
            string token = "";

            if (traceCallback != null)
            {
                traceCallback("Get OAUTH2 access token", "Information");
            }

            // Builds the Token request
            string tokenRequestBody;
            // When isRefreshCode is true, code holds a refresh token and no verifier is sent;
            // otherwise code is the authorization code and code_verifier completes the PKCE check.
            // No client secret is sent on this path.
            if(isRefreshCode)
            {
                tokenRequestBody = string.Format("redirect_uri={0}&client_id={1}&scope={2}&grant_type=refresh_token&refresh_token={3}",
                    HttpUtility.UrlEncode(redirectUri),
                    HttpUtility.UrlEncode(ClientId),
                    HttpUtility.UrlEncode(Scope != "" ? Scope : microsoftScope),
                    HttpUtility.UrlEncode(code));
            }
            else
            {
                tokenRequestBody = string.Format("code={0}&redirect_uri={1}&client_id={2}&grant_type=authorization_code&scope={3}&code_verifier={4}",
                    HttpUtility.UrlEncode(code),
                    HttpUtility.UrlEncode(redirectUri),
                    HttpUtility.UrlEncode(ClientId),
                    HttpUtility.UrlEncode(Scope != "" ? Scope : microsoftScope),
                    HttpUtility.UrlEncode(code_verifier));
            }

            // Creates a HttpWebRequest POST that includes the body text
            var request = (HttpWebRequest)WebRequest.Create(TokenRequestEndpoint != "" ? TokenRequestEndpoint : microsoftTokenRequestEndpoint);
            // The token endpoint expects a form-encoded POST; every value in the body was
            // URL-encoded above, so ASCII encoding covers all its characters.
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.Accept = "Accept=text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            byte[] bytes = Encoding.ASCII.GetBytes(tokenRequestBody);
            // ContentLength must equal the number of bytes written to the request stream below.
            request.ContentLength = bytes.Length;

            if (traceCallback != null)
            {
                // Only the endpoint URI is traced; the body, which holds the code and verifier, is
                // not.
                traceCallback(request.RequestUri.ToString(), "Send");
            }

            using (var stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
                
            }

            // Sends the HttpWebRequest and waits for a response.
            try 
            { 
                // GetResponse throws WebException for error status codes, which the handler below
                // turns into event and trace messages instead of a token.
                var response = request.GetResponse();
                using (var stream = new StreamReader(response.GetResponseStream()))
                {
                    // Gets the response
                    string responseBody = stream.ReadToEnd();
                    // Deserializes the response to a Dictionary for easy inspection/extraction of keys.
                    var dictionaryResponse = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseBody);
                    // A response without access_token throws KeyNotFoundException here; only
                    // WebException is caught in this method, so it reaches the caller.
                    string accessToken = dictionaryResponse["access_token"];
                    // A newly issued refresh token replaces the one passed in; on a refresh
                    // without a new one, the token just used is reported back; on a first exchange
                    // without one, refreshToken keeps its caller value.
                    if (dictionaryResponse.ContainsKey("refresh_token"))
                    {
                        refreshToken = dictionaryResponse["refresh_token"];
                    }
                    else if (isRefreshCode)
                    {
                        refreshToken = code;
                    }
                    try
                    {
                        // Convert.ToInt16 accepts values such as "3599"; a missing key or a value
                        // above 32767 throws and falls back to 3600 seconds.
                        expiresIn = Convert.ToInt16(dictionaryResponse["expires_in"]);
                    }
                    catch(Exception)
                    {
                        expiresIn = 3600;
                    }

                    token = accessToken;
                    if (authorizationCallback != null)
                    {
                        authorizationCallback(accessToken, refreshToken);
                    }
                    if(traceCallback != null)
                    {
                        traceCallback("OAUTH2 Access token received successfully", "Information");
                    }
                }
            }
            catch (WebException ex)
            {
                // ProtocolError means the server answered with an error status, so its body
                // usually explains the failure and is passed to both callbacks; other statuses
                // such as timeouts only have the exception message.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    var response = ex.Response as HttpWebResponse;
                    if (response != null)
                    {
                        using (var stream = new StreamReader(response.GetResponseStream()))
                        {
                            string msg = stream.ReadToEnd();
                            if(eventCallback != null)
                            {
                                eventCallback("OAUTH protocol error", msg);
                            }
                            if (traceCallback != null)
                            {
                                traceCallback("OAUTH protocol error " + msg, "Information");
                            }
                        }
                    }
                    else
                    {
                        if (traceCallback != null)
                        {
                            traceCallback("OAUTH protocol error " + ex.Message, "Information");
                        }
                    }
                }
                else
                {
                    if (traceCallback != null)
                    {
                        traceCallback("OAUTH protocol error " + ex.Message, "Information");
                    }
                }
            }

            if (traceCallback != null)
            {
                // Always traced, whether the exchange succeeded or failed, so each call ends with
                // exactly one "NewLine" entry.
                traceCallback("", "NewLine");
            }

            return token;
        }

        /// <summary>
        /// Request the access token for Google GMAIL
        /// </summary>
        public void StartGoogleAccessCodeRequest()
        {
            // Same flow as the Microsoft start, but without prompt=login and with the client id
            // URL-encoded.
            service = Service.Google;
            int httpServerPort = GetRandomUnusedPort();
            redirectUri = string.Format("http://{0}:{1}/", IPAddress.Loopback, httpServerPort);
            StartHttpServer(httpServerPort);

            string authorizationRequest = string.Format("{0}?response_type=code&scope={1}&redirect_uri={2}&client_id={3}" +
                "&state={4}&code_challenge={5}&code_challenge_method={6}",
                AuthorizationEndpoint != "" ? AuthorizationEndpoint : googleAuthorizationEndpoint,
                HttpUtility.UrlEncode(Scope != "" ? Scope : googleScope),
                HttpUtility.UrlEncode(redirectUri),
                HttpUtility.UrlEncode(ClientId),
                HttpUtility.UrlEncode(state),
                HttpUtility.UrlEncode(code_challenge),
                HttpUtility.UrlEncode(code_challenge_method));

            // Opens the Request authorization code URI in the browser
            System.Diagnostics.Process.Start(authorizationRequest);
        }

        /// <summary>
        /// Request the access token for Google GMAIL
        /// </summary>
        public string GetGoogleAccessCode(string code, bool isRefreshCode, ref string refreshToken, ref int expiresIn)
        {
            string token = "";

            if (traceCallback != null)
            {
                traceCallback("Get OAUTH2 access token", "Information");
            }

            // Unlike the Microsoft method, this outer catch covers building, sending and parsing,
            // so any failure, including a missing access_token, is reported through the callbacks
            // and an empty token is returned.
            try
            {
                // Builds the Token request
                string tokenRequestBody;
                if (isRefreshCode)
                {
                    // Google requests carry client_secret in both grant types, so ClientSecret
                    // must be set before either exchange.
                    tokenRequestBody = string.Format("redirect_uri={0}&client_id={1}&scope={2}&grant_type=refresh_token&refresh_token={3}&client_secret={4}",
                        HttpUtility.UrlEncode(redirectUri),
                        HttpUtility.UrlEncode(ClientId),
                        HttpUtility.UrlEncode(Scope != "" ? Scope : googleScope),
                        HttpUtility.UrlEncode(code),
                        HttpUtility.UrlEncode(ClientSecret));
                }
                else
                {
                    tokenRequestBody = string.Format("code={0}&redirect_uri={1}&client_id={2}&grant_type=authorization_code&scope={3}&code_verifier={4}&client_secret={5}",
                        HttpUtility.UrlEncode(code),
                        HttpUtility.UrlEncode(redirectUri),
                        HttpUtility.UrlEncode(ClientId),
                        HttpUtility.UrlEncode(Scope != "" ? Scope : googleScope),
                        HttpUtility.UrlEncode(code_verifier),
                        HttpUtility.UrlEncode(ClientSecret));
                }

                // Creates a HttpWebRequest POST that includes the body text
                var request = (HttpWebRequest)WebRequest.Create(TokenRequestEndpoint != "" ? TokenRequestEndpoint : googleTokenRequestEndpoint);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.Accept = "Accept=text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
                byte[] bytes = Encoding.ASCII.GetBytes(tokenRequestBody);
                request.ContentLength = bytes.Length;

                if(traceCallback != null)
                {
                    traceCallback(request.RequestUri.ToString(), "Send");
                }

                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                
                try
                {
                    // Sends the HttpWebRequest and waits for a response.
                    var response = request.GetResponse();
                    using (var stream = new StreamReader(response.GetResponseStream()))
                    {
                        // Gets the response
                        string responseBody = stream.ReadToEnd();
                        // Deserializes the response to a Dictionary for easy inspection/extraction of keys.
                        var dictionaryResponse = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseBody);
                        string accessToken = dictionaryResponse["access_token"];
                        // Assigned before the callbacks run, so an exception thrown by a callback
                        // is caught below while the token is still returned.
                        token = accessToken;
                        if (dictionaryResponse.ContainsKey("refresh_token"))
                        {
                            refreshToken = dictionaryResponse["refresh_token"];
                        }
                        else if (isRefreshCode)
                        {
                            // Same rule as the Microsoft path: without a returned refresh token on
                            // refresh, the code passed in is reported back as the refresh token.
                            refreshToken = code;
                        }
                        try
                        {
                            // Same rule as the Microsoft path: out-of-range or missing expires_in
                            // falls back to 3600 seconds.
                            expiresIn = Convert.ToInt16(dictionaryResponse["expires_in"]);
                        }
                        catch (Exception)
                        {
                            expiresIn = 3600;
                        }
                        if (authorizationCallback != null)
                        {
                            authorizationCallback(accessToken, refreshToken);
                        }
                        if (traceCallback != null)
                        {
                            traceCallback("OAUTH2 Access token received successfully", "Information");
                        }
                    }
                }
                catch (WebException ex)
                {
                    if (ex.Status == WebExceptionStatus.ProtocolError)
                    {
                        var response = ex.Response as HttpWebResponse;
                        if (response != null)
                        {
                            using (var stream = new StreamReader(response.GetResponseStream()))
                            {
                                string msg = stream.ReadToEnd();
                                if (eventCallback != null)
                                {
                                    eventCallback("OAUTH protocol error", msg);
                                }
                                if (traceCallback != null)
                                {
                                    traceCallback("OAUTH protocol error " + msg, "Information");
                                }
                            }
                        }
                        else
                        {
                            if (traceCallback != null)
                            {
                                traceCallback("OAUTH protocol error " + ex.Message, "Information");
                            }
                        }
                    }
                    else
                    {
                        if (traceCallback != null)
                        {
                            traceCallback("OAUTH protocol error " + ex.Message, "Information");
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                if(eventCallback != null)
                {
                    eventCallback(ex.Message, ex.ToString());
                }
                if (traceCallback != null)
                {
                    traceCallback("OAUTH protocol error " + ex.Message, "Information");
                }
            }

            if (traceCallback != null)
            {
                traceCallback("", "NewLine");
            }
            
            return token;
        }

        ///<summary>
        ///Handles the oAuth web response from the authorization server
        ///</summary>
        void HandleWebResponse(IHttpClientContext context, IHttpRequest request)
        {
            // Local only: the ref results of the exchange below are discarded here, so the tokens
            // reach the caller only through authorizationCallback.
            int expiresIn = 0;
            string refreshToken = "";
            // Sent to the browser tab so it immediately navigates away from the loopback address
            // to a fixed external page.
            string messageHtml = "<html><head><meta http-equiv='refresh' content='0;url=https://www.weldador.com'></head><body>Redirect to https://www.weldador.com</body></html>";
            string code = "";
            string returnedState = "";

            try
            {
                // A complete POST means the code arrived in a form body; anything else is read
                // from the URL query string, as with a GET redirect.
                if (request.BodyIsComplete && request.Method.ToUpper().Trim() == "POST")
                {
                    var query = ParseQueryString(GetHttpPostQueryString(request));
                    code = GetQueryValue(query, "code");
                    returnedState = GetQueryValue(query, "state");
                }
                else
                {
                    // Values taken from the query are URL-decoded when read by GetQueryValue.
                    var query = ParseQueryString(request.Uri.Query.TrimStart('?'));
                    code = GetQueryValue(query, "code");
                    returnedState = GetQueryValue(query, "state");
                }

                // now redirect to the weldador web site
                context.Respond(messageHtml);
            }
            catch(Exception ex)
            {
                // A failure while parsing or responding leaves code empty, so no exchange happens
                // below.
                eventCallback(ex.Message, ex.ToString());
            }
            finally
            {
                try
                {
                    // Runs whatever happened above, so the listener serves one callback only and
                    // stops after the first request it receives.
                    context.Close();
                    StopHttpServer();
                }
                catch (Exception ex)
                {
                    eventCallback(ex.Message, ex.ToString());
                }
            }

            // The code is exchanged only when it is present and the echoed state equals the static
            // state; a mismatch, a missing state or an Unknown service is dropped without any
            // message.
            if (code != "" && returnedState == state)
            {
                if (service == Service.Microsoft)
                {
                    GetMicrosoftAccessCode(code, false, ref refreshToken, ref expiresIn);
                }
                else if (service == Service.Google)
                {
                    GetGoogleAccessCode(code, false, ref refreshToken, ref expiresIn);
                }
            }
        }

        /// <summary>
        /// Returns a random, unused port.
        /// </summary>
        public static int GetRandomUnusedPort() 
        {
            // Binding to port 0 lets the OS assign a free port; the listener is stopped right away
            // so the HTTP server can bind that port next.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Returns random data of the given length as a base64url encoded string with no padding.
        /// </summary>
        public static string randomDataBase64url(uint length)
        {
            // Uses the cryptographic generator, so the state and verifier built from these bytes
            // are not predictable.
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            byte[] bytes = new byte[length];
            rng.GetBytes(bytes);
            return base64urlencodeNoPadding(bytes);
        }

        /// <summary>
        /// Returns the SHA256 hash value for the ASCII encoded string.
        /// </summary>
        public static byte[] sha256(string inputStirng)
        {
            // ASCII matches the verifier alphabet, which contains only letters, digits, '-' and
            // '_'.
            byte[] bytes = Encoding.ASCII.GetBytes(inputStirng);
            SHA256Managed sha256 = new SHA256Managed();
            return sha256.ComputeHash(bytes);
        }

        /// <summary>
        /// Converts the the base64 value to a base64url encoded string with no padding.
        /// </summary>
        public static string base64urlencodeNoPadding(byte[] buffer)
        {
            // For 32 bytes, Base64 yields 44 characters ending in one '='; after swapping '+' and
            // '/' for '-' and '_' and dropping '=', 43 remain.
            string base64 = Convert.ToBase64String(buffer);

            //  Converts base64 to base64url.
            base64 = base64.Replace("+", "-");
            base64 = base64.Replace("/", "_");

            // Strips padding.
            base64 = base64.Replace("=", "");

            return base64;
        }

        /// <summary>
        /// Start the HTTP Server
        /// </summary>
        private bool StartHttpServer(int httpServerPort)
        {
            // Returns false if the listener cannot be created or started, for example when the
            // chosen port is already taken; the error goes to eventCallback.
            bool isOk = false;
            try
            {
                // Create the listener.
                httpListener = HttpServer.HttpListener.Create(IPAddress.Loopback, httpServerPort);
                // Every request on this port is routed to OnRequest and from there to
                // HandleWebResponse.
                httpListener.RequestReceived += OnRequest;

                // Start receiving requests.
                httpListener.Start(100);
                isOk = true;
            }
            catch (Exception ex)
            {
                eventCallback(ex.Message, ex.ToString());
            }

            return isOk;
        }

        /// <summary>
        /// Stop the HTTP Server
        /// </summary>
        private void StopHttpServer()
        {
            try
            {
                // Guards the finalizer and repeated stops when no Start method ever created a
                // listener.
                if (httpListener != null)
                {
                    httpListener.Stop();
                }
            }
            catch (Exception ex)
            {
                eventCallback(ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Receive the oAuth call back from the browser
        /// </summary>
        private void OnRequest(object source, RequestEventArgs args)
        {
            // The HTTP library raises the event with the client connection as the sender, which
            // HandleWebResponse uses to respond and close.
            var context = (IHttpClientContext)source;
            IHttpRequest request = args.Request;
            HandleWebResponse(context, request);
        }

        /// <summary>
        /// Parses the query string
        /// </summary>
        private Dictionary<string, string> ParseQueryString(string query)
        {
            var queryCollection = new Dictionary<string, string>();
            // Empty segments from doubled or trailing '&' are dropped; pairs without '=' are
            // skipped, the first occurrence of a key wins, and only the text between the first and
            // second '=' is kept, so "a=b=c" gives "b".
            var pairs = query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var pair in pairs)
            {
                var pairValues = pair.Split('=');
                if (pairValues.Length < 2)
                    continue;
                // Keys and values are stored as they arrived; decoding happens later in
                // GetQueryValue.
                if (!queryCollection.ContainsKey(pairValues[0]))
                    queryCollection.Add(pairValues[0], pairValues[1]);
            }

            return queryCollection;
        }

        /// <summary>
        /// Get the query string sent as part of the FORM POST. Expected name/value are
        /// code        = xxxxxxxxxxx
        /// id_token    = xxxxxxxxxxx
        /// state       = xxxxxxxxxxx
        /// session_state = xxxxxxxxxxx
        /// </summary>
        private string GetHttpPostQueryString(IHttpRequest httpListenerRequest)
        {
            // Returns an empty string when the body cannot be read, which leaves code empty and
            // skips the exchange.
            string queryString = "";
            try
            {
                var reader = new StreamReader(httpListenerRequest.Body, Encoding.UTF8);
                queryString = reader.ReadToEnd();
            }
            catch(Exception ex)
            {
                eventCallback(ex.Message, ex.ToString());
            }
            
            return queryString;
        }

        /// <summary>
        /// Returns a value for a specified list of query pairs
        /// </summary>
        private string GetQueryValue(Dictionary<string, string> query, string name)
        {
            // Values are URL-decoded only on lookup, so "%2F" in a stored value is returned as
            // "/"; a missing name gives an empty string.
            if (query.ContainsKey(name))
            {
                return HttpUtility.UrlDecode(query[name]);
            }

            return "";
        }
    }
}
