/*
 * Hands out one-letter aliases from two static counters shared by all callers, uppercase for
 * vector expressions and lowercase for scalar ones; ResetCounters puts both back at their starting
 * letters.
 */
using DorroVik.Data;
using System;

namespace PluginStatisticalAnalysis
{
    internal class AliasGenerator
    {
        static byte _vectorCount = 65; // A
        static byte _scalarCount = 97; // a



        /// <summary>
        /// Returns the counter's current letter, then advances it: vector calls give "A", "B" and
        /// so on, scalar calls give "a", "b". Boolean and any other type throw.
        /// </summary>
        internal static string GetNextAlias(ExpressionType expressionType)
        {
            switch (expressionType)
            {
                case ExpressionType.Vector:
                    return new string(new[] { (char)_vectorCount++ });

                case ExpressionType.Scalar:
                    return new string(new[] { (char)_scalarCount++ });

                case ExpressionType.Boolean:
                    throw new InvalidExpressionResultException();

                default:
                    throw new MaximumSymbolsAttainedException();
            }
        }


        internal static void ResetCounters()
        {
            _vectorCount = 65;
            _scalarCount = 97;
        }
    }
}
