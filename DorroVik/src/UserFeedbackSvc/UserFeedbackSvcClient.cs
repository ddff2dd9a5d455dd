namespace DorroVik.UserFeedbackSvc
{
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>A question of the user feedback service.</summary>
    [DataContract]
    public class QuestionDescriptor
    {
        [DataMember] public int QuestionID { get; set; }
        [DataMember] public string QuestionText { get; set; }
        /// <summary>A DorroVik.Welcome.Widgets.QuestionType.</summary>
        [DataMember] public int QuestionType { get; set; }
    }

    /// <summary>The user feedback service's contract.</summary>
    [ServiceContract(ConfigurationName = "UserFeedbackSvc.IUserFeedbackSvc")]
    public interface IUserFeedbackSvc
    {
        /// <summary>
        /// A question in the language for one of the (category, version) pairs, none of the excluded ones; null when
        /// there is none left.
        /// </summary>
        [OperationContract] QuestionDescriptor GetRandomQuestion(string language, Tuple<int, string>[] categories, int[] excludedQuestions);
        [OperationContract] void AddAnswer(int questionID, string answer);
    }

    /// <summary>WCF client of IUserFeedbackSvc.</summary>
    public class UserFeedbackSvcClient : ClientBase<IUserFeedbackSvc>, IUserFeedbackSvc
    {
        public UserFeedbackSvcClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public QuestionDescriptor GetRandomQuestion(string language, Tuple<int, string>[] categories, int[] excludedQuestions) { return Channel.GetRandomQuestion(language, categories, excludedQuestions); }
        public void AddAnswer(int questionID, string answer) { Channel.AddAnswer(questionID, answer); }
    }
}
