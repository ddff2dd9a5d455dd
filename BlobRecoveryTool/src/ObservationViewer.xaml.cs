/*
 * Displays one observation for selection: a quantity selector built from its headers and two date
 * pickers that bound a record range. Binding Observation rebuilds the selector, sets the timestamp
 * texts and picker values, and hooks every quantity's state change. Picker changes turn times into
 * record indices through the observation's FetchDateTimeIndex delegate. UpdateDateTimeHoldings
 * then derives the register count and byte size and reports them through UpdateAreaSizeHandler.
 * Sizes are always selected quantities times four bytes times registers, and the property setters
 * raise PropertyChanged for the bound UI.
 */
using DorroVik;
using DorroVik.Param;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BlobRecoveryTool
{
	public partial class ObservationViewer : Grid, INotifyPropertyChanged
	{
		public ObservationViewer()
		{
			InitializeComponent();
			startPicker.FormatString = Utils.StringLocalizavel("yyyy/MM/dd HH:mm:ss");
			endPicker.FormatString = Utils.StringLocalizavel("yyyy/MM/dd HH:mm:ss");
		}

		public static readonly DependencyProperty ObservationProperty =
			DependencyProperty.Register(
				"Observation",
				typeof(ObservationSelector),
				typeof(ObservationViewer),
				new PropertyMetadata(
					null,
					new PropertyChangedCallback(OnObservationValueChanged)));

		public ObservationSelector Observation
		{
			get { return (ObservationSelector)GetValue(ObservationProperty); }
			set { SetValue(ObservationProperty, value); }
		}

		/// <summary>
		/// Runs on each new Observation value: it links the selector back to this viewer, discards
		/// the previous quantity selector and builds a fresh one, so the handlers below attach only
		/// to the new items.
		/// </summary>
		private static void OnObservationValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ObservationViewer obsViewer = d as ObservationViewer;
			var newVal = e.NewValue as ObservationSelector;
			newVal.Viewer = obsViewer;

			obsViewer.selectorHost.Children.Clear();
			obsViewer.quantitySelector = new PrefixQuantitySelectorView();

			// The observation type picks the criterion: SD maps to VariavelSimples, SE to
			// VariavelSimplesEspecial, and any other type to None.
			Criterion critType = newVal.ObservationInformation.ObservationType == DorroVik.Data.ObservationType.ObservationSD ?
				Criterion.VariavelSimples :
				newVal.ObservationInformation.ObservationType == DorroVik.Data.ObservationType.ObservationSE ?
					Criterion.VariavelSimplesEspecial :
					Criterion.None;

			obsViewer.quantitySelector.Initialize(newVal.Headers, critType, QuantityUnitDisplayMode.None);
			obsViewer.selectorHost.Children.Add(obsViewer.quantitySelector);

			obsViewer.MinimumTimestamp = newVal.MinimumTimestamp.ToString();
			obsViewer.MaximumTimestamp = newVal.MaximumTimestamp.ToString();
			
			obsViewer.MinimumDateTimeSelection = newVal.MinimumTimestamp;
			obsViewer.MaximumDateTimeSelection = newVal.MaximumTimestamp;

			// This local function captures obsViewer and newVal and reads RegisterCount when the
			// event fires, so it uses the range current at that moment; 3 quantities over 10
			// registers report 120 bytes.
			void StateChangedHandler(object sender, StateChangedEventArgs args)
			{
				obsViewer.CurrentSize =
					obsViewer.quantitySelector.SelectedQuantities
						* obsViewer.RegisterCount * sizeof(int);
				newVal.UpdateAreaSizeHandler(newVal, obsViewer.CurrentSize);
			}

			obsViewer.quantitySelector.Groups.ForEach(_ => _.Quantities.ForEach(qtdItem =>
			{
				qtdItem.StateChanged += StateChangedHandler;
			}));

			// The upper bound counts every quantity, not only the selected ones, across
			// MaxRegisters, which the picker handlers refresh from TotalRecords.
			obsViewer.MaxSize = obsViewer.MaxRegisters * obsViewer.quantitySelector.TotalQuantities * sizeof(int);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string MinimumTimestamp
		{
			get { return minimumTimestamp; }
			set
			{
				minimumTimestamp = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MinimumTimestamp)));
			}
		}

		public string MaximumTimestamp
		{
			get { return maximumTimestamp; }
			set
			{
				maximumTimestamp = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MaximumTimestamp)));
			}
		}

		private DateTime minimumDateTimeSelection;
		public DateTime MinimumDateTimeSelection
		{
			get { return minimumDateTimeSelection; }
			set
			{
				minimumDateTimeSelection = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MinimumDateTimeSelection)));
			}
		}

		private DateTime maximumDateTimeSelection;
		public DateTime MaximumDateTimeSelection
		{
			get { return maximumDateTimeSelection; }
			set
			{
				maximumDateTimeSelection = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MaximumDateTimeSelection)));
			}
		}

		private int minimumDateTimeIndex;
		public int MinimumDateTimeIndex => minimumDateTimeIndex;

		private int maximumDateTimeIndex;
		public int MaximumDateTimeIndex => maximumDateTimeIndex;

		private int registerCount;
		public int RegisterCount
		{
			get { return registerCount; }
			set
			{
				registerCount = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RegisterCount)));
			}
		}

		private int maxSize;
		public int MaxSize
		{
			get { return maxSize; }
			set
			{
				if (value != maxSize)
				{
					maxSize = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MaxSize)));
				}
			}
		}

		private int maxRegisters;
		public int MaxRegisters
		{
			get { return maxRegisters; }
			set
			{
				if (value != maxRegisters)
				{
					maxRegisters = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MaxRegisters)));
				}
			}
		}

		private int currentSize;
		public int CurrentSize
		{
			get { return currentSize; }
			set
			{
				if (value != currentSize)
				{
					currentSize = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentSize)));
				}
			}
		}

		internal PrefixQuantitySelectorView quantitySelector;
		private string minimumTimestamp;
		private string maximumTimestamp;

		/// <summary>
		/// Stores both indices, then derives RegisterCount: -1 on either side or an inverted range
		/// gives 0, and equal indices give 1.
		/// </summary>
		private void UpdateDateTimeHoldings(int mindtIdx, int maxdtIdx)
		{
			minimumDateTimeIndex = mindtIdx;
			maximumDateTimeIndex = maxdtIdx;

			if(mindtIdx == -1 || maxdtIdx == -1)
			{
				RegisterCount = 0;
			}
			else if(mindtIdx > maxdtIdx)
			{
				RegisterCount = 0;
			}
			else if(mindtIdx == maxdtIdx)
			{
				RegisterCount = 1;
			}
			else
			{
				// Only a proper range is clamped into 0..MaxRegisters-1; with MaxRegisters 100,
				// indices -3 and 120 become 0 and 99, which gives 100 registers.
				if (mindtIdx < 0) mindtIdx = 0;
				minimumDateTimeIndex = mindtIdx;

				if (maxdtIdx >= MaxRegisters) maxdtIdx = MaxRegisters - 1;
				maximumDateTimeIndex = maxdtIdx;

				RegisterCount = maxdtIdx - mindtIdx + 1;
			}

			// For example, 2 selected quantities over indices 5..9 give 2 * 4 * 5 = 40 bytes,
			// which are pushed to the observation's size handler.
			CurrentSize = quantitySelector.SelectedQuantities * sizeof(int) * RegisterCount;
			Observation.UpdateAreaSizeHandler(Observation, CurrentSize);
		}
		
		private void DtMin_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (Observation == null)
				return;

			// MaxRegisters is refreshed before clamping; the new minimum is paired with the stored
			// maximum index, and true marks the lower bound.
			MaxRegisters = (int)Observation.ObservationInformation.TotalRecords;

			int mindtIdx = Observation.FetchDateTimeIndex(Observation, (DateTime)e.NewValue, true);

			UpdateDateTimeHoldings(mindtIdx, MaximumDateTimeIndex);
		}

		void ReactToEnableChanged(object sender, DependencyPropertyChangedEventArgs args)
		{
			// Only an explicit false zeroes the size and reports 0; any other value recomputes the
			// size from the current selection and range, provided the selector and the observation
			// exist.
			if(args.NewValue as bool? == false)
			{
				CurrentSize = 0;
				if (Observation != null)
				{
					Observation.UpdateAreaSizeHandler(Observation, 0);
				}
				return;
			}

			if (quantitySelector != null)
			{
				if (Observation != null)
				{
					CurrentSize =
						quantitySelector.SelectedQuantities
							* sizeof(int) * RegisterCount;
					Observation.UpdateAreaSizeHandler(Observation, CurrentSize);
				}
			}
		}

		private void DtMax_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (Observation == null)
				return;

			MaxRegisters = (int)Observation.ObservationInformation.TotalRecords;

			// false asks for the upper-bound index, and the stored minimum index is kept.
			int maxIndex = Observation.FetchDateTimeIndex(Observation, (DateTime)e.NewValue, false);

			UpdateDateTimeHoldings(MinimumDateTimeIndex, maxIndex);
		}
	}
}
