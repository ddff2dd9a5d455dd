namespace DorroVik.ConnectionManager
{
    /// <summary>
    /// A menu entry: the object shown and the tag that the click handler reads back.
    /// </summary>
    public class ListObjectTag<TObject, TTag>
    {
        public TObject Object { get; set; }

        public TTag Tag { get; set; }

        public ListObjectTag(TObject obj, TTag tag)
        {
            Object = obj;
            Tag = tag;
        }
    }
}
