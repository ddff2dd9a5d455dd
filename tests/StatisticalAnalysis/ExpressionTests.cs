using System;
using System.Collections.Generic;
using System.Linq;
using PluginStatisticalAnalysis;
using Xunit;

namespace DorroVik.Tests.StatisticalAnalysis
{
    /// <summary>
    /// Expressions built symbol by symbol as the plug-in's ribbon builds them (operators from
    /// OperatorCollection.Create, operands from the variables list) and evaluated by
    /// EvaluatedExpression.
    /// </summary>
    public class ExpressionTests
    {
        private static readonly Variable A = new Variable("A", new Vector<float>("A", new float[] { 1, 2, 3 }));
        private static readonly Variable B = new Variable("B", new Vector<float>("B", new float[] { 10, 20, 30 }));

        private static IMember Op(OperatorType type) => OperatorCollection.Create(type);

        private static ValueBase Evaluate(params IMember[] symbols) => new EvaluatedExpression(symbols).Result;

        private static float[] Values(ValueBase v) => ((Vector<float>)v).Values;

        private static float Value(ValueBase v) => ((Scalar)v).Value;

        /// <summary>
        /// The type checks of the operators throw InvalidExpressionException, whose message names
        /// the ribbon button of the operator. Under Mono the ribbon tab can't be built (the inert WPF
        /// builds none of its named buttons), so the rejection surfaces as the tab's load error,
        /// raised in that exception's constructor.
        /// </summary>
        private static void AssertRejected(Action evaluate)
        {
            Exception ex = Record.Exception(evaluate);
            Assert.True(ex is InvalidExpressionException || ex?.TargetSite?.DeclaringType == typeof(InvalidExpressionException),
                ex?.ToString() ?? "the operands were accepted");
        }

        [Fact]
        public void Sum_of_two_vectors_adds_by_position()
        {
            Assert.Equal(new float[] { 11, 22, 33 }, Values(Evaluate(A, Op(OperatorType.Plus), B)));
        }

        [Fact]
        public void Comparison_gives_a_boolean_vector_that_Count_counts()
        {
            var greater = (Vector<bool>)Evaluate(A, Op(OperatorType.GreaterThan), new Scalar(1));
            Assert.Equal(new[] { false, true, true }, greater.Values);

            Assert.Equal(2, Value(Evaluate(Op(OperatorType.Count), Op(OperatorType.LeftParenthesis),
                A, Op(OperatorType.GreaterThan), new Scalar(1), Op(OperatorType.RightParenthesis))));
        }

        [Fact]
        public void Standard_deviation_is_the_population_deviation()
        {
            var v = new Vector<float>("V", new float[] { 2, 4, 4, 4, 5, 5, 7, 9 });
            Assert.Equal(2, Value(Evaluate(Op(OperatorType.StdDeviation), Op(OperatorType.LeftParenthesis), v, Op(OperatorType.RightParenthesis))));
        }

        [Fact]
        public void An_operator_without_its_operands_is_reported()
        {
            var ex = Assert.Throws<NoOperandsInStackException>(() => Evaluate(A, Op(OperatorType.Plus)));
            Assert.Equal("Invalid expression: an operation is missing its operands.", ex.Message);
        }

        [Fact]
        public void Results_are_named_A_B_for_vectors_and_a_for_scalars_but_a_boolean_result_is_refused()
        {
            AliasGenerator.ResetCounters();
            Assert.Equal("A", AliasGenerator.GetNextAlias(ExpressionType.Vector));
            Assert.Equal("a", AliasGenerator.GetNextAlias(ExpressionType.Scalar));
            Assert.Equal("B", AliasGenerator.GetNextAlias(ExpressionType.Vector));
            Assert.Throws<InvalidExpressionResultException>(() => AliasGenerator.GetNextAlias(ExpressionType.Boolean));
        }

        [Fact]
        public void A_named_result_is_an_operand_of_later_expressions()
        {
            var sum = new EvaluatedExpression(new IMember[] { A, Op(OperatorType.Plus), B }) { Alias = "C" };
            Assert.Equal("C", sum.Label);
            Assert.Equal(new float[] { 22, 44, 66 }, Values(Evaluate(sum, Op(OperatorType.Times), new Scalar(2))));
        }

        [Fact]
        public void A_vector_result_is_inspected_with_its_quartiles_and_indexed_values()
        {
            var result = new EvaluatedExpression(new IMember[] { A, Op(OperatorType.Plus), B }) { Alias = "C" };

            var window = new VectorWindow(result);

            Assert.Equal(new[] { "11", "22", "33" }, new[] { window.Quartile1, window.Quartile2, window.Quartile3 });
            Assert.Equal(new Dictionary<string, string> { ["[0]"] = "11", ["[1]"] = "22", ["[2]"] = "33" }, window.Values);
            Assert.Equal("C", window.VectorName);
        }

        [Fact]
        public void A_vector_of_two_values_shows_the_smaller_as_first_quartile_and_the_larger_as_third()
        {
            var result = new EvaluatedExpression(new IMember[] { new Variable("D", new Vector<float>("D", new float[] { 30, 10 })) });

            var window = new VectorWindow(result);

            Assert.Equal(new[] { "10", "20", "30" }, new[] { window.Quartile1, window.Quartile2, window.Quartile3 });
        }

        [Fact]
        public void The_editor_offers_after_each_symbol_only_the_symbols_that_may_follow_it()
        {
            var converter = new LastSymbolToBooleanConverter();
            var expression = new OperatorCollection();
            GroupType[] Offered() => Enum.GetValues(typeof(GroupType)).Cast<GroupType>()
                .Where(g => (bool)converter.Convert(expression.ActualOperator, typeof(bool), g, null)).ToArray();
            GroupType[] operand = { GroupType.LeftBracket, GroupType.Statistic, GroupType.Count, GroupType.Constant };

            Assert.Equal(operand, Offered());
            expression.Add(Op(OperatorType.Maximum));
            Assert.Equal(new[] { GroupType.LeftBracket }, Offered());
            expression.Add(Op(OperatorType.LeftParenthesis));
            expression.Add(A);
            Assert.Equal(new[] { GroupType.Arithmetic, GroupType.RightBracket, GroupType.Semicolon, GroupType.Logic }, Offered());
            expression.Add(Op(OperatorType.Plus));
            Assert.Equal(operand, Offered());
        }

        #region Precedence

        [Fact]
        public void Multiplication_binds_before_addition_and_parentheses_come_first()
        {
            Assert.Equal(new float[] { 21, 42, 63 }, Values(Evaluate(A, Op(OperatorType.Plus), B, Op(OperatorType.Times), new Scalar(2))));
            Assert.Equal(new float[] { 22, 44, 66 }, Values(Evaluate(Op(OperatorType.LeftParenthesis), A, Op(OperatorType.Plus), B,
                Op(OperatorType.RightParenthesis), Op(OperatorType.Times), new Scalar(2))));
        }

        [Fact]
        public void Equal_ranks_run_from_left_to_right()
        {
            Assert.Equal(3, Value(Evaluate(new Scalar(10), Op(OperatorType.Minus), new Scalar(4), Op(OperatorType.Minus), new Scalar(3))));
            Assert.Equal(1, Value(Evaluate(new Scalar(12), Op(OperatorType.Divide), new Scalar(3), Op(OperatorType.Divide), new Scalar(4))));
        }

        [Fact]
        public void Comparisons_follow_arithmetic_and_AND_binds_before_OR()
        {
            // A > 1 OR A > 2 AND A < 0: AND first gives { false, true, true }; OR first would give all false.
            var result = (Vector<bool>)Evaluate(A, Op(OperatorType.GreaterThan), new Scalar(1), Op(OperatorType.Or),
                A, Op(OperatorType.GreaterThan), new Scalar(2), Op(OperatorType.And), A, Op(OperatorType.LessThan), new Scalar(0));
            Assert.Equal(new[] { false, true, true }, result.Values);

            Assert.Equal(new[] { false, false, true }, ((Vector<bool>)Evaluate(A, Op(OperatorType.GreaterThan), new Scalar(1), Op(OperatorType.Plus), new Scalar(1))).Values);
        }

        #endregion

        #region Functions and operand counts

        [Fact]
        public void Separators_set_the_argument_count_of_a_function()
        {
            IMember[] MaxOf(params IMember[] args) => new[] { Op(OperatorType.Maximum), Op(OperatorType.LeftParenthesis) }
                .Concat(args.SelectMany((x, i) => i == 0 ? new[] { x } : new[] { Op(OperatorType.Comma), x }))
                .Concat(new[] { Op(OperatorType.RightParenthesis) }).ToArray();

            Assert.Equal(3, Value(Evaluate(MaxOf(A))));
            Assert.Equal(new float[] { 10, 20, 30 }, Values(Evaluate(MaxOf(A, B))));
            Assert.Equal(new float[] { 10, 20, 30 }, Values(Evaluate(MaxOf(B, A, Evaluate(A, Op(OperatorType.Times), new Scalar(2))))));
        }

        [Fact]
        public void Statistics_of_one_vector_and_of_several()
        {
            var v = new Vector<float>("V", new float[] { 7, 1, 6, 2, 5, 3, 4 });
            ValueBase Call(OperatorType type, params ValueBase[] args) =>
                OperatorCollection.Create(type) is IMultipleParametersOperator m ? m.Evaluate(args) : ((IUnaryOperator)OperatorCollection.Create(type)).Evaluate(args[0]);

            Assert.Equal(4, Value(Call(OperatorType.Median, v)));
            Assert.Equal(2.5f, Value(Call(OperatorType.Median, new Vector<float>("E", new float[] { 4, 1, 3, 2 }))));
            Assert.Equal(4, Value(Call(OperatorType.Average, v)));
            Assert.Equal(new float[] { 5.5f, 11, 16.5f }, Values(Call(OperatorType.Average, A.Value, B.Value)));
            Assert.Equal(1, Value(Call(OperatorType.Minimum, v)));
            Assert.Equal(2, Value(Call(OperatorType.Quartile, v, new Scalar(1))));
            Assert.Equal(4, Value(Call(OperatorType.Quartile, v, new Scalar(2))));
            Assert.Equal(6, Value(Call(OperatorType.Quartile, v, new Scalar(3))));
            Assert.Equal(7, Value(Call(OperatorType.Count, v)));
        }

        [Fact]
        public void Operands_left_over_or_missing_are_reported()
        {
            Assert.Throws<TooManyOperandsInStackException>(() => Evaluate(A, B));
            Assert.Throws<TooManyOperandsInStackException>(() => Evaluate(Op(OperatorType.Median), Op(OperatorType.LeftParenthesis),
                A, Op(OperatorType.Comma), B, Op(OperatorType.RightParenthesis)));
            Assert.Throws<NoOperandsInStackException>(() => Evaluate());
            Assert.Throws<NoOperandsInStackException>(() => Evaluate(Op(OperatorType.Count), Op(OperatorType.LeftParenthesis), Op(OperatorType.RightParenthesis)));
        }

        [Fact]
        public void Unbalanced_parentheses_are_reported()
        {
            Assert.Throws<StatisticalAnalysisPluginException>(() => Evaluate(Op(OperatorType.LeftParenthesis), A));
            Assert.Throws<StatisticalAnalysisPluginException>(() => Evaluate(A, Op(OperatorType.RightParenthesis)));
        }

        #endregion

        #region Operand types

        public static IEnumerable<object[]> WrongOperands()
        {
            var flags = new Vector<bool>("F", new[] { true, false, true });
            var s = new Scalar(2);
            yield return new object[] { OperatorType.Plus, new ValueBase[] { flags, s } };
            yield return new object[] { OperatorType.Minus, new ValueBase[] { s, A.Value } };
            yield return new object[] { OperatorType.Times, new ValueBase[] { A.Value, B.Value } };
            yield return new object[] { OperatorType.Divide, new ValueBase[] { s, A.Value } };
            yield return new object[] { OperatorType.GreaterThan, new ValueBase[] { s, s } };
            yield return new object[] { OperatorType.LessThan, new ValueBase[] { flags, s } };
            yield return new object[] { OperatorType.GreaterOrEqual, new ValueBase[] { s, s } };
            yield return new object[] { OperatorType.LessOrEqual, new ValueBase[] { s, s } };
            yield return new object[] { OperatorType.And, new ValueBase[] { flags, A.Value } };
            yield return new object[] { OperatorType.Or, new ValueBase[] { s, flags } };
            yield return new object[] { OperatorType.Count, new ValueBase[] { s } };
            yield return new object[] { OperatorType.Median, new ValueBase[] { flags } };
            yield return new object[] { OperatorType.StdDeviation, new ValueBase[] { s } };
            yield return new object[] { OperatorType.Maximum, new ValueBase[] { A.Value, new Vector<float>("S", new float[] { 1 }) } };
            yield return new object[] { OperatorType.Minimum, new ValueBase[] { s } };
            yield return new object[] { OperatorType.Average, new ValueBase[] { A.Value, flags } };
            yield return new object[] { OperatorType.Quartile, new ValueBase[] { A.Value, new Scalar(4) } };
        }

        [Theory]
        [MemberData(nameof(WrongOperands))]
        public void Operators_reject_operands_of_the_wrong_type(OperatorType type, ValueBase[] operands)
        {
            OperatorBase op = OperatorCollection.Create(type);
            IMember[] symbols = op.Group == GroupType.Arithmetic || op.Group == GroupType.Logic
                ? new IMember[] { operands[0], op, operands[1] }
                : new IMember[] { op, Op(OperatorType.LeftParenthesis) }
                    .Concat(operands.SelectMany((x, i) => i == 0 ? new IMember[] { x } : new IMember[] { Op(OperatorType.Comma), x }))
                    .Concat(new[] { Op(OperatorType.RightParenthesis) }).ToArray();

            AssertRejected(() => Evaluate(symbols));
        }

        #endregion
    }
}
