/*
 * Shows one string split across several registers, with the text bound through a MultiBinding to
 * each register's value and the control as converter. Convert joins the decoded parts of all
 * registers and cuts at the first null character. ConvertBack pads the text with null characters
 * to equal chunks, applies the optional markers and encodes one chunk per register, in the order
 * of Regs. The markers are set only by the longer constructor.
 */
using PnPAL;
using PnPAL.Register;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace DorroVik.Controls
{
    public class BindStringTextBox : TextBox, IBindableField, IMultiValueConverter
    {
        /// <summary>
        /// The registers where the value is read from and written to
        /// </summary> 
        public IEnumerable<RegisterBase> Regs { get; private set; }

        /// <summary>
        /// If the binding was succesful, it returns the object
        /// </summary>        
        public BindingExpressionBase bindExpression { get; set; }

        public bool IgnoreWhiteSpaces { get; set; }
        /// <summary>
        /// Only ConvertBack uses these two: the first drops text before the first occurrence of its
        /// marker, the second blanks text after the end of its marker.
        /// </summary>
        public string IgnoreAnythingBefore { get; set; }
        public string IgnoreAnythingAfter { get; set; }

        /// <summary>
        /// For IBindableField interface
        /// </summary>
        public object ValueAsObject
        {
            get
            {
                return Text;
            }
            set
            {
                Text = (string)value;
            }
        }

        public string GetTextValue()
        {
            return Text;
        }
        public void SetTextValue(string value)
        {
            Text = value;
        }

        /// <summary>
        /// The constructor of the control, receives the register to bind to.
        /// </summary>
        public BindStringTextBox(IEnumerable<RegisterBase> regs, int MaximumLength, UpdateSourceTrigger updateSourceTrigger, bool ignoreWhiteSpaces,bool allowMultiLine, string ignoreAnythingBefore, string ignoreAnythingAfter)
        {
            this.IgnoreWhiteSpaces = ignoreWhiteSpaces;
            this.Regs = regs;
            MaxLength = MaximumLength;
            this.IgnoreAnythingBefore = ignoreAnythingBefore;
            this.IgnoreAnythingAfter = ignoreAnythingAfter;
           
            // Multi-line mode keeps lines unwrapped with a horizontal scroll bar, lets Return
            // insert line breaks and uses a fixed-width font.
            if(allowMultiLine)
            {
                this.TextWrapping = System.Windows.TextWrapping.NoWrap;
                this.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
                this.AcceptsReturn = true;
                this.SpellCheck.IsEnabled = true;
                this.FontFamily = new FontFamily("Courier New");
            }

            MultiBinding b = new MultiBinding
            {
                Converter = this,
                UpdateSourceTrigger = updateSourceTrigger,
                Mode = BindingMode.TwoWay
            };

            foreach (var r in regs)
            {
                b.Bindings.Add(new Binding
                {
                    Source = r,
                    Mode = BindingMode.TwoWay,
                    Path = new PropertyPath(Utils.ValuePath),
                    NotifyOnTargetUpdated = true
                });
            }

            bindExpression = SetBinding(TextProperty, b);

            // A failed first update from the registers is raised as PnPALException during
            // construction.
            if (bindExpression.Status == BindingStatus.UpdateTargetError)
            {
                throw new PnPALException();
            }
        }

        public BindStringTextBox(IEnumerable<RegisterBase> regs, int MaximumLength, UpdateSourceTrigger updateSourceTrigger, bool ignoreWhiteSpaces)
        {
            this.IgnoreWhiteSpaces = ignoreWhiteSpaces;
            this.Regs = regs;
            MaxLength = MaximumLength;

            MultiBinding b = new MultiBinding
            {
                Converter = this,
                UpdateSourceTrigger = updateSourceTrigger,
                Mode = BindingMode.TwoWay
            };

            foreach (var r in regs)
            {
                b.Bindings.Add(new Binding
                {
                    Source = r,
                    Mode = BindingMode.TwoWay,
                    Path = new PropertyPath(Utils.ValuePath),
                    NotifyOnTargetUpdated = true
                });
            }

            bindExpression = SetBinding(TextProperty, b);

            if (bindExpression.Status == BindingStatus.UpdateTargetError)
            {
                throw new PnPALException();
            }
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            int count = values.Count();
            string val = "";

            for (int i = 0; i < count; i++)
            {
                // Each register contributes one decoded piece, appended in binding order, which is
                // the order of regs.
                val += DataConversionHub.HexToStringWithNullCharacter((int?)values[i], 2);
            }

            // Everything from the first null character on is dropped, so the padding written by
            // ConvertBack never shows.
            int nullCharPos = val.IndexOf('\0');

            if (nullCharPos != -1)
            {
                val = val.Substring(0, nullCharPos);
            }

            if(IgnoreWhiteSpaces)
            {
                val = val.Replace(" ", "");

            }

            return val;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            var count = Regs.Count();
            object[] retVal = new object[count];
            // Each register gets MaxLength / count characters rounded to the nearest whole number,
            // e.g. MaxLength 10 and 4 registers give 3 characters each, 12 in all; only the first
            // count * textLength characters are ever written.
            int textLength = (int)((double)MaxLength / (double)count + 0.5);

            if (IgnoreWhiteSpaces)
            {
                value = ((string)value).Replace(" ", "");
            }

            // Padding with null characters makes every chunk exist even for short or empty text,
            // and Convert stops at the first of them when reading back.
            var val = ((string)value).PadRight(count * textLength, '\0');


            if(!string.IsNullOrEmpty(IgnoreAnythingBefore))
            {
                if (val.IndexOf(IgnoreAnythingBefore) != -1)
                {
                    // The marker itself is kept; e.g. with marker "AB", "xxABC" becomes "ABC"
                    // followed by padding.
                    val = val.Substring(val.IndexOf(IgnoreAnythingBefore)).PadRight(count * textLength, '\0');
                }
            }

            if (!string.IsNullOrEmpty(IgnoreAnythingAfter))
            {
                if (val.IndexOf(IgnoreAnythingAfter) != -1)
                {
                    // Only the first occurrence counts, and the marker is kept: the loop below
                    // puts a null character at every position after it.
                    int end = val.IndexOf(IgnoreAnythingAfter);

                    int start = end + IgnoreAnythingAfter.Length;

                    //substitute with null char
                    for(int i = start; i< val.Count() ; i++)
                    {
                        val = val.ReplaceAt(i, "\0");
                    }
                 
                    // The result is padded to the full length again and copied into a fresh array
                    // before becoming the new text.
                    char[] text = val.PadRight(count * textLength, '\0').ToCharArray();

                    val.CopyTo(0, text, 0, val.Count());

                    val = new string(text);
                }
            }

            for (int i = 0; i < count; i++)
            {
                // Chunk i fills register i, and only the first element of StringToHex's result is
                // used.
                retVal[i] = DataConversionHub.StringToHex(val.Substring(textLength * i, textLength), 2)[0];
            }



            return retVal;
        }
    }
}
