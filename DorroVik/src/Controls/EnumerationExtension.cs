/*
 * A XAML markup extension that turns an enum type into an array of value and description pairs for
 * list controls. The constructor checks the type through the EnumType setter, which accepts an
 * enum or a nullable enum. ProvideValue lists the underlying enum's values and asks GetDescription
 * for each label, which falls back to the value's name when there is no DescriptionAttribute.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;

namespace DorroVik.Controls {
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class EnumerationExtension : MarkupExtension {

        private Type _enumType;
        public EnumerationExtension(Type enumType) {
            if (enumType == null) {
                throw new ArgumentNullException("enumType");
            }
            this.EnumType = enumType;
        }

        public Type EnumType {
            get {
                return this._enumType;
            }
            private set {
                // Assigning the type that is already stored does nothing, so no check runs.
                if (this._enumType == value) {
                    return;
                }
                // A Nullable enum passes by unwrapping it before the IsEnum check, but the
                // nullable type itself is what gets stored.
                Type type = Nullable.GetUnderlyingType(value) ?? value;
                if (!type.IsEnum) {
                    throw new ArgumentException("Type must be an Enum.");
                }
                this._enumType = value;
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider) {
            var enumValues = from object enumValue in Enum.GetValues(Nullable.GetUnderlyingType(this.EnumType) ?? this.EnumType)
                             select new EnumerationMember {
                                 Value = enumValue,
                                 Description = this.GetDescription(enumValue)
                             };
            return enumValues.ToArray<EnumerationMember>();
        }

        private string GetDescription(object enumValue) {
            // Reflection finds the enum field named after the value and reads its first
            // DescriptionAttribute, ignoring inherited attributes.
            DescriptionAttribute descriptionAttribute = enumValue.GetType().GetField(enumValue.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
            return descriptionAttribute != null
                ? descriptionAttribute.Description
                : enumValue.ToString();
        }

        /// <summary>
        /// One entry for the UI: Description is the display text and Value is the boxed enum value.
        /// </summary>
        public class EnumerationMember {
            public string Description { get; set; }
            public object Value { get; set; }
        }
    }
}
