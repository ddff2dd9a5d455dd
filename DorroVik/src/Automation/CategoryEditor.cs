/*
 * Models the automation categories that can drive a meter's outputs, and the editor that holds the
 * element template for a category. Each concrete Category reports its CategoryType and works out
 * which of the editor's elements currently target a given output. Alarm, event and consumption
 * categories read one register per element and test the output's bit, presets map the output index
 * straight to an element, and manual categories return no list. CategoryEditor lazily expands its
 * template Element into NumberOfElements indexed instances and caches them, so every lookup
 * returns those same objects. Runtime links such as the editor, elements and output are excluded
 * from XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Fluent;
using System.Xml.Serialization;
using System.ComponentModel;
using DorroVik.Controls;
using DorroVik.StatusServices;
using DorroVik.Core;
using DorroVik.Tools;
using System.Reflection;
using System.Collections.ObjectModel;

namespace DorroVik.Automation
{
    /// <summary>
    /// XmlInclude lists the concrete subclasses so that XmlSerializer can write and read a
    /// Category-typed value as any of them. A new subclass needs an entry here.
    /// </summary>
    [XmlInclude(typeof(AlarmCategory)), 
        XmlInclude(typeof(ManualCategory)), 
        XmlInclude(typeof(PresetCategory)),
        XmlInclude(typeof(EventCategory)), 
        XmlInclude(typeof(ConsumptionAlarmCategory))]
    public abstract class Category
    {
        [XmlIgnore]
        public abstract CategoryType CategoryType { get; }
        
        /// <summary>
        /// Returns the elements from catEditor.Elements that are assigned to the output. The
        /// bit-mask categories read the meter live to decide this.
        /// </summary>
        public abstract ObservableCollection<Element> LoadElementsAssignedToOutput(Meter eq, Output output, CategoryEditor catEditor);

        [Obfuscation(Feature = "renaming")]
        public string LocalizedName { get; set; }
        [Obfuscation(Feature = "renaming"), XmlIgnore]
        public String Name { get { return Utils.StringLocalizavel(LocalizedName); } }

        public int CategoryValue { get; set; }
        
        public Boolean CanAddNewElements { get; set; }

        [Obfuscation(Feature = "renaming"), XmlIgnore]
        public CategoryEditor CategoryEditor { get; set; }

        [XmlIgnore]
        public virtual Grid CategoryGrid
        {
            // Builds a new grid on every read, so each access yields a separate control bound to
            // this category.
            get { return new CategoryGrid(this); }
        }

        [XmlIgnore]
        public ObservableCollection<Element> Elements { get; set; }

        [XmlIgnore]
        public Output Output { get; set; }
    }



    public class AlarmCategory : Category
    {
        public override ObservableCollection<Element> LoadElementsAssignedToOutput(Meter eq, Output output, CategoryEditor catEditor)
        {
            ObservableCollection<Element> _elements = new ObservableCollection<Element>();
            
            // For each index j, the template's pattern is formatted with j, the register is
            // invalidated and then read as an int mask. Example: OutputBitAsTarget 3 gives the
            // mask 8, so a register value of 12 selects element j and a value of 4 does not.
            for (int j = 0; j < catEditor.NumberOfElements; j++)
            {
                // The as-cast needs the editor's template to be an AlarmElement. Otherwise the
                // member access on null throws.
                String register = String.Format((catEditor.Element as AlarmElement).AlarmTriggerTarget, j);
                eq.Registers[register].Invalidate();

                if (((int)eq.Registers[register] & (1 << output.OutputBitAsTarget)) != 0)
                {
                    // ElementAt(j) relies on catEditor.Elements holding NumberOfElements entries
                    // in index order, which is how CategoryEditor.Elements builds them.
                    _elements.Add(catEditor.Elements.ElementAt(j));
                }
            }

            return _elements;
        }

        public override CategoryType CategoryType
        {
            get { return CategoryType.Alarm; }
        }
    }

    public class EventCategory : Category
    {

        public override ObservableCollection<Element> LoadElementsAssignedToOutput(Meter eq, Output output, CategoryEditor catEditor)
        {
            ObservableCollection<Element> _elements = new ObservableCollection<Element>();

            for (int j = 0; j < catEditor.NumberOfElements; j++)
            {
                // Same bit test as AlarmCategory, but using the pattern from the EventElement
                // template.
                String register = String.Format((catEditor.Element as EventElement).EventTargetsRegister, j);
                eq.Registers[register].Invalidate();

                if (((int)eq.Registers[register] & (1 << output.OutputBitAsTarget)) != 0)
                {
                    _elements.Add(catEditor.Elements.ElementAt(j));
                }
            }

            return _elements;
        }

        public override CategoryType CategoryType
        {
            get { return CategoryType.Event; }
        }
    }

     public class ConsumptionAlarmCategory : Category
    {
        public override CategoryType CategoryType
        {
            get { return CategoryType.Consumption; }
        }

        public override ObservableCollection<Element> LoadElementsAssignedToOutput(Meter eq, Output output, CategoryEditor catEditor)
        {
            ObservableCollection<Element> _elements = new ObservableCollection<Element>();

            for (int j = 0; j < catEditor.NumberOfElements; j++)
            {
                // Same bit test again, but using the pattern from the ConsumptionAlarmElement
                // template.
                String register = String.Format((catEditor.Element as ConsumptionAlarmElement).ConsumptionAlarmOutputTarget, j);
                eq.Registers[register].Invalidate();

                if (((int)eq.Registers[register] & (1 << output.OutputBitAsTarget)) != 0)
                {
                    _elements.Add(catEditor.Elements.ElementAt(j));
                }
            }

            return _elements;
        }
    }

    public class PresetCategory : Category
    {
        public override ObservableCollection<Element> LoadElementsAssignedToOutput(Meter eq, Output output, CategoryEditor catEditor)
        {
            // No register is read. The preset for an output is the editor element at the output's
            // own Index, so Index must be below NumberOfElements.
            return new ObservableCollection<Element>() { catEditor.Elements.ElementAt(output.Index) };
        }

        public override CategoryType CategoryType
        {
            get { return CategoryType.Preset; }
        }
    }

    public class ManualCategory : Category
    {
        public override ObservableCollection<Element> LoadElementsAssignedToOutput(Meter eq, Output output, CategoryEditor catEditor)
        {
            // Manual outputs have no element list, so callers get null rather than an empty
            // collection.
            return null;
        }

        public override Grid CategoryGrid
        {
            get
            {
                // Manual categories use their own grid type instead of the default CategoryGrid.
                return new ManualCategoryGrid(this);
            }
        }

        public override CategoryType CategoryType
        {
            get { return CategoryType.None; }
        }
    }

    public class CategoryEditor
    {
        [XmlIgnore]
        internal Meter _equipment;

        [Obfuscation(Feature = "renaming"), XmlIgnore]
        public String CategoryName { get { return Utils.StringLocalizavel(this.LocalizedCategoryName); } }

        public CategoryType CategoryType { get; set; }
        public string LocalizedCategoryName { get; set; }

        /// <summary>
        /// Number of instances the Elements getter creates from the template, indexed from 0 to
        /// NumberOfElements - 1.
        /// </summary>
        public int NumberOfElements { get; set; }
        /// <summary>
        /// Template that is serialized with the editor. GetElementInstance derives one element per
        /// index from it.
        /// </summary>
        public Element Element { get; set; }

        [XmlIgnore]
        List<Element> _elements;

        [XmlIgnore]
        public List<Element> Elements
        {
            get
            {
                // The list is built on first read and cached, so later changes to NumberOfElements
                // or Element do not rebuild it. A count of 0 gives an empty list, and a null
                // template with a positive count throws here.
                if (_elements == null)
                {
                    List<Element> elements = new List<Element>();
                    for (int i = 0; i < this.NumberOfElements; i++)
                    {
                        elements.Add(this.Element.GetElementInstance(i));
                    }
                    _elements = elements;
                }

                return _elements;
            }
        }
    }
}
