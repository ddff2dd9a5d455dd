using System;
using System.Collections.ObjectModel;

namespace PluginStatisticalAnalysis
{
    /// <summary>
    /// The symbols of the expression being entered, in order: operators and symbols made from
    /// their OperatorType, and operands (variables, results, scalars).
    /// </summary>
    public class OperatorCollection : ObservableCollection<IMember>
    {
        /// <summary>
        /// Group of the last symbol, which LastSymbolToBooleanConverter turns into the groups that
        /// may follow. An empty expression stands as after a left parenthesis: it may begin with
        /// a parenthesis, a function or an operand.
        /// </summary>
        public GroupType ActualOperator => Count == 0 ? GroupType.LeftBracket : ((IGrouping)this[Count - 1]).Group;

        public static OperatorBase Create(OperatorType type)
        {
            switch (type)
            {
                case OperatorType.Plus: return new SumOperator();
                case OperatorType.Minus: return new SubtractionOperator();
                case OperatorType.Times: return new MultiplyOperator();
                case OperatorType.Divide: return new DivisionOperator();
                case OperatorType.LeftParenthesis: return new LeftParenthesisSymbol();
                case OperatorType.RightParenthesis: return new RightParenthesisSymbol();
                case OperatorType.Average: return new AverageOperator();
                case OperatorType.Count: return new CountOperator();
                case OperatorType.Empty: return new EmptySymbol();
                case OperatorType.GreaterThan: return new GreaterThanOperator();
                case OperatorType.LessThan: return new LessThanOperator();
                case OperatorType.GreaterOrEqual: return new GreaterOrEqualOperator();
                case OperatorType.LessOrEqual: return new LessOrEqualOperator();
                case OperatorType.Median: return new MedianOperator();
                case OperatorType.StdDeviation: return new StandardDeviationOperator();
                case OperatorType.Maximum: return new MaximumOperator();
                case OperatorType.Minimum: return new MinimumOperator();
                case OperatorType.Quartile: return new QuartileOperator();
                case OperatorType.And: return new AndOperator();
                case OperatorType.Or: return new OrOperator();
                case OperatorType.Comma: return new CommaSymbol();
                default: throw new ArgumentOutOfRangeException(nameof(type));
            }
        }
    }
}
