/*
 * A disposable dock view contract that raises load, close, select and deselect events, holds its
 * AvalonDock DocumentContent and returns its SuperBlob data source.
 */
using System;
using AvalonDock;
using System.Windows;
using DorroVik.Data;

namespace DorroVik.DataView
{
    public delegate void DisposeDockDelegate();

    public interface IAvalonView : IDisposable
    {
        event RoutedEventHandler Loaded;
        event EventHandler Closed;
        event EventHandler Selected;
        event EventHandler Deselected;
        DocumentContent DocumentContent { get; set; }
        SuperBlob GetDataSource();
    }
}
