namespace Youtube_my
{
    using System;

    /// <summary>
    /// запись истории просмотра (history.txt)
    /// </summary>
    public class history
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public DateTime Date { get; set; }
    }
}
