/*
 * Wraps a caller-supplied HttpClient for GET and POST calls that share one per-instance timeout.
 * Each request creates its own cancellation token from that timeout, so the limit covers every
 * call separately. Header methods change the client's default headers, which apply to every later
 * request sent through that HttpClient. Per-request headers are attached to a new request message.
 * The caller owns and disposes the returned response.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvodor.Ecr.FiscalizationHR20.Net8.Helpers
{
    class FiscalizationHttpClient
    {
        private HttpClient _httpClient;
        /// <summary>
        /// Seconds until a single request is cancelled, which surfaces as an
        /// OperationCanceledException from the awaited call.
        /// </summary>
        private int _timeoutInSeconds = 10;
        public FiscalizationHttpClient(HttpClient httpClient, int timeoutSeconds = 10)
        {
            _httpClient = httpClient;
            _timeoutInSeconds = timeoutSeconds;
        }

        public void ClearDefaultRequestHeaders()
        {
            _httpClient.DefaultRequestHeaders.Clear();
        }

        public void AddDefaultHeader(string name, string value)
        {
            // Returns false without throwing when the header cannot be added, and that result is
            // ignored.
            _httpClient.DefaultRequestHeaders.TryAddWithoutValidation(name, value);
        }

        public void SetAcceptHeader(string mediaType)
        {
            _httpClient.DefaultRequestHeaders.Accept.Clear();
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(mediaType));
        }

        /// <summary>
        /// A call with only a Uri binds here rather than to the next overload, because overload
        /// resolution prefers the candidate with no omitted optional parameter.
        /// </summary>
        public async Task<HttpResponseMessage> Get(Uri requestUri)
        {
            using CancellationTokenSource cts = new(TimeSpan.FromSeconds(_timeoutInSeconds));
            return await _httpClient.GetAsync(requestUri,cts.Token);
        }

        public async Task<HttpResponseMessage> Get(Uri requestUri, List<KeyValuePair<string, string>> requestHeaders = null)
        {
            using CancellationTokenSource cts = new(TimeSpan.FromSeconds(_timeoutInSeconds));
            using var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
            if (requestHeaders != null)
            {
                foreach (var p in requestHeaders)
                {
                    // Content headers such as Content-Type are rejected by request.Headers, so
                    // they are dropped silently here.
                    request.Headers.TryAddWithoutValidation(p.Key, p.Value);
                }
            }

            return await _httpClient.SendAsync(request, cts.Token);
        }

        public async Task<HttpResponseMessage> Get(string url, List<KeyValuePair<string, string>> requestHeaders = null)
        {
            return await Get(new Uri(url),requestHeaders);
        }

        public async Task<HttpResponseMessage> Post(Uri requestUri, HttpContent httpContent, List<KeyValuePair<string, string>> requestHeaders = null)
        {
            using CancellationTokenSource cts = new(TimeSpan.FromSeconds(_timeoutInSeconds));
            // Disposing the request also disposes httpContent, so the caller's content cannot be
            // reused after this call.
            using var request = new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = httpContent };
            if (requestHeaders != null)
            {
                foreach (var p in requestHeaders)
                {
                    request.Headers.TryAddWithoutValidation(p.Key, p.Value);
                }
            }

            return await _httpClient.SendAsync(request, cts.Token);
        }

        public async Task<HttpResponseMessage> Post(string url, HttpContent httpContent, List<KeyValuePair<string, string>> requestHeaders = null)
        {
            return await Post(new Uri(url), httpContent, requestHeaders);
        }
    }
}
