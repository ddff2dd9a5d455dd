namespace DorroVik.Instantanea.Harmonics
{
    /// <summary>
    /// A category of the harmonics histogram's axis: the order (Index) and the text shown for it (Label).
    /// </summary>
    public class TwoProperties<TIndex, TLabel>
    {
        public TIndex Index { get; private set; }
        public TLabel Label { get; private set; }

        public TwoProperties(TIndex index, TLabel label)
        {
            Index = index;
            Label = label;
        }
    }
}
