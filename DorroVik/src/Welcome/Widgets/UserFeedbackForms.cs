using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DorroVik.Welcome.Widgets.UserFeedback;

namespace DorroVik.Welcome.Widgets
{
    /// <summary>The kinds of question of the user feedback service (QuestionDescriptor.QuestionType).</summary>
    public enum QuestionType
    {
        MultipleChoice,
        Text
    }

    /// <summary>The form of a feedback question; Answer is empty while the user has given none.</summary>
    public interface IUserFeedbackForm
    {
        string Answer { get; }
    }

    /// <summary>The question's text, as the feedback widget holds it (SelectedQuestion), above the form's input.</summary>
    internal static class FeedbackForm
    {
        internal static StackPanel Create(UIElement input)
        {
            var question = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 5) };
            question.SetBinding(TextBlock.TextProperty, new Binding("SelectedQuestion.Question")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(WidgetUserFeedback), 1)
            });
            var panel = new StackPanel();
            panel.Children.Add(question);
            panel.Children.Add(input);
            return panel;
        }
    }

    /// <summary>A question answered with a rating of one to five stars; the answer is the rating.</summary>
    public class MultipleChoiceQuestion : UserControl, IUserFeedbackForm
    {
        private readonly Star[] _stars = new Star[5];
        private int _rating;

        public MultipleChoiceQuestion()
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            for (int i = 0; i < _stars.Length; i++)
            {
                _stars[i] = new Star { StarValue = i + 1, Width = 24, Height = 24 };
                _stars[i].Click += (s, e) => Rate((s as Star).StarValue);
                row.Children.Add(_stars[i]);
            }
            Content = FeedbackForm.Create(row);
        }

        private void Rate(int rating)
        {
            _rating = rating;
            foreach (Star star in _stars)
                star.IsStarVisible = star.StarValue <= rating;
        }

        public string Answer
        {
            get { return _rating == 0 ? string.Empty : _rating.ToString(); }
        }
    }

    /// <summary>A question answered in words.</summary>
    public class TextQuestion : UserControl, IUserFeedbackForm
    {
        private readonly TextBox _answer = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 60 };

        public TextQuestion()
        {
            Content = FeedbackForm.Create(_answer);
        }

        public string Answer
        {
            get { return _answer.Text; }
        }
    }
}
