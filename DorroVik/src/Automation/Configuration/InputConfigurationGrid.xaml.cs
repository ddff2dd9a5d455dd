/*
 * Edits one meter input: edge detection mode, show mode, scale factor and a text name. These map
 * to one register each for the first three, plus a run of name registers. The name is split into
 * chunks of InputNameCharactersPerRegister characters, one chunk per register, and the chunk count
 * is InputNameMaxCharacters divided by that size using integer division. Read loads every register
 * at once and rebuilds the properties, Validate checks the scale factor, and Submit writes them
 * back in the order set by InitializeRegisters.
 */
using PnPAL;
using PnPAL.Register;
using DorroVik.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Controls;

namespace DorroVik.Automation.Configuration
{
    /// <summary>
    /// Interaction logic for InputConfigurationGrid.xaml
    /// </summary>
    public partial class InputConfigurationGrid : Grid, IElementEdition, INotifyPropertyChanged
    {
        private Meter _equipment;
        private InputElement _inputElement;
        private List<RegisterBase> _regList;

        private int _EdgeDetectionMode;
        public int EdgeDetectionMode
        {
            get { return _EdgeDetectionMode; }
            set
            {
                if (value != _EdgeDetectionMode)
                {
                    _EdgeDetectionMode = value;
                    NotifyPropertyChanged("EdgeDetectionMode");
                }
            }
        }

        private double _InputScaleFactor;
        public double InputScaleFactor
        {
            get { return _InputScaleFactor; }
            set
            {
                if (value != _InputScaleFactor)
                {
                    _InputScaleFactor = value;
                    NotifyPropertyChanged("InputScaleFactor");
                }
            }
        }

        private int _ShowMode;
        public int ShowMode
        {
            get { return _ShowMode; }
            set
            {
                if (value != _ShowMode)
                {
                    _ShowMode = value;
                    NotifyPropertyChanged("ShowMode");
                }
            }
        }

        private string _InputName;
        public string InputName
        {
            get { return _InputName; }
            set
            {
                if (value != _InputName)
                {
                    _InputName = value;
                    NotifyPropertyChanged("InputName");
                }
            }
        }

        /// <summary>
        /// Copied from the element in the constructor. It sizes the byte buffer in Submit and sets
        /// the number of name registers.
        /// </summary>
        public int InputNameMaxCharacters { get; set; }

        public InputConfigurationGrid(Meter eq, InputElement e)
        {
            InputNameMaxCharacters = e.InputNameMaxCharacters;
            _inputElement = e;
            _equipment = eq;
            InitializeComponent();
        }

        /// <summary>
        /// Accepts scale factors from 0.001 to 1000, both ends included, and returns -1 outside
        /// that range.
        /// </summary>
        public int Validate()
        {
            if ((InputScaleFactor < 0.001) || (InputScaleFactor > (double)1000))
                return -1;
            return 0;
        }

        public string LocalizedErrorMessage(int errorCode)
        {
            if (errorCode == -1)
                return "AUTOMATION_InputInvalidScaleFactor";
            return string.Empty;
        }

        /// <summary>
        /// Expects InputName to be non-null and no longer than InputNameMaxCharacters, because its
        /// characters are copied into a buffer of that size.
        /// </summary>
        public void Submit()
        {
            if (_regList == null)
                _regList = InitializeRegisters();
            _regList.ForEach((RegisterBase x) => { x.Invalidate(); });

            // The scale factor is narrowed to float before it is converted for its register.
            List<object> tmpRegList = new List<object> { EdgeDetectionMode, ShowMode, DataConversionHub.FloatToHex((float)InputScaleFactor) };
            // The buffer starts zero-filled, so any part of it past the name stays 0 bytes when
            // sent.
            byte[] source = new byte[InputNameMaxCharacters];
            byte[] bytes = Encoding.Default.GetBytes(InputName);
            for (int i = 0; i < InputName.Length; i++)
                source[i] = bytes[i];

            // With 16 maximum characters and 4 per register, the loop runs 4 times and chunk i
            // covers bytes 4i to 4i+3. "ABCDE" is sent as "ABCD" followed by "E" and three zero
            // bytes. Only element [0] of each StringToHex result is added.
            for (int i = 0; i < InputNameMaxCharacters / _inputElement.InputNameCharactersPerRegister; i++)
            {
                tmpRegList.Add(DataConversionHub.StringToHex(
                    Encoding.Default.GetString(Utils.SubArray(source, _inputElement.InputNameCharactersPerRegister * i, _inputElement.InputNameCharactersPerRegister)),
                    _inputElement.InputNameCharactersPerRegister)[0]);
            }

            _equipment.Protocol.WriteRegisters(_regList, tmpRegList, false);
        }

        public void Read()
        {
            if (_regList == null)
                _regList = InitializeRegisters();
            _regList.ForEach((RegisterBase x) => { x.Invalidate(); });

            _equipment.Protocol.LoadRegisters(_regList);
            EdgeDetectionMode = (int)_equipment.Registers[string.Format(_inputElement.InputEdgeDetectionRegister, _inputElement.ElementIndex)];
            ShowMode = (int)_equipment.Registers[string.Format(_inputElement.InputShowModeRegister, _inputElement.ElementIndex)];
            InputScaleFactor = (float)_equipment.Registers[string.Format(_inputElement.InputScaleFactorRegister, _inputElement.ElementIndex)];
            // The name template takes two placeholders: {0} for ElementIndex and {1} for the chunk
            // number. Chunks are decoded in order and joined with no separator.
            InputName = string.Join("", Enumerable.Range(0, InputNameMaxCharacters / _inputElement.InputNameCharactersPerRegister)
                .Select(x => DataConversionHub.HexToString((int)_equipment.Registers[string.Format(_inputElement.InputNameRegister, _inputElement.ElementIndex, x)],
                    _inputElement.InputNameCharactersPerRegister)));
        }

        /// <summary>
        /// The order is edge detection, show mode, scale factor, then name chunks 0 upward.
        /// Submit's value list follows this same order.
        /// </summary>
        private List<RegisterBase> InitializeRegisters()
        {
            List<RegisterBase> tmpRegList = new List<RegisterBase>();
            tmpRegList.Add(_equipment.Registers[string.Format(_inputElement.InputEdgeDetectionRegister, _inputElement.ElementIndex)]);
            tmpRegList.Add(_equipment.Registers[string.Format(_inputElement.InputShowModeRegister, _inputElement.ElementIndex)]);
            tmpRegList.Add(_equipment.Registers[string.Format(_inputElement.InputScaleFactorRegister, _inputElement.ElementIndex)]);
            for (int i = 0; i < InputNameMaxCharacters / _inputElement.InputNameCharactersPerRegister; i++)
                tmpRegList.Add(_equipment.Registers[string.Format(_inputElement.InputNameRegister, _inputElement.ElementIndex, i)]);
            return tmpRegList;
        }

        #region INPC
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string name)
        {
            var ev = PropertyChanged;
            if (ev != null)
                ev(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
