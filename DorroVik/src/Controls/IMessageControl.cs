/*
 * Contracts and enums for message windows: a control exposes its result, a finalize callback and a
 * key handler, and a variant with a result adds a Value and a Show call.
 */
using DorroVik.Core;
using DorroVik.Eventos;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Controls
{
    [Obfuscation(Feature = "renaming")]
    internal interface IMessageControl
    {
        MessageWindowResult Result { get; set; }
        EventHandler FinalizeWindow { get; set; }
        System.Windows.Input.KeyEventHandler KeyPressed { get; set; }

    }
    [Obfuscation(Feature = "renaming")]
    internal interface IMessageWithResult
    {
        string Value { get; set; }
        /// <summary>
        /// Returns a MessageWindowResult and also hands back a string through the out parameter.
        /// </summary>
        MessageWindowResult Show(out string Result);
    }
    [Obfuscation(Feature = "renaming")]
    public enum MessageWindowResult
    {
        /// <summary>
        /// None is 0, so a Result that was never set reads as None.
        /// </summary>
        None,
        Yes,
        No,
        YesToAll,
        NoToAll,
        Cancel,
        OK,
        Error
    }
    [Obfuscation(Feature = "renaming")]
    public enum MessageWindowType
    {
        /// <summary>
        /// Ok is 0 and is the default here, while None comes last at 6, unlike in
        /// MessageWindowResult.
        /// </summary>
        Ok, OkCancel, YesOrNo, YesToAll, Loading, EnterText, None
    }
}
