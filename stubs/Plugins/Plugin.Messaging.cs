// Stands in for Plugin.Messaging's e-mail: the mail app is replaced by an "outbox" folder in the app's
// data folder, where each message gets a folder with message.txt and copies of its attachments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Plugin.Messaging;
using Plugins;

namespace Plugin.Messaging
{
	public interface IEmailMessage
	{
		string Subject { get; }
		List<EmailAttachment> Attachments { get; }
	}

	public class EmailAttachment
	{
		public string FilePath { get; set; }
		public string ContentType { get; set; }
	}

	public class EmailMessageBuilder
	{
		private readonly EmailMessage _message = new EmailMessage();

		public EmailMessageBuilder Subject(string subject)
		{
			_message.Subject = subject;
			return this;
		}

		public EmailMessageBuilder WithAttachment(string filePath, string contentType)
		{
			_message.Attachments.Add(new EmailAttachment { FilePath = filePath, ContentType = contentType });
			return this;
		}

		public IEmailMessage Build() => _message;

		private class EmailMessage : IEmailMessage
		{
			public string Subject { get; set; }
			public List<EmailAttachment> Attachments { get; } = new List<EmailAttachment>();
		}
	}

	public interface IEmailTask
	{
		bool CanSendEmail { get; }
		void SendEmail(IEmailMessage email);
	}

	public interface IMessaging
	{
		IEmailTask EmailMessenger { get; }
	}

	public static class CrossMessaging
	{
		public static IMessaging Current { get; } = new MessagingImplementation();
	}

	internal class MessagingImplementation : IMessaging, IEmailTask
	{
		public IEmailTask EmailMessenger => this;

		/// <summary>
		/// Always true here, where Plugin.Messaging reports whether the device can send e-mail.
		/// </summary>
		public bool CanSendEmail => true;

		public void SendEmail(IEmailMessage email)
		{
			var folder = Path.Combine(Shared.DataFolder, "outbox", DateTime.Now.ToString("yyyyMMdd-HHmmss-fff"));
			Directory.CreateDirectory(folder);
			var text = new StringBuilder("Subject: ").AppendLine(email.Subject);
			foreach (var attachment in email.Attachments)
			{
				var name = Path.GetFileName(attachment.FilePath);
				File.Copy(attachment.FilePath, Path.Combine(folder, name), true);
				text.AppendLine("Attachment: " + name + " (" + attachment.ContentType + ")");
			}
			File.WriteAllText(Path.Combine(folder, "message.txt"), text.ToString());
		}
	}
}
