/*
 * Identifies each operator and punctuation token, with explicit values that fix every member's
 * integer code.
 */
namespace PluginStatisticalAnalysis
{
    public enum OperatorType
    {
        /// <summary>
        /// Codes run from 0 to 20 without gaps, so casting any int outside that range yields a
        /// value that matches no member.
        /// </summary>
        Plus = 0,
        Minus = 1,
        Times = 2,
        Divide = 3,
        LeftParenthesis = 4,
        RightParenthesis = 5,
        Average = 6,
        Count = 7,
        Empty = 8,
        GreaterThan = 9,
        LessThan = 10,
        GreaterOrEqual = 11,
        LessOrEqual =12,
        Median = 13,
        StdDeviation = 14,
        Maximum = 15,
        Minimum = 16,
        Quartile = 17,
        And = 18,
        Or = 19,
        Comma = 20
    }
}
