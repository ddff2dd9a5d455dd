// Stand-in for AvalonDock's DockingManager: the host of the panes and their documents.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
    /// <summary>
    /// Holds a layout of panes (its Content: a pane, or a ResizingPanel of panes). Documents are the
    /// documents of all its document panes; the active document is the one last selected or
    /// focused in a document pane. Content does not float here: FloatingWindows is always empty.
    /// </summary>
    public class DockingManager : ContentControl, IDisposable
    {
        private ManagedContent _activeDocument;
        private ManagedContent _activeContent;

        public DockingManager()
        {
            Documents = new ManagedContentCollection<DocumentContent>(() => DocumentPanes().SelectMany(p => p.Items.OfType<DocumentContent>()));
        }

        public event EventHandler ActiveDocumentChanged;

        /// <summary>The documents of all document panes, read afresh on each use.</summary>
        public ManagedContentCollection<DocumentContent> Documents { get; private set; }

        public FloatingWindow[] FloatingWindows
        {
            get { return new FloatingWindow[0]; }
        }

        public ManagedContent ActiveDocument
        {
            get { return _activeDocument; }
            internal set
            {
                if (_activeDocument == value)
                {
                    return;
                }
                ManagedContent old = _activeDocument;
                _activeDocument = value;
                if (old != null)
                {
                    old.OnIsActiveDocumentChanged();
                }
                if (value != null)
                {
                    value.OnIsActiveDocumentChanged();
                    ActiveContent = value;
                }
                ActiveDocumentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public ManagedContent ActiveContent
        {
            get { return _activeContent; }
            set
            {
                if (_activeContent == value)
                {
                    return;
                }
                ManagedContent old = _activeContent;
                _activeContent = value;
                if (old != null)
                {
                    old.OnIsActiveContentChanged();
                }
                if (value != null)
                {
                    if (value.ContainerPane != null)
                    {
                        value.ContainerPane.SelectedItem = value;
                    }
                    value.OnIsActiveContentChanged();
                }
            }
        }

        public void Dispose()
        {
            ActiveDocument = null;
            ActiveContent = null;
            Content = null;
        }

        /// <summary>The document panes of the layout, outside the documents themselves.</summary>
        internal IEnumerable<DocumentPane> DocumentPanes()
        {
            return Panes(Content).OfType<DocumentPane>();
        }

        /// <summary>The pane a document is shown in: the first document pane, made when there is none.</summary>
        internal DocumentPane MainDocumentPane()
        {
            DocumentPane pane = DocumentPanes().FirstOrDefault();
            if (pane == null)
            {
                pane = new DocumentPane();
                Panel panel = Content as Panel;
                if (panel != null)
                {
                    panel.Children.Add(pane);
                }
                else
                {
                    Content = pane;
                }
            }
            return pane;
        }

        private static IEnumerable<Pane> Panes(object element)
        {
            Pane pane = element as Pane;
            if (pane != null)
            {
                yield return pane;
                yield break;
            }
            DependencyObject node = element as DependencyObject;
            if (node == null)
            {
                yield break;
            }
            foreach (object child in LogicalTreeHelper.GetChildren(node))
            {
                if (child is DockingManager)
                {
                    continue;
                }
                foreach (Pane inner in Panes(child))
                {
                    yield return inner;
                }
            }
        }

        /// <summary>A document left its pane: another one of the pane, or none, becomes active.</summary>
        internal void OnContentRemoved(ManagedContent content, Pane pane)
        {
            if (ActiveContent == content)
            {
                _activeContent = null;
                content.OnIsActiveContentChanged();
            }
            if (ActiveDocument == content)
            {
                ActiveDocument = pane.SelectedItem as ManagedContent ?? DocumentPanes().Select(p => p.SelectedItem).OfType<ManagedContent>().FirstOrDefault();
            }
        }
    }

    /// <summary>A live, read-only list of documents: each use reads them from the layout again.</summary>
    public class ManagedContentCollection<T> : IEnumerable<T> where T : ManagedContent
    {
        private readonly Func<IEnumerable<T>> _source;

        internal ManagedContentCollection(Func<IEnumerable<T>> source)
        {
            _source = source;
        }

        public int Count
        {
            get { return _source().Count(); }
        }

        public T this[int index]
        {
            get { return _source().ElementAt(index); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            // A copy, so that documents can be closed while the list is walked.
            return _source().ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A window holding content taken out of the layout.</summary>
    public class FloatingWindow : Window
    {
    }

    /// <summary>Themes are looks that this stand-in does not carry: a theme change keeps the plain look.</summary>
    public static class ThemeFactory
    {
        public static void ChangeTheme(Uri themeDictionaryUri)
        {
        }
    }

    /// <summary>The texts of the docking menus; this stand-in shows no text of its own, so the language changes nothing.</summary>
    public static class AvalonDockDictionary
    {
        public static void SetLanguage(string culture)
        {
        }
    }
}
