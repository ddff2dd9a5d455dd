/*
 * Sends one email over SMTP with TLS. The constructor stores the subject, body, HTML flag and
 * recipients, and sendMailGmail builds a UTF-8 message from them and sends it through a fixed
 * server.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace DorroVik {
	public class Mailer {
		private string Subject;
		private string Body = "";
		private bool isHTML;
		private string Destination = "";
		private string Source = "nightbuild@mailer.example";
		private string Passwd = "<SMTP_PASSWORD>";

		public Mailer(string subject, string message, string[] destination, bool isHTML = false) {
			Subject = subject;
			Body = message;
			// MailMessage accepts a comma-separated recipient string, so {"a@x","b@y"} becomes
			// "a@x,b@y"; an empty array yields "", which MailMessage rejects.
			Destination = String.Join(",", destination);
			this.isHTML = isHTML;
		}

		public void sendMailGmail() {
			MailMessage m = new MailMessage(Source, Destination);
			SmtpClient client = new SmtpClient();

			client.Port = 8082;
			client.DeliveryMethod = SmtpDeliveryMethod.Network;
			client.Host = "10.193.13.13";
			client.EnableSsl = true;

			client.Credentials = new NetworkCredential(Source, Passwd);

			m.IsBodyHtml = isHTML;
			m.From = new MailAddress(Source, "Contoso PowerMANAGER");
			m.Sender = new MailAddress(Source, "Contoso PowerMANAGER");
			m.Subject = Subject;
			m.Body = Body;
			m.BodyEncoding = Encoding.UTF8;

			// Send blocks until done; SMTP failures reach the caller as exceptions.
			client.Send(m);
		}
	}
}
