using PluginStatisticalAnalysis.Properties;
using System.Collections.Generic;
using System.Linq;

namespace PluginStatisticalAnalysis
{
    /// <summary>
    /// An expression entered as a sequence of symbols, with its result. The symbols are put in
    /// postfix order (Tokenize) and run on an operand stack (Evaluate). Once named, the expression
    /// can stand as an operand of later expressions under its Alias.
    /// </summary>
    public class EvaluatedExpression : IMember, IGrouping
    {
        /// <exception cref="StatisticalAnalysisPluginException"></exception>
        public EvaluatedExpression(IEnumerable<IMember> symbols)
        {
            Symbols = symbols.ToList();
            Expression = string.Join(" ", Symbols.Select(x => x.Label));
            Result = Evaluate(Tokenize(Symbols));
        }

        public List<IMember> Symbols { get; private set; }

        public string Expression { get; private set; }

        public ValueBase Result { get; private set; }

        public string Alias { get; set; }

        public string Label
        {
            get => Alias;
            set => Alias = value;
        }

        public GroupType Group => GroupType.Constant;

        public override string ToString() => $"{Alias} = {Expression} = {Result}";

        /// <summary>
        /// Puts the symbols in postfix order. Multiplication and division bind before addition and
        /// subtraction, these before comparisons, comparisons before AND, and AND before OR; equal
        /// ranks run from left to right. A function takes the parenthesised list that follows it;
        /// the separators counted in it set a multiple-parameter operator's ArgumentCount.
        /// </summary>
        internal static List<IMember> Tokenize(IEnumerable<IMember> symbols)
        {
            var output = new List<IMember>();
            var operators = new Stack<OperatorBase>();
            // Argument count of each open parenthesis.
            var arguments = new Stack<int>();

            foreach (IMember symbol in symbols)
            {
                OperatorBase op = symbol as OperatorBase;
                if (op == null)
                {
                    output.Add(symbol);
                    continue;
                }

                switch (op.Group)
                {
                    case GroupType.Empty:
                        break;
                    case GroupType.Statistic:
                    case GroupType.Count:
                        operators.Push(op);
                        break;
                    case GroupType.LeftBracket:
                        operators.Push(op);
                        arguments.Push(1);
                        break;
                    case GroupType.Semicolon:
                        PopUntilLeftParenthesis(operators, output);
                        if (arguments.Count > 0)
                            arguments.Push(arguments.Pop() + 1);
                        break;
                    case GroupType.RightBracket:
                        PopUntilLeftParenthesis(operators, output);
                        if (operators.Count == 0)
                            throw new StatisticalAnalysisPluginException(Resources.EXCEPTION_UnbalancedParentheses);
                        operators.Pop();
                        int count = arguments.Pop();
                        if (operators.Count > 0 && IsFunction(operators.Peek()))
                        {
                            if (operators.Peek() is IMultipleParametersOperator function)
                                function.ArgumentCount = count;
                            output.Add(operators.Pop());
                        }
                        break;
                    default:
                        while (operators.Count > 0 && !IsFunction(operators.Peek()) && operators.Peek().Group != GroupType.LeftBracket
                               && Precedence(operators.Peek().Type) >= Precedence(op.Type))
                        {
                            output.Add(operators.Pop());
                        }
                        operators.Push(op);
                        break;
                }
            }

            while (operators.Count > 0)
            {
                if (operators.Peek().Group == GroupType.LeftBracket)
                    throw new StatisticalAnalysisPluginException(Resources.EXCEPTION_UnbalancedParentheses);
                output.Add(operators.Pop());
            }

            return output;
        }

        /// <summary>
        /// Runs the postfix symbols on an operand stack; exactly one operand must be left.
        /// </summary>
        /// <exception cref="NoOperandsInStackException">An operator finds fewer operands than it takes, or nothing is left.</exception>
        /// <exception cref="TooManyOperandsInStackException">More than one operand is left.</exception>
        internal static ValueBase Evaluate(IEnumerable<IMember> postfix)
        {
            var operands = new Stack<ValueBase>();

            foreach (IMember symbol in postfix)
            {
                if (symbol is IBinaryOperator binary)
                {
                    ValueBase[] values = Pop(operands, 2);
                    operands.Push(binary.Evaluate(values[0], values[1]));
                }
                else if (symbol is IUnaryOperator unary)
                {
                    operands.Push(unary.Evaluate(Pop(operands, 1)[0]));
                }
                else if (symbol is IMultipleParametersOperator multiple)
                {
                    operands.Push(multiple.Evaluate(Pop(operands, multiple.ArgumentCount)));
                }
                else if (symbol is Variable variable)
                {
                    operands.Push(variable.Value);
                }
                else if (symbol is EvaluatedExpression expression)
                {
                    operands.Push(expression.Result);
                }
                else
                {
                    operands.Push((ValueBase)symbol);
                }
            }

            if (operands.Count == 0)
                throw new NoOperandsInStackException();
            if (operands.Count > 1)
                throw new TooManyOperandsInStackException();

            return operands.Pop();
        }

        /// <summary>
        /// Takes the last count operands, in the order in which they were entered.
        /// </summary>
        private static ValueBase[] Pop(Stack<ValueBase> operands, int count)
        {
            if (operands.Count < count)
                throw new NoOperandsInStackException();

            var values = new ValueBase[count];
            for (int i = count - 1; i >= 0; i--)
                values[i] = operands.Pop();
            return values;
        }

        private static void PopUntilLeftParenthesis(Stack<OperatorBase> operators, List<IMember> output)
        {
            while (operators.Count > 0 && operators.Peek().Group != GroupType.LeftBracket)
                output.Add(operators.Pop());
        }

        private static bool IsFunction(OperatorBase op) => op.Group == GroupType.Statistic || op.Group == GroupType.Count;

        private static int Precedence(OperatorType type)
        {
            switch (type)
            {
                case OperatorType.Times:
                case OperatorType.Divide:
                    return 4;
                case OperatorType.Plus:
                case OperatorType.Minus:
                    return 3;
                case OperatorType.And:
                    return 1;
                case OperatorType.Or:
                    return 0;
                default:
                    return 2;
            }
        }
    }
}
