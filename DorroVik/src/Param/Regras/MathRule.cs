/*
 * Evaluates the arithmetic Formula after substituting each {i} placeholder with the int value of
 * the field named by Reference[i], then compares the float being validated with the result using
 * the comparison chosen by Type. RegisterDependencies turns the names into ReferenceFields and
 * must run before Validate. The substituted text is split into number and operator tokens. A
 * single token is parsed directly; otherwise Evaluate works through the tokens with an operand
 * stack and an operator stack.
 */
using DorroVik.tools.param;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace DorroVik.Param.Regras
{
	public class MathRule : ParamRule
	{
		// Format used is: {0}+{5}-{2}/{0}*{0}
		public string Formula { get; set; }
		
		public RULE_TYPE Type { get; set; }

		/// <summary>
		/// Each name is written as a repeated Reference element, and its array index is the
		/// placeholder number used in Formula.
		/// </summary>
		[XmlElement]
		public string[] Reference { get; set; }

		[XmlIgnore]
		public IBindableField[] ReferenceFields;

		/// <summary>
		/// Any token missing from this map is treated as a number and parsed with the invariant
		/// culture.
		/// </summary>
		private readonly Dictionary<string, Operator> Operators = new Dictionary<string, Operator>
		{
			{"+", Operator.Plus},
			{"-", Operator.Minus},
			{"*", Operator.Times},
			{"/", Operator.Divide},
			{"(", Operator.LeftParentheses},
			{")", Operator.RightParentheses}
		};

		public override void RegisterDependencies(Param.Controls.IDependencySolver solver)
		{
			var count = Reference.GetLength(0);
			ReferenceFields = new IBindableField[count];
			for (var i = 0; i < count; i++)
				ReferenceFields[i] = solver.RetrieveField(Reference[i]);
		}

		public override bool? Validate(object comparer)
		{
			// The capture group makes Regex.Split keep the operators as tokens, and the empty
			// strings left between adjacent delimiters are removed. Example: "{0}+{1}*2" with
			// values 3 and 4 becomes "3+4*2" and then the tokens 3, +, 4, *, 2.
			var members = Regex.Split(FormatFormula(), @"([\(+\-*/\)])");
			members = members.Where(x => !string.IsNullOrEmpty(x)).ToArray();
			if (members.Length == 0)
				throw new InvalidCastException("Rule can't be applied to the specified operation: " + Formula);
			float FinalValue;
			if (members.Length == 1)
				FinalValue = float.Parse(members[0], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			else
				FinalValue = Evaluate(members);
			// The comparer must be a boxed float, or this cast throws.
			float Value = (float)comparer;
			switch (Type)
			{
				case RULE_TYPE.GreaterThan:
					return Value > FinalValue;
				case RULE_TYPE.GreaterThanOrEqualTo:
					return Value >= FinalValue;
				case RULE_TYPE.Equals:
					return Value == FinalValue;
				case RULE_TYPE.NotEqualTo:
					return Value != FinalValue;
				case RULE_TYPE.LessThanOrEqualTo:
					return Value <= FinalValue;
				case RULE_TYPE.LessThan:
					return Value < FinalValue;
				default:
					throw new InvalidCastException("Math comparison type not defined");
			}
		}

		/// <summary>
		/// A negative value is written as "(0-5)" so that its minus sign becomes a subtraction with
		/// a left operand after tokenizing. Every referenced field must hold an int, because .Value
		/// throws on an empty one.
		/// </summary>
		private string FormatFormula()
		{
			var NewFormula = Formula;
			for (var i = 0; i < ReferenceFields.Length; i++)
			{
				var value = ((int?)ReferenceFields[i].ValueAsObject).Value;
				NewFormula = NewFormula.Replace("{" + i.ToString() + "}", value < 0 ? "(0" + value.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")" : value.ToString());
			}
			return NewFormula;
		}

		/// <summary>
		/// Trace for "2+3*4-1": * is pushed above + because it binds tighter. When - arrives, 3*4
		/// gives 12, and since + is now on top, 2+12 gives 14. The final pass gives 14-1=13.
		/// </summary>
		private float Evaluate(string[] members)
		{
			Stack<float> operands = new Stack<float>();
			Stack<Operator> operators = new Stack<Operator>();
			//Calculate the formula
			for (var i = 0; i < members.Length; i++)
			{
				//If you find an operand put it on operand stack
				if (!Operators.ContainsKey(members[i]))
					operands.Push(float.Parse(members[i], System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
				else//If you find an operator then pick actions based on priority
				{
					var IncomingOperator = Operators[members[i]];
					if (operators.Count == 0)
						operators.Push(IncomingOperator);
					else
					{
						var Top = operators.Peek();
						// An incoming + or - reduces any arithmetic operator on top; an incoming *
						// or / reduces only * or /. A "(" is never reduced here.
						if ((IncomingOperator == Operator.Minus || IncomingOperator == Operator.Plus) && (Top == Operator.Times || Top == Operator.Plus || Top == Operator.Minus || Top == Operator.Divide)
							|| (IncomingOperator == Operator.Times || IncomingOperator == Operator.Divide) && (Top == Operator.Times || Top == Operator.Divide))
						{
							float operand2 = operands.Pop();
							float operand1 = operands.Pop();
							operands.Push(DoOperation(operators.Pop(), operand1, operand2));

							// After a reduction, a further + or - beneath is also applied when
							// another + or - arrives, so "8-3-2" gives 3 rather than 7.
							if (operators.Count != 0)
							{
								Top = operators.Peek();
								if (Top == Operator.Plus || Top == Operator.Minus)
								{
									if (IncomingOperator == Operator.Minus || IncomingOperator == Operator.Plus)
									{
										operand2 = operands.Pop();
										operand1 = operands.Pop();
										operands.Push(DoOperation(operators.Pop(), operand1, operand2));
									}
								}
							}
							operators.Push(IncomingOperator);
						}
						/*	If you find a closing parenthesis ")" then keep executing operators until
							you get an opening parenthesis "(" at the top of the stack  */
						else if (IncomingOperator == Operator.RightParentheses)
						{
							// Pops and applies operators until the matching "(", which is
							// discarded along with the ")".
							Operator opr = operators.Pop();
							while (opr != Operator.LeftParentheses)
							{
								float operand2 = operands.Pop();
								float operand1 = operands.Pop();
								operands.Push(DoOperation(opr, operand1, operand2));
								opr = operators.Pop();
							}
						}
						else
							operators.Push(IncomingOperator);
					}
				}
			}
			//Calculate remaining operations in the end;
			while (operators.Count != 0)
			{
				float operand2 = operands.Pop();
				float operand1 = operands.Pop();
				operands.Push(DoOperation(operators.Pop(), operand1, operand2));
			}
			// The result is truncated to an int, so 7/2 evaluates to 3; the single-token path in
			// Validate is not truncated.
			return (int)operands.Pop();
		}

		/// <summary>
		/// Float division by zero yields infinity or NaN rather than throwing; the parenthesis
		/// operators give 0.
		/// </summary>
		private float DoOperation(Operator top, float v1, float v2)
		{
			switch (top)
			{
				case Operator.Plus:
					return v1 + v2;
				case Operator.Minus:
					return v1 - v2;
				case Operator.Times:
					return v1 * v2;
				case Operator.Divide:
					return v1 / v2;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Each value compares the validated value on the left with the formula result on the
		/// right; any other value makes Validate throw.
		/// </summary>
		public enum RULE_TYPE { GreaterThan, GreaterThanOrEqualTo, Equals, NotEqualTo, LessThanOrEqualTo, LessThan }

		public enum Operator { Plus, Minus, Times, Divide, LeftParentheses, RightParentheses }
	}
}
