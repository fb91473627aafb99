namespace Youtube_my
{
    using System;
    using System.Net;

    /// <summary>
    /// проверка, отвечает ли YouTube
    /// </summary>
    public class NetworkChecker
    {
        /// <summary>
        /// адрес YouTube из настройки YOUTUBE_URL (другой сервер), иначе null
        /// </summary>
        public static string YoutubeUrl => Environment.GetEnvironmentVariable("YOUTUBE_URL");

        public bool SimpleInternetCheck()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(YoutubeUrl ?? "https://www.youtube.com");
                request.Proxy = null;
                request.Timeout = 3000;
                using (request.GetResponse()) return true;
            }
            catch (WebException ex)
            {
                // любой ответ HTTP, даже ошибка, значит, что сеть есть
                return ex.Response != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
