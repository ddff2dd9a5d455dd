/*
 * Lists the formats a value can be rendered in.
 */
namespace PluginTheEye
{
    public enum RenderType { integer, floating, seconds, d_integer, d_float, Analogs }
}
