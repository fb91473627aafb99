/*
 * An HttpClient message handler: every request passes through SendAsync, which may rewrite its
 * address before handing it to an inner HttpClientHandler that bypasses any proxy.
 */
namespace Youtube_my
{
    using System;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// направляет запросы к youtube.com на адрес из настройки YOUTUBE_URL, сохраняя путь и запрос
    /// </summary>
    public class YoutubeHandler : DelegatingHandler
    {
        private readonly Uri address;

        public YoutubeHandler(string url) : base(new HttpClientHandler { UseProxy = false })
        {
            address = new Uri(url);
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.RequestUri.Host.Contains("youtube.com"))
                request.RequestUri = new UriBuilder(request.RequestUri) { Scheme = address.Scheme, Host = address.Host, Port = address.Port }.Uri;
            return base.SendAsync(request, cancellationToken);
        }
    }
}
