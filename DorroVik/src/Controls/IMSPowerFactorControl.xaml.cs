namespace DorroVik.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>Interaction logic for IMSPowerFactorControl.xaml.</summary>
    public partial class IMSPowerFactorControl : UserControl
    {
        /// <summary>The upper value property.</summary>
        public static readonly DependencyProperty UpperValueProperty =
            DependencyProperty.Register("UpperValue", typeof(int), typeof(IMSPowerFactorControl), new PropertyMetadata(2000));

        /// <summary>The lower value property.</summary>
        public static readonly DependencyProperty LowerValueProperty =
            DependencyProperty.Register("LowerValue", typeof(int), typeof(IMSPowerFactorControl), new PropertyMetadata(0));

        /// <summary>
        /// Last value seen from each thumb. Both start at the slider bounds.
        /// </summary>
        private double prevLower;
        private double prevUpper;

        /// <summary>Initializes a new instance of the <see cref="IMSPowerFactorControl" /> class.</summary>
        public IMSPowerFactorControl()
            : this(true)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="IMSPowerFactorControl" /> class.</summary>
        /// <param name="allowResistive">The allow resistive.</param>
        public IMSPowerFactorControl(bool allowResistive)
        {
            // The slider exists only after InitializeComponent, so this must come first.
            this.InitializeComponent();
            this.prevLower = this.slider.Minimum;
            this.prevUpper = this.slider.Maximum;
            if (allowResistive == false)
            {
                this.slider.LowerSlider.ValueChanged += this.LowerSlider_ValueChanged;
                this.slider.UpperSlider.ValueChanged += this.UpperSlider_ValueChanged;
            }

            // These bindings copy the slider's values into this control. Calling SetValue on
            // LowerValue or UpperValue directly replaces the binding, so move the slider instead.
            BindingOperations.SetBinding(this, LowerValueProperty, new Binding { Source = this.slider, Path = new PropertyPath("LowerValue") });
            BindingOperations.SetBinding(this, UpperValueProperty, new Binding { Source = this.slider, Path = new PropertyPath("UpperValue") });
        }

        /// <summary>The value changed.</summary>
        public event EventHandler ValueChanged;

        /// <summary>Gets or sets the upper value.</summary>
        public int UpperValue
        {
            get { return (int)this.GetValue(UpperValueProperty); }
            set { this.SetValue(UpperValueProperty, value); }
        }

        /// <summary>Gets or sets the lower value.</summary>
        public int LowerValue
        {
            get { return (int)this.GetValue(LowerValueProperty); }
            set { this.SetValue(LowerValueProperty, value); }
        }

        /// <summary>The upper slider_ value changed.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void UpperSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The sender passed on is the inner thumb slider, not this control, and the arguments
            // carry double values.
            this.prevUpper = this.slider.UpperSlider.Value;
            if (this.ValueChanged != null)
            {
                this.ValueChanged(sender, e);
            }
        }

        /// <summary>The lower slider_ value changed.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void LowerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.prevLower = this.slider.LowerSlider.Value;
            if (this.ValueChanged != null)
            {
                this.ValueChanged(sender, e);
            }
        }
    }
}
