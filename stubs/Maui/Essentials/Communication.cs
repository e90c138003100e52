// Stand-in for Microsoft.Maui.Essentials (Microsoft.Maui.ApplicationModel.Communication): composing an email hands
// the message to the phone (PhoneHost.Notify), which shows it.
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.ApplicationModel.Communication;

public enum EmailBodyFormat { PlainText }

public class EmailAttachment
{
    public EmailAttachment(string fullPath) { FullPath = fullPath; }

    public string FullPath { get; }
}

public class EmailMessage
{
    public string Subject { get; set; }
    public string Body { get; set; }
    public EmailBodyFormat BodyFormat { get; set; }
    public List<string> To { get; set; } = new();
    public List<EmailAttachment> Attachments { get; set; } = new();
}

public sealed class Email
{
    public static Email Default { get; } = new();

    /// <summary>
    /// Always true here; MAUI reports whether the device can compose email.
    /// </summary>
    public bool IsComposeSupported => true;

    public Task ComposeAsync(EmailMessage message)
    {
        var files = message.Attachments.Select(a => Path.GetFileName(a.FullPath));
        PhoneHost.Notify("email", $"to {string.Join(", ", message.To)}; subject: {message.Subject}; body: {message.Body}"
            + (message.Attachments.Count > 0 ? $"; attached: {string.Join(", ", files)}" : ""));
        return Task.CompletedTask;
    }
}
