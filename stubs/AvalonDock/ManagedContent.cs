// Stand-in for AvalonDock's contents: ManagedContent, DocumentContent and DockableContent.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace AvalonDock
{
    /// <summary>
    /// A content of a pane: a tab whose header shows its Title, with a close button while it is
    /// closeable. Close raises Closing, which may cancel, removes it from its pane and raises
    /// Closed; Hide only removes it from its pane.
    /// </summary>
    public abstract class ManagedContent : TabItem
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(ManagedContent), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            "Icon", typeof(ImageSource), typeof(ManagedContent), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty IsCloseableProperty = DependencyProperty.Register(
            "IsCloseable", typeof(bool), typeof(ManagedContent), new FrameworkPropertyMetadata(true));

        protected ManagedContent()
        {
            Image icon = new Image { Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0) };
            icon.SetBinding(Image.SourceProperty, new Binding("Icon") { Source = this });
            TextBlock title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            title.SetBinding(TextBlock.TextProperty, new Binding("Title") { Source = this });
            Button close = new Button { Content = "\u00D7", Margin = new Thickness(4, 0, 0, 0), Padding = new Thickness(2, 0, 2, 0) };
            close.SetBinding(VisibilityProperty, new Binding("IsCloseable") { Source = this, Converter = new BooleanToVisibilityConverter() });
            close.Click += (s, e) => Close();
            StackPanel header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(icon);
            header.Children.Add(title);
            header.Children.Add(close);
            Header = header;
        }

        public event EventHandler<CancelEventArgs> Closing;
        public event EventHandler Closed;
        public event EventHandler IsActiveDocumentChanged;
        public event EventHandler IsActiveContentChanged;

        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public ImageSource Icon { get { return (ImageSource)GetValue(IconProperty); } set { SetValue(IconProperty, value); } }
        public bool IsCloseable { get { return (bool)GetValue(IsCloseableProperty); } set { SetValue(IsCloseableProperty, value); } }

        /// <summary>The pane that holds this content, if any.</summary>
        public Pane ContainerPane
        {
            get { return ItemsControl.ItemsControlFromItemContainer(this) as Pane ?? Parent as Pane; }
        }

        internal DockingManager Manager
        {
            get { return ContainerPane != null ? ContainerPane.Manager : null; }
        }

        public bool IsActiveDocument
        {
            get { return Manager != null && Manager.ActiveDocument == this; }
        }

        public bool IsActiveContent
        {
            get { return Manager != null && Manager.ActiveContent == this; }
        }

        /// <summary>Puts the content into the manager's first document pane and makes it active.</summary>
        public void Show(DockingManager manager)
        {
            if (ContainerPane == null)
            {
                manager.MainDocumentPane().Items.Add(this);
            }
            Activate();
        }

        internal void Activate()
        {
            if (ContainerPane != null)
            {
                ContainerPane.SelectedItem = this;
            }
            if (Manager != null)
            {
                Manager.ActiveContent = this;
            }
        }

        public bool Close()
        {
            CancelEventArgs args = new CancelEventArgs();
            Closing?.Invoke(this, args);
            if (args.Cancel)
            {
                return false;
            }
            Hide();
            Closed?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>Takes the content out of its pane without closing it.</summary>
        public void Hide()
        {
            Pane pane = ContainerPane;
            if (pane != null)
            {
                pane.Items.Remove(this);
            }
        }

        /// <summary>Whether the content takes a command now; every command, unless a derived content says otherwise.</summary>
        protected virtual bool CanExecuteCommand(ICommand command)
        {
            return true;
        }

        internal void OnIsActiveDocumentChanged()
        {
            IsActiveDocumentChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void OnIsActiveContentChanged()
        {
            IsActiveContentChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A document: a content of a document pane. It never floats here.</summary>
    public class DocumentContent : ManagedContent
    {
        public event EventHandler IsFloatingChanged;

        public bool IsFloating
        {
            get { return false; }
        }
    }

    public enum DockableContentState
    {
        Docked,
        Document
    }

    public enum DockableStyle
    {
        Dockable,
        MaximizeHideButton
    }

    public static class DockableContentCommands
    {
        public static readonly RoutedUICommand ShowAsDocument = new RoutedUICommand("Show as document", "ShowAsDocument", typeof(DockableContentCommands));
    }

    /// <summary>
    /// A content of a dockable pane. ShowAsDocument, where CanExecuteCommand allows it, moves it
    /// among the documents.
    /// </summary>
    public class DockableContent : ManagedContent
    {
        public static readonly DependencyProperty DockableStyleProperty = DependencyProperty.Register(
            "DockableStyle", typeof(DockableStyle), typeof(DockableContent), new FrameworkPropertyMetadata(DockableStyle.Dockable));

        public DockableContent()
        {
            IsCloseable = false;
            CommandBindings.Add(new CommandBinding(DockableContentCommands.ShowAsDocument, (s, e) => ShowAsDocument(),
                (s, e) => e.CanExecute = CanExecuteCommand(e.Command)));
        }

        public DockableStyle DockableStyle { get { return (DockableStyle)GetValue(DockableStyleProperty); } set { SetValue(DockableStyleProperty, value); } }

        public DockableContentState State { get; private set; }

        private void ShowAsDocument()
        {
            DockingManager manager = Manager;
            if (manager == null)
            {
                return;
            }
            Hide();
            State = DockableContentState.Document;
            Show(manager);
        }
    }
}
