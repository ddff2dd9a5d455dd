/*
 * Shows boolean registers as a list of check boxes, one per entry in Bindings, using a
 * BindCheckListBox with explicit source updates. BuildControl must run before the other overrides
 * because they all read Control. During the build, a register named by DynamicRegister can cap how
 * many boxes are kept. Toggling a box raises ParameterChanged with the register name and the new
 * state, then ParameterValueChanged. Edits reach the meter only when CommitRegister pushes each
 * box's binding to its source.
 */
using PnPAL;
using PnPAL.Register;
using DorroVik.Controls;
using DorroVik.Param;
using DorroVik.StatusServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Serialization;

namespace DorroVik.Param.Controls
{
    public class ParamCheckListBox : ParamControl, Parametrizacao.INotifyParameterChanged
    {
        [XmlIgnore]
        public override System.Windows.Controls.Control Control { get; set; }
        public override event EventHandler ParameterValueChanged;
        

        [XmlArrayItem("Binding")]
        public List<MemoryValuePair> Bindings { get; set; }

        public string DynamicRegister { get; set; }
        /// <summary>
        /// Appends every binding register to the base list so that each check box's register gets
        /// read. Duplicates are kept.
        /// </summary>
        public override List<string> EquipmentRegisters(Core.Meter e)
        {
            var ret = base.EquipmentRegisters(e);
            ret.AddRange(Bindings.Select(x => x.BindingRegister));
            return ret;
        }
        public override void BuildControl(Core.Meter e)
        {
            var control = new BindCheckListBox( e, Bindings, UpdateSourceTrigger.Explicit);
            control.Width = 320;

            Control = control;
            ValidateMaxItems(e);
            
            
            // Height is set after trimming, so removed boxes take no space. For example, 4
            // remaining boxes give a height of 80.
            control.Height = 20 * (Control as ListBox).Items.Count;

            // Handlers are attached after trimming, so only the boxes that remain raise events.
            foreach(CheckBox item in (Control as BindCheckListBox).Items)
            {
                item.Checked += new RoutedEventHandler(item_Checked_Unchecked);
                item.Unchecked += new RoutedEventHandler(item_Checked_Unchecked);
            }

        }

        /// <summary>
        /// Uses the value of the DynamicRegister register as the item limit and removes every box
        /// at that index or above. For example, with 6 boxes and a value of 4, the boxes at indexes
        /// 4 and 5 are removed. Fewer boxes than the limit only posts an error status, and nothing
        /// happens when DynamicRegister is null or empty.
        /// </summary>
        private void ValidateMaxItems(Core.Meter e)
        {
            ListBox listbox = Control as ListBox;

            if (!String.IsNullOrEmpty(this.DynamicRegister))
            {

                var max = e.Registers[DynamicRegister].Value.Value;
                var curr = (Control as ListBox).Items.Count;
                // Boxes are collected first and removed after the loop, because removing while
                // indexing would shift the later items.
                List<CheckBox> ItemsToRemove = new List<CheckBox>();

                if (curr < max)
                    StatusHandler.Default.Status = new ErrorStatus
                    {
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.WriteToEquip, ErrorCodes.Error.ErroModbus, ErrorStatus.ErrorSeverity.Expected),
                        Title = (LocalizedString)"EXCEPTION_OverRelayCounter",
                        Description = (LocalizedString)"EXCEPTION_OverRelayCounter"
                    };

                for (var i = 0; i < curr; i++)
                {
                    if (i >= max)
                    {
                        ItemsToRemove.Add((CheckBox)listbox.Items[i]);
                    }

                }

                foreach (CheckBox removed in ItemsToRemove)
                {
                    listbox.Items.Remove(removed);
                }
                
            }
            
        }
        
        private void item_Checked_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.ParameterChanged != null)
            {
                bool Checked = (sender as CheckBox).IsChecked.Value;
                Parametrizacao.ParameterChangedEventArgs evt = new Parametrizacao.ParameterChangedEventArgs();
                evt.NewValue = Checked;
                // The register name comes from the first binding whose LocalizedName matches the
                // box's Content.
                evt.ParameterName = this.Bindings.Where(x => x.LocalizedName == (sender as CheckBox).Content).FirstOrDefault().BindingRegister;

                ParameterChanged.Invoke(sender, evt);
            }

            // This event is raised on every toggle, whether or not ParameterChanged has
            // subscribers.
            ParameterValueChanged?.Invoke(sender, e);
        }
        /// <summary>
        /// Rereads each box's IsChecked value from its bound source.
        /// </summary>
        public override void UpdateTarget()
        {

            foreach (CheckBox item in (Control as ListBox).Items)
            {
                item.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateTarget();
            }
        }
        /// <summary>
        /// Invalidates the register behind each box, taken from the binding's Source. Boxes whose
        /// binding is not a plain Binding are skipped.
        /// </summary>
        public override void InvalidateTarget()
        {
            foreach (CheckBox item in (Control as ListBox).Items)
            {
                var binding = item.GetBindingExpression(CheckBox.IsCheckedProperty).ParentBindingBase;

                if(binding is Binding)
                    ((binding as Binding).Source as RegisterBase).Invalidate();
            }
        }
        /// <summary>
        /// The bindings use explicit UpdateSourceTrigger, so box states stay in the control until
        /// this call writes each one to its register.
        /// </summary>
        public override void CommitRegister()
        {
            foreach (CheckBox item in (Control as ListBox).Items)
            {
                item.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateSource();
            }
        }
        public event Parametrizacao.ParameterChangedEventHandler ParameterChanged;

        /// <summary>
        /// One XML Binding entry: the label shown on a box and the register that box is bound to.
        /// </summary>
        public class MemoryValuePair
        {
            public LocalizedString LocalizedName { get; set; }
            public string BindingRegister { get; set; }

        }

    }
}
