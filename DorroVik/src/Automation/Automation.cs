/*
 * Holds the automation setup deserialized from XML: a list of outputs, a list of category editors,
 * and the meter they act on. The meter is not serialized, so it is assigned in code.
 * LoadInitialInfo must run after Equipment is set. It links each category to its editor, picks
 * each output's selected category from a meter register, and loads each category's elements.
 * LoadResetList and LoadMonitoredPoints then filter the editors, and for monitoring also the
 * outputs, into lists for the pane.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using DorroVik.Instantanea;
using DorroVik.Core;
using DorroVik.StatusServices;
using DorroVik.DefEquipamentos;
using System.Windows.Controls;
using System.ComponentModel;

namespace DorroVik.Automation
{
    [XmlRoot("Automation")]
    public class Automation
    {
        [XmlIgnore]
        public Meter Equipment { get; set; }

        [XmlElement("Output")]
        public List<Output> Outputs { get; set; }

        public List<CategoryEditor> CategoryEditors { get; set; }

        /// <summary>
        /// Reads meter registers, so Equipment must be assigned first. A category whose
        /// CategoryType matches no editor gets a null editor.
        /// </summary>
        public void LoadInitialInfo()
        {
            foreach(CategoryEditor c in this.CategoryEditors)
            {
                c._equipment = this.Equipment;
            }

            foreach(Output output in this.Outputs)
            {
                output._equipment = this.Equipment;
                foreach(Category category in output.Categories)
                {
                    category.CategoryEditor = (from x in CategoryEditors where x.CategoryType == category.CategoryType select x).FirstOrDefault();

                }
                // The register is invalidated, read, cast to int and matched against
                // CategoryValue. First throws when no category matches, and the constructor of
                // AutomationPane catches that.
                if (!string.IsNullOrEmpty(output.CategoryBindingName))
                {
                    this.Equipment.Registers[output.CategoryBindingName].Invalidate();
                    output.SelectedCategory = (from x in output.Categories where x.CategoryValue == (int)this.Equipment.Registers[output.CategoryBindingName] select x).First();
                }
                // Runs after the register-based choice, so FixFirstCategory overrides it.
                if (output.FixFirstCategory)
                {
                    output.SelectedCategory = output.Categories.First();
                }
                foreach (Category category in output.Categories)
                {
                   CategoryEditor editor = (from x in CategoryEditors where x.CategoryType == category.CategoryType select x).FirstOrDefault();
                   category.Elements = category.LoadElementsAssignedToOutput(this.Equipment, output, editor);
                   category.Output = output;
                }
            }

        }

        /// <summary>
        /// Create a list with all CategoryEditors that can be cleanned
        /// </summary>
        /// <returns></returns>
        public List<CategoryEditor> LoadResetList()
        {
            List<CategoryEditor> items = new List<CategoryEditor>();

            foreach(CategoryEditor categoryEditor in CategoryEditors)
            {
                // An editor qualifies only if its element has both an asynchronous reset and a
                // reset icon; an empty or null value in either one excludes it.
                if(!String.IsNullOrEmpty(categoryEditor.Element.AsynchronousReset) && !String.IsNullOrEmpty(categoryEditor.Element.ResetIcon))
                {
                    items.Add(categoryEditor);
                }
            }

            return items;
        }

        internal List<CategoryEditor> LoadMonitoredPoints()
        {
            List<CategoryEditor> items = new List<CategoryEditor>();

            foreach (CategoryEditor categoryEditor in CategoryEditors)
            {
                if(categoryEditor.Element.IsMonitorable && categoryEditor.Element.MonitorableQuantities != null)
                {
                    items.Add(categoryEditor);
                }
            }

            foreach(Output o in this.Outputs)
            {
                if (o.IsMonitorable && o.MonitorableQuantities != null)
                {
                    Element e = o.GetElement();
                    // Wraps the output's element in a new editor. NumberOfElements counts outputs
                    // of the same runtime type, so two monitorable outputs of one type each add
                    // their own entry with a count of 2.
                    items.Add(new CategoryEditor() { Element = e, LocalizedCategoryName = e.LocalizableTitle, NumberOfElements = (from x in this.Outputs where x.GetType().Equals(o.GetType()) select x).Count() });
                }
            }
            return items;
        }
    }
}
