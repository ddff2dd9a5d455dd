/*
 * Fetches one feedback question at a time from a WCF service, shows a matching answer form and
 * sends the answer back. Start resets the skipped list and runs DownloadQuestion on a background
 * worker. The completion handler then picks a multiple-choice or text form, or shows a
 * no-more-questions message. Confirming sends the answer on another worker, stores the question ID
 * in settings and then loads the next question. Skipping instead adds the ID to an in-memory list
 * and loads the next one. Both the stored and skipped IDs go with each question request.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using System.ComponentModel;
using System.ServiceModel;
using System.ServiceModel.Syndication;
using System.Windows;
using System.Windows.Controls;
using DorroVik.UserFeedbackSvc;
using System.ServiceModel.Security;
using System.Security.Cryptography;


namespace DorroVik.Welcome.Widgets
{
    /// <summary>
    /// Interaction logic for WidgetUserFeedback.xaml
    /// </summary>
    public partial class WidgetUserFeedback : UserControl, DorroVik.Gadget.IWidget, INotifyPropertyChanged, IWidgetDescriptor
    {
        #region PropertyChangedEvent

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Holds the answer text taken from the form on confirm, which bw_SendAnswer sends. Start
        /// resets it to empty.
        /// </summary>
        private string myanswer = "";
        private bool _IsGadgetLarge;
        /// <summary>
        /// The form for the current question, replaced each time a question arrives; Confirma_Click
        /// reads its Answer.
        /// </summary>
        private IUserFeedbackForm _questionControl;
        private BackgroundWorker bw;
        /// <summary>
        /// IDs skipped in this session. Start creates this list, so Start must run before any
        /// download, and the list is never written to settings.
        /// </summary>
        private List<int> puladas;

        public const string Name = "WidgetUserFeedback";



        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

        #region Properties
        private QuestionElement _SelectedQuestion;
        public QuestionElement SelectedQuestion
        {
            get { return _SelectedQuestion; }
            set
            {
                if (value != _SelectedQuestion)
                {
                    _SelectedQuestion = value;
                    NotifyPropertyChanged("SelectedQuestion");
                }
            }
        }


        #endregion

        #region CallBacks

        private void bw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // The buttons are re-enabled first and disabled again below only when no question
            // arrived.
            b1.IsEnabled = true;
            b2.IsEnabled = true;
            // Null comes both from a failed service call and from the service returning none, so
            // both cases show the same message.
            if (e.Result != null)
            {
                QuestionElement x = new QuestionElement(e.Result as QuestionDescriptor);
                SelectedQuestion = x;

                // The int from the service is cast to QuestionType. Any other value leaves
                // _questionControl as it was, so the previous form is shown, or null on the first
                // question.
                switch((QuestionType)SelectedQuestion.QuestionType){
                    case QuestionType.MultipleChoice:
                        _questionControl = new MultipleChoiceQuestion() as IUserFeedbackForm;
                        break;
                    case QuestionType.Text:
                        _questionControl = new TextQuestion() as IUserFeedbackForm;
                        break;
                }

                QuestionContent.Content = _questionControl;
            }
            else
            {
                QuestionContent.Content = new TextBlock() { 
                    Text=Utils.StringLocalizavel("LABEL_NoMoreQuestions"),
                    TextWrapping= TextWrapping.Wrap
                };
                b1.IsEnabled = false;
                b2.IsEnabled = false;
            }
        }

        private void bw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            QuestionDescriptor q=DownloadQuestion();
            e.Result = q;
        }

        #endregion

        private QuestionDescriptor DownloadQuestion()
        {
            List<Tuple<int, string>> cats=new List<Tuple<int,string>>();
            // Categories loaded by Publish are sent with the request as (int, string) pairs.
            cats.AddRange(Publish.LoadPowerMANAGERCategories());

            // The setting holds semicolon-separated IDs, and empty entries are dropped, so ";4;9"
            // gives [4, 9]. int.Parse throws on a non-numeric entry, and this runs before the try.
            int[] ansQ=Properties.Settings.Default.AnsweredFeedbackQuestions.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x=>int.Parse(x)).ToArray();
            // Skipped IDs from this session are added, so the service receives answered and
            // skipped IDs in one array.
            ansQ = ansQ.Concat(puladas).ToArray();

            try
            {
                UserFeedbackSvcClient c = new UserFeedbackSvcClient(Services.CreateBasicBinding(), 
                    new EndpointAddress(Services.URLBuilder(Services.UserFeedbackSvcAddress, false, "svc")));
                // The language setting, categories and combined IDs go to GetRandomQuestion; any
                // exception makes the method return null.
                return c.GetRandomQuestion(Properties.Settings.Default.Idioma, cats.ToArray(), ansQ);
            }
            catch (Exception e)
            {
                return null;
            }
        }

        #region Constructor

        public WidgetUserFeedback()
        {
            InitializeComponent();
        }

        #endregion
        #region IWidget Membros

        public void Start()
        {
            // Resets the answer and the skipped list so a restarted widget begins fresh.
            myanswer = "";
            puladas=new List<int>();
            bw = new BackgroundWorker();
            bw.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            bw.RunWorkerAsync();
        }

        public void OnShowOptions(DorroVik.Gadget.OptionButtonTypes type) {
  
            if (type.Equals(DorroVik.Gadget.OptionButtonTypes.Maximize))
            {
                // Works like the news feed widget's toggle: Maximize alternates between doubling
                // and halving, and other types are ignored.
                if (_IsGadgetLarge==false)
                {
                    grid.Height = grid.Height * 2;
                    grid.Width = grid.Width * 2;
                    _IsGadgetLarge = true;
                }
                else
                {
                    grid.Height = grid.Height / 2;
                    grid.Width = grid.Width / 2;
                    _IsGadgetLarge = false;
                }
            }
        }

        #endregion

        private void bw_SendAnswer(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                UserFeedbackSvcClient c = new UserFeedbackSvcClient(Services.CreateBasicBinding(),
                    new EndpointAddress(Services.URLBuilder(Services.UserFeedbackSvcAddress, false, "svc")));
                // Uses SelectedQuestion, which the completion handler set before enabling the
                // buttons that start this worker.
                c.AddAnswer(SelectedQuestion.ID, myanswer);
            }
            catch (Exception ex)
            {
                // A failed send is only written to the console; the ID is still recorded below.
                Console.WriteLine(ex);
            }
            // The ID is appended even after a failed send, so it joins the IDs sent with later
            // requests. For example, "3;7" plus 9 gives "3;7;9", and an empty setting gives ";9",
            // which reads back as [9] because the reader drops empty entries.
            Properties.Settings.Default.AnsweredFeedbackQuestions = string.Join(";", Properties.Settings.Default.AnsweredFeedbackQuestions.Split(';').Concat(new[] { SelectedQuestion.ID.ToString() }));
        }
        private void bw_EndSendAnswer(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // This runs after the send finishes, so the next request already includes the ID just
            // stored.
            bw = new BackgroundWorker();
            bw.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            bw.RunWorkerAsync();
        }

        private void Confirma_Click(object sender, RoutedEventArgs e)
        {
            // An empty answer leaves the buttons enabled and sends nothing.
            myanswer = _questionControl.Answer;
            if (string.IsNullOrEmpty(myanswer))
                return;
            // The buttons stay disabled until the next question loads, which blocks a second send
            // or skip in the meantime.
            b1.IsEnabled = false;
            b2.IsEnabled = false;
            bw = new BackgroundWorker();
            bw.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_SendAnswer);
            bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bw_EndSendAnswer);
            bw.RunWorkerAsync();
        }

        private void NaoResponder_Click(object sender, RoutedEventArgs e)
        {
            b1.IsEnabled = false;
            b2.IsEnabled = false;
            // Kept only for this session; Start clears the list.
            puladas.Add(SelectedQuestion.ID);
            bw = new BackgroundWorker();
            bw.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            bw.RunWorkerAsync();

        }

        #region IWidgetDescriptor Members

        public System.Windows.Media.Brush WidgetColor
        {
            get { return System.Windows.Media.Brushes.SteelBlue; }
        }

        public string WidgetName
        {
            get { return Name; }
        }

        public string ImagePath
        {
            get
            { return "../../img/Widgets/32_feedback.png"; }
        }


        public string WidgetToolTip
        {
            get
            { return Utils.StringLocalizavel("WIDGETS_UserFeedback"); }
        }

        public bool CanBeDeattached
        {
            get
            { return true; }
        }

        public bool HasAllDragMode
        {
            get
            { return false; }
        }

        #endregion

    }

    public class QuestionElement
    {
        public string Question { get; set; }
        public DateTime Date { get; set; }
        public int Answer { get; set; }
        public string User { get;set; }
        public int ID { get; set; }

        public int QuestionType { get; set; }

        /// <summary>
        /// Copies the text, type and ID from the service descriptor; answer, user and date keep
        /// their defaults until AnswerQuestion sets them.
        /// </summary>
        public QuestionElement(QuestionDescriptor question)
        {
            Question = question.QuestionText;
            QuestionType = question.QuestionType;
            ID = question.QuestionID;
        }

        public void AnswerQuestion(int a, string u, DateTime d)
        {
            Answer = a;
            User = u;
            Date = d;
        }
    }

    internal static class WidgetUserFeedbackClass
    {
        internal static int CLASS_STD = 0;
        internal static int CLASS_PRO = 1;
        internal static int CLASS_LITE = 2;
    }
}
