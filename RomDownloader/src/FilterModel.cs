namespace Downloader
{
    /// <summary>
    /// One choice of a filter (brand, catalog, hardware version or OS). Two choices are equal when
    /// both Id and Title are equal.
    /// </summary>
    public class FilterModel
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public override bool Equals(object obj)
        {
            FilterModel other = obj as FilterModel;
            return other != null && other.Id == Id && other.Title == Title;
        }

        public override int GetHashCode()
        {
            return Id ^ (Title == null ? 0 : Title.GetHashCode());
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
