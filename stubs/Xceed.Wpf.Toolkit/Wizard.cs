// Stand-in for the Xceed Extended WPF Toolkit's Wizard and WizardPage.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.Core;

namespace Xceed.Wpf.Toolkit
{
    public enum WizardPageType
    {
        Exterior,
        Interior,
        Blank
    }

    /// <summary>
    /// A wizard over its WizardPage items: it shows CurrentPage with its title and description,
    /// and Back, Next, Finish and Cancel buttons. Next goes to the page's NextPage, or else to the
    /// following item; Back to its PreviousPage, or else to the page it came from. A page may forbid
    /// each step; Finish is allowed where the page or, for pages that leave it unset, the wizard allows it.
    /// </summary>
    public class Wizard : ItemsControl
    {
        public static readonly RoutedCommand BackCommand = new RoutedCommand("Back", typeof(Wizard));
        public static readonly RoutedCommand NextCommand = new RoutedCommand("Next", typeof(Wizard));
        public static readonly RoutedCommand FinishCommand = new RoutedCommand("Finish", typeof(Wizard));
        public static readonly RoutedCommand CancelCommand = new RoutedCommand("Cancel", typeof(Wizard));

        public static readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register(
            "CurrentPage", typeof(WizardPage), typeof(Wizard), new FrameworkPropertyMetadata(null, OnCurrentPageChanged));
        public static readonly DependencyProperty CanFinishProperty = DependencyProperty.Register(
            "CanFinish", typeof(bool), typeof(Wizard), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty CancelButtonClosesWindowProperty = DependencyProperty.Register(
            "CancelButtonClosesWindow", typeof(bool), typeof(Wizard), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty FinishButtonClosesWindowProperty = DependencyProperty.Register(
            "FinishButtonClosesWindow", typeof(bool), typeof(Wizard), new FrameworkPropertyMetadata(true));

        public static readonly RoutedEvent NextEvent = EventManager.RegisterRoutedEvent(
            "Next", RoutingStrategy.Bubble, typeof(CancelRoutedEventHandler), typeof(Wizard));
        public static readonly RoutedEvent FinishEvent = EventManager.RegisterRoutedEvent(
            "Finish", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Wizard));
        public static readonly RoutedEvent CancelEvent = EventManager.RegisterRoutedEvent(
            "Cancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Wizard));
        public static readonly RoutedEvent PageChangedEvent = EventManager.RegisterRoutedEvent(
            "PageChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Wizard));

        private readonly Stack<WizardPage> _visited = new Stack<WizardPage>();
        private bool _goingBack;

        static Wizard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(typeof(Wizard)));
            TemplateProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(CreateTemplate()));
        }

        public Wizard()
        {
            CommandBindings.Add(new CommandBinding(BackCommand, (s, e) => GoBack(), (s, e) => e.CanExecute = CanBack()));
            CommandBindings.Add(new CommandBinding(NextCommand, (s, e) => GoNext(), (s, e) => e.CanExecute = CanNext()));
            CommandBindings.Add(new CommandBinding(FinishCommand, (s, e) => FinishWizard(), (s, e) => e.CanExecute = CurrentPage != null && (CurrentPage.CanFinish ?? CanFinish)));
            CommandBindings.Add(new CommandBinding(CancelCommand, (s, e) => CancelWizard(), (s, e) => e.CanExecute = CurrentPage == null || CurrentPage.CanCancel));
        }

        public WizardPage CurrentPage { get { return (WizardPage)GetValue(CurrentPageProperty); } set { SetValue(CurrentPageProperty, value); } }
        public bool CanFinish { get { return (bool)GetValue(CanFinishProperty); } set { SetValue(CanFinishProperty, value); } }
        public bool CancelButtonClosesWindow { get { return (bool)GetValue(CancelButtonClosesWindowProperty); } set { SetValue(CancelButtonClosesWindowProperty, value); } }
        public bool FinishButtonClosesWindow { get { return (bool)GetValue(FinishButtonClosesWindowProperty); } set { SetValue(FinishButtonClosesWindowProperty, value); } }

        public event CancelRoutedEventHandler Next { add { AddHandler(NextEvent, value); } remove { RemoveHandler(NextEvent, value); } }
        public event RoutedEventHandler Finish { add { AddHandler(FinishEvent, value); } remove { RemoveHandler(FinishEvent, value); } }
        public event RoutedEventHandler Cancel { add { AddHandler(CancelEvent, value); } remove { RemoveHandler(CancelEvent, value); } }
        public event RoutedEventHandler PageChanged { add { AddHandler(PageChangedEvent, value); } remove { RemoveHandler(PageChangedEvent, value); } }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (CurrentPage == null)
            {
                CurrentPage = Items.OfType<WizardPage>().FirstOrDefault();
            }
        }

        private WizardPage NextOf(WizardPage page)
        {
            if (page == null)
            {
                return null;
            }
            if (page.NextPage != null)
            {
                return page.NextPage;
            }
            int index = Items.IndexOf(page);
            return index >= 0 && index + 1 < Items.Count ? Items[index + 1] as WizardPage : null;
        }

        private WizardPage PreviousOf(WizardPage page)
        {
            if (page == null)
            {
                return null;
            }
            if (page.PreviousPage != null)
            {
                return page.PreviousPage;
            }
            return _visited.Count > 0 ? _visited.Peek() : null;
        }

        private bool CanNext()
        {
            return CurrentPage != null && CurrentPage.CanSelectNextPage && NextOf(CurrentPage) != null;
        }

        private bool CanBack()
        {
            return CurrentPage != null && CurrentPage.CanSelectPreviousPage && PreviousOf(CurrentPage) != null;
        }

        private void GoNext()
        {
            CancelRoutedEventArgs args = new CancelRoutedEventArgs(NextEvent, this);
            RaiseEvent(args);
            if (!args.Cancel)
            {
                WizardPage next = NextOf(CurrentPage);
                if (next != null)
                {
                    CurrentPage = next;
                }
            }
        }

        private void GoBack()
        {
            WizardPage previous = PreviousOf(CurrentPage);
            if (previous != null)
            {
                _goingBack = true;
                if (_visited.Count > 0 && _visited.Peek() == previous)
                {
                    _visited.Pop();
                }
                CurrentPage = previous;
                _goingBack = false;
            }
        }

        private void FinishWizard()
        {
            RoutedEventArgs args = new RoutedEventArgs(FinishEvent, this);
            RaiseEvent(args);
            // A Finish handler that marks the event handled (PQExportWizardWindow's cancelled folder dialog) keeps the window open.
            if (FinishButtonClosesWindow && !args.Handled)
            {
                CloseWindow(true);
            }
        }

        private void CancelWizard()
        {
            RaiseEvent(new RoutedEventArgs(CancelEvent, this));
            if (CancelButtonClosesWindow)
            {
                CloseWindow(false);
            }
        }

        private void CloseWindow(bool result)
        {
            Window window = Window.GetWindow(this);
            if (window == null)
            {
                return;
            }
            try
            {
                window.DialogResult = result;
            }
            catch (System.InvalidOperationException)
            {
                // Not shown as a dialog: the window is only closed.
            }
            window.Close();
        }

        private static void OnCurrentPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Wizard wizard = (Wizard)d;
            WizardPage oldPage = e.OldValue as WizardPage;
            if (oldPage != null && !wizard._goingBack)
            {
                wizard._visited.Push(oldPage);
            }
            wizard.RaiseEvent(new RoutedEventArgs(PageChangedEvent, wizard));
            CommandManager.InvalidateRequerySuggested();
        }

        // The current page's title and description above it, and the four buttons below.
        private static ControlTemplate CreateTemplate()
        {
            FrameworkElementFactory title = new FrameworkElementFactory(typeof(TextBlock));
            title.SetBinding(TextBlock.TextProperty, new Binding("CurrentPage.Title") { RelativeSource = RelativeSource.TemplatedParent });
            title.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            FrameworkElementFactory description = new FrameworkElementFactory(typeof(TextBlock));
            description.SetBinding(TextBlock.TextProperty, new Binding("CurrentPage.Description") { RelativeSource = RelativeSource.TemplatedParent });
            description.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
            FrameworkElementFactory header = new FrameworkElementFactory(typeof(StackPanel));
            header.SetValue(DockPanel.DockProperty, Dock.Top);
            header.SetValue(FrameworkElement.MarginProperty, new Thickness(10));
            header.AppendChild(title);
            header.AppendChild(description);

            FrameworkElementFactory buttons = new FrameworkElementFactory(typeof(StackPanel));
            buttons.SetValue(DockPanel.DockProperty, Dock.Bottom);
            buttons.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            buttons.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            foreach (RoutedCommand command in new[] { BackCommand, NextCommand, FinishCommand, CancelCommand })
            {
                FrameworkElementFactory button = new FrameworkElementFactory(typeof(Button));
                button.SetValue(ContentControl.ContentProperty, command.Name);
                button.SetValue(System.Windows.Controls.Primitives.ButtonBase.CommandProperty, command);
                button.SetValue(FrameworkElement.MinWidthProperty, 75.0);
                button.SetValue(FrameworkElement.MarginProperty, new Thickness(5));
                buttons.AppendChild(button);
            }

            FrameworkElementFactory page = new FrameworkElementFactory(typeof(ContentPresenter));
            page.SetBinding(ContentPresenter.ContentProperty, new Binding("CurrentPage") { RelativeSource = RelativeSource.TemplatedParent });

            FrameworkElementFactory root = new FrameworkElementFactory(typeof(DockPanel));
            root.AppendChild(header);
            root.AppendChild(buttons);
            root.AppendChild(page);
            return new ControlTemplate(typeof(Wizard)) { VisualTree = root };
        }
    }

    /// <summary>A page of a Wizard. Each step is allowed unless the page forbids it; Finish, where the page leaves it unset, follows the wizard.</summary>
    public class WizardPage : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(WizardPage), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
            "Description", typeof(string), typeof(WizardPage), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty PageTypeProperty = DependencyProperty.Register(
            "PageType", typeof(WizardPageType), typeof(WizardPage), new FrameworkPropertyMetadata(WizardPageType.Exterior));
        public static readonly DependencyProperty NextPageProperty = DependencyProperty.Register(
            "NextPage", typeof(WizardPage), typeof(WizardPage), new FrameworkPropertyMetadata(null, OnCanChanged));
        public static readonly DependencyProperty PreviousPageProperty = DependencyProperty.Register(
            "PreviousPage", typeof(WizardPage), typeof(WizardPage), new FrameworkPropertyMetadata(null, OnCanChanged));
        public static readonly DependencyProperty CanSelectNextPageProperty = DependencyProperty.Register(
            "CanSelectNextPage", typeof(bool), typeof(WizardPage), new FrameworkPropertyMetadata(true, OnCanChanged));
        public static readonly DependencyProperty CanSelectPreviousPageProperty = DependencyProperty.Register(
            "CanSelectPreviousPage", typeof(bool), typeof(WizardPage), new FrameworkPropertyMetadata(true, OnCanChanged));
        public static readonly DependencyProperty CanFinishProperty = DependencyProperty.Register(
            "CanFinish", typeof(bool?), typeof(WizardPage), new FrameworkPropertyMetadata(null, OnCanChanged));
        public static readonly DependencyProperty CanCancelProperty = DependencyProperty.Register(
            "CanCancel", typeof(bool), typeof(WizardPage), new FrameworkPropertyMetadata(true, OnCanChanged));

        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public string Description { get { return (string)GetValue(DescriptionProperty); } set { SetValue(DescriptionProperty, value); } }
        public WizardPageType PageType { get { return (WizardPageType)GetValue(PageTypeProperty); } set { SetValue(PageTypeProperty, value); } }
        public WizardPage NextPage { get { return (WizardPage)GetValue(NextPageProperty); } set { SetValue(NextPageProperty, value); } }
        public WizardPage PreviousPage { get { return (WizardPage)GetValue(PreviousPageProperty); } set { SetValue(PreviousPageProperty, value); } }
        public bool CanSelectNextPage { get { return (bool)GetValue(CanSelectNextPageProperty); } set { SetValue(CanSelectNextPageProperty, value); } }
        public bool CanSelectPreviousPage { get { return (bool)GetValue(CanSelectPreviousPageProperty); } set { SetValue(CanSelectPreviousPageProperty, value); } }
        public bool? CanFinish { get { return (bool?)GetValue(CanFinishProperty); } set { SetValue(CanFinishProperty, value); } }
        public bool CanCancel { get { return (bool)GetValue(CanCancelProperty); } set { SetValue(CanCancelProperty, value); } }

        private static void OnCanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
