using DorroVik.Controls;
using DorroVik.Param.Controls;
using DorroVik.Param.Regras;
using System;
using System.Collections.Generic;
using System.Windows.Data;
using Xunit;

namespace DorroVik.Tests.Program
{
    /// <summary>
    /// The rules that a parameter description puts on a field; a failing rule keeps the
    /// parameters from being written.
    /// </summary>
    public class ParamRulesTests
    {
        /// <summary>A field of the screen, as a rule reads its value.</summary>
        private class Field : IBindableField
        {
            public object ValueAsObject { get; set; }
            public BindingExpressionBase bindExpression { get; set; }
            public string GetTextValue() { return null; }
            public void SetTextValue(string s) { }
        }

        /// <summary>The screen's fields by binding name, as Parametrizacao hands them to a rule.</summary>
        private class Screen : IDependencySolver
        {
            public readonly Dictionary<string, IBindableField> Fields = new Dictionary<string, IBindableField>();
            public IBindableField RetrieveField(string fieldName) { return Fields[fieldName]; }
        }

        private static T Resolved<T>(T rule, params object[] namesAndValues) where T : ParamRule
        {
            var screen = new Screen();
            for (int i = 0; i < namesAndValues.Length; i += 2)
                screen.Fields[(string)namesAndValues[i]] = new Field { ValueAsObject = namesAndValues[i + 1] };
            rule.RegisterDependencies(screen);
            return rule;
        }

        [Fact]
        public void Numeric_bounds_are_inclusive_and_an_empty_field_fails()
        {
            Assert.True(new MinimumIntRule { Reference = 10 }.Validate(10));
            Assert.False(new MinimumIntRule { Reference = 10 }.Validate(9));
            Assert.False(new MinimumIntRule { Reference = 10 }.Validate(null));
            Assert.True(new MaximumFloatRule { Reference = 1.5f }.Validate(1.5f));
            Assert.False(new MaximumFloatRule { Reference = 1.5f }.Validate(1.51f));
            Assert.False(new MinimumDateRule { Reference = new DateTime(2020, 1, 1) }.Validate(new DateTime(2019, 12, 31)));
        }

        [Fact]
        public void Text_rules_need_their_reference()
        {
            Assert.True(new StartsWithStringRule { Reference = "mqtt://" }.Validate("mqtt://broker"));
            Assert.False(new StartsWithStringRule { Reference = "" }.Validate("mqtt://broker"));
            Assert.True(new ValidateCharsetRule { ValidAlphabet = "^[A-Za-z0-9]*$" }.Validate("Meter01"));
            Assert.False(new ValidateCharsetRule { ValidAlphabet = "^[A-Za-z0-9]*$" }.Validate("Meter 01"));
            Assert.False(new ValidateCharsetRule { ValidAlphabet = null }.Validate("Meter01"));
        }

        [Fact]
        public void Integer_ranges_accept_single_values_and_closed_ranges()
        {
            var rule = new IntegerRangesRule { Ranges = "1;5-8;x-9" };

            Assert.True(rule.Validate(1));
            Assert.True(rule.Validate(8));
            Assert.False(rule.Validate(9));
            Assert.False(rule.Validate("5"));
        }

        [Fact]
        public void Addresses_are_checked_unless_the_factory_flag_is_set()
        {
            var rule = new ValidateIPAddressesRule();

            Assert.True(rule.Validate("192.168.0.10;255.255.255.0;192.168.0.1;0;0"));
            Assert.False(rule.Validate("192.168.0.300;255.255.255.0;192.168.0.1;0;0"));
            Assert.False(rule.Validate("10.0.0;255.255.255.0;192.168.0.1;0;1"));
            Assert.True(rule.Validate("bad;bad;bad;1;0"));
            Assert.False(rule.Validate(""));
        }

        [Fact]
        public void A_formula_is_evaluated_with_operator_precedence_before_the_comparison()
        {
            var greater = new MathRule { Formula = "4+3*2", Type = MathRule.RULE_TYPE.GreaterThanOrEqualTo, ReferenceFields = new IBindableField[0] };
            var equals = new MathRule { Formula = "8-2-1", Type = MathRule.RULE_TYPE.Equals, ReferenceFields = new IBindableField[0] };

            Assert.True(greater.Validate(10f));
            Assert.False(greater.Validate(9.5f));
            Assert.True(equals.Validate(5f));
        }

        [Fact]
        public void A_not_equal_rule_ignores_the_field_only_while_its_reference_differs()
        {
            Func<int, bool?> ignore = mode => Resolved(new IgnoreFieldWhen { Reference = "mode", ReferenceValue = 2, NotEqual = true }, "mode", mode).Validate(null);

            Assert.Null(ignore(1));
            Assert.True(ignore(2));
        }

        [Fact]
        public void A_condition_on_an_empty_field_fails_the_field()
        {
            var rule = Resolved(new InvalidateWhenAndCondition { Reference = new[] { "a", "b" }, ReferenceValue = new[] { 1, 1 }, NotEqual = new[] { true, true }, IgnoreWhenRefDifferent = new int[0], Expression = "0*1" },
                "a", 1, "b", null);

            Assert.False(rule.Validate(null));
        }

        [Fact]
        public void A_formula_takes_a_negative_field_as_an_operand()
        {
            var sum = Resolved(new MathRule { Formula = "{0}+{1}", Type = MathRule.RULE_TYPE.Equals, Reference = new[] { "a", "b" } }, "a", 5, "b", -3);

            Assert.True(sum.Validate(2f));
        }

        [Fact]
        public void Multiples_divisors_and_power_factors_have_their_own_limits()
        {
            Assert.True(new NumeratorDivisionRule { Denominator = "15" }.Validate(45));
            Assert.False(new NumeratorDivisionRule { Denominator = "15" }.Validate(40));
            Assert.True(new DenominatorDivisionRule { Numerator = "60" }.Validate(15));
            Assert.False(new DenominatorDivisionRule { Numerator = "60" }.Validate(7));
            Assert.False(new DenominatorDivisionRule { Numerator = "60" }.Validate(null));
            Assert.True(new MinimumPowerFactorRule { Reference = 0.92f }.Validate(new PowerFactor { Value = 0.92f, Characteristic = PFType.c }));
            Assert.False(new MinimumPowerFactorRule { Reference = 0.92f }.Validate(new PowerFactor { Value = 0.9f, Characteristic = PFType.i }));
        }
    }
}
