/*
 * Bit flags for operand shapes, where each member is a distinct power of two so members can be
 * combined with |.
 */
namespace PluginStatisticalAnalysis
{
    using System;

    [Flags]
    public enum ParameterExpressionType
    {
        Vector = 1,
        Scalar = 2,
        Boolean = 4,
        ScalarScalar = 8,
        ScalarVector = 0x10,
        VectorScalar = 0x20,
        VectorVector = 0x40
    }
}
