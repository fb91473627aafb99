namespace Youtube_my
{
    /// <summary>
    /// элемент списка: ролик, файл, папка или плейлист
    /// </summary>
    public class Vid
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public string Id { get; set; }
    }
}
