/*
 * Dockable pane that refuses the ShowAsDocument command when its DockableStyle is exactly
 * MaximizeHideButton or when it is already a document. Every other command, and every other case,
 * is left to the base class.
 */
using AvalonDock;
using System.Windows.Input;
using Fluent;
using DorroVik.StatusServices;
using DorroVik.Controls;

namespace DorroVik.Instantanea
{
    public class SampleDockableContent : DockableContent
    {
        protected override bool CanExecuteCommand(ICommand command)
        {
            if (command == DockableContentCommands.ShowAsDocument)
            {
                if (DockableStyle.MaximizeHideButton == DockableStyle)
                {
                    return false;
                }

                if (State == DockableContentState.Document)
                {
                    return false;
                }
            }

            return base.CanExecuteCommand(command);
        }
    }
}
