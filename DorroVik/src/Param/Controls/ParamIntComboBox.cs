using static DorroVik.Param.Parametrizacao;
using PnPAL.Register;
using DorroVik;
using DorroVik.Controls;
using DorroVik.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Xml.Serialization;

namespace DorroVik.Param.Controls
{    
    /// <summary>
    /// Drop-down bound to one register. Each list position maps to a register value taken from Map.
    /// </summary>
    public class ParamIntComboBox : ParamControl, INotifyParameterChanged
    {
        public event ParameterChangedEventHandler ParameterChanged;

        public static readonly int COMBOBOX_HEIGHT = 25;

        protected DorroVik.Core.Meter _equip;

        /// <summary>
        /// Event that is triggered whenever the ParameterValue changes.
        /// </summary>
        override public event EventHandler ParameterValueChanged;

        /// <summary>
        /// Flag that indicates whether the binding point should use the
        /// <see cref="System.Windows.Data.UpdateSourceTrigger.PropertyChanged" />
        /// behavior when true, and the 
        /// <see cref="System.Windows.Data.UpdateSourceTrigger.Explicit"/>
        /// enumeration when false.
        /// </summary>
        public bool PropertyChanged { get; set; }

        /// <summary>
        /// Maps the combobox positions and the actual values from the equipment 
        /// registers. For example, the values in the equipment register
        /// for the direction constants start at the index 4, and the positions
        /// in the combobox starts at 0 when created empty. 
        /// 
        /// Therefore, put here how to map the number in the combobox with the
        /// expected numbers in the equipment register if anything like this is
        /// required.
        /// </summary>
        public List<BoxItem> Map { get; set; }

        /// <summary>
        /// Control property of the
        /// <see cref="ParamControl"/> abstract class.
        /// </summary>
        [XmlIgnore]
        override public Control Control { get; set; }

        /// <summary>
        /// Builds an Integer ComboBox for a given equipment
        /// and saves this information to the Control parameter, 
        /// as well as other necessary parameters for the indexation.
        /// </summary>
        /// <param name="e"></param>
        override public void BuildControl(DorroVik.Core.Meter e)
        {
            // Kept for subclasses.
            _equip = e;
            BindComboBox bindingComboBox = new BindComboBox
                (e.Registers[BindingName], BindingName)
            {
                Height = COMBOBOX_HEIGHT
            };
            Control = bindingComboBox;
            
            // Map order sets list order, and position i writes Map[i].MapsTo. With MapsTo values 4
            // and 5, index 0 writes 4 and index 1 writes 5.
            int items = Map.Count;
            for (int i = 0; i < items; i++)
            {
                bindingComboBox.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = Utils.StringLocalizavel(Map[i].LocalizedLabel) });
                bindingComboBox.dictComboBox.Add(i, Map[i].MapsTo);
            }

            // When true, each selection writes the register at once; when false, nothing is
            // written until an explicit commit.
            if (PropertyChanged)
            {
                bindingComboBox.SetComboBoxBinding(UpdateSourceTrigger.PropertyChanged);
            }
            else
            {
                bindingComboBox.SetComboBoxBinding(UpdateSourceTrigger.Explicit);
            }
            bindingComboBox.Width = CONTROL_WIDTH;

            bindingComboBox.SelectionChanged += new SelectionChangedEventHandler(bcbx_SelectionChanged);
        }

        /// <summary>
        /// ParameterValueChanged is raised first. ParameterChanged then carries the mapped register
        /// value, not the list index.
        /// </summary>
        private void bcbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ParameterValueChanged?.Invoke(sender, e);
            if (this.ParameterChanged != null)
            {
                BindComboBox bcb = Control as BindComboBox;
                ParameterChangedEventArgs arg = new ParameterChangedEventArgs();
                arg.NewValue = bcb.dictComboBox[bcb.SelectedIndex];
                arg.ParameterName = this.BindingName;
                this.ParameterChanged(this, arg);
            }
        }
    }

    /// <summary>
    /// Baud-rate drop-down. When a commit changes the mapped value, it shows Message as a warning
    /// and disposes the meter.
    /// </summary>
    public class ParamBaudRate : ParamIntComboBox, INotifyParameterChanged
    {
        public String Message { get; set; }
        DorroVik.Core.Meter _meter { get; set; }
        
        override public event EventHandler ParameterValueChanged;

        /// <summary>
        /// Mapped value seen at build time or at the last changing commit; -1 before BuildControl.
        /// </summary>
        int value = -1;
        override public void BuildControl(DorroVik.Core.Meter e)
        {
            base.BuildControl(e);
            BindComboBox bindingComboBox = Control as BindComboBox;
            // Read after base.BuildControl, which fills dictComboBox and sets the binding.
            value = bindingComboBox.dictComboBox[bindingComboBox.SelectedIndex];
            // The base handler stays subscribed as well. This one raises the event with this
            // control as sender.
            bindingComboBox.SelectionChanged += new SelectionChangedEventHandler(bcbx_SelectionChanged);            
            _meter = e;
        }

        /// <summary>
        /// Commit the control source of data.
        /// </summary>
        override public void CommitRegister()
        {
            base.CommitRegister();
            BindComboBox bindingComboBox = Control as BindComboBox;
            // Compared after base.CommitRegister has written the selection.
            if (bindingComboBox.dictComboBox[bindingComboBox.SelectedIndex] != value)
            {
                System.Windows.MessageBox.Show
                    (Utils.StringLocalizavel(Message), Utils.StringLocalizavel("TEXT_Aviso"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                // Updated before disposing, so a later commit of the same value shows no warning.
                value = bindingComboBox.dictComboBox[bindingComboBox.SelectedIndex];
                _meter.Dispose();
            }
        }

        private void bcbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ParameterValueChanged?.Invoke(this, new EventArgs());
        }
    }
}
