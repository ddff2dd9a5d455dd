/*
 * Signature for handlers that receive selected-point event arguments.
 */
namespace PluginTheEye
{
    public delegate void SelectedPointsEventHandler(object sender, SelectedPointEventArgs e);
}
