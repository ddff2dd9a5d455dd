namespace DorroVik.Param
{
    /// <summary>The offset by which ScreenSlider.Move shifts the selected screen.</summary>
    public enum DIRECTION
    {
        LEFT = -1,
        RIGHT = 1
    }
}
