/*
 * The body of a message window with no buttons. Its KeyPressed stays null, so MessageWindow
 * attaches no key handling for it.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorroVik.Controls
{
    /// <summary>
    /// Interaction logic for MessageLoading.xaml
    /// </summary>
    public partial class MessageLoading : Grid, IMessageControl
    {
        public MessageWindowResult Result { get; set; }
        public EventHandler FinalizeWindow { get; set; }
        public KeyEventHandler KeyPressed { get; set; }
        public MessageLoading()
        {
            InitializeComponent();
            // Preset so the result reads OK unless whoever closes the window overwrites it.
            Result = MessageWindowResult.OK;
        }

    }
}
