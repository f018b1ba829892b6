using System;

using aspNetEmail;

// Sends one message: Example SERVER[:PORT] FROM TO SUBJECT BODY [LICENCE-FILE]
class Program
{
	static int Main(string[] args)
	{
		// Exit codes: 2 for too few arguments, 1 when sending fails or throws, and 0 when the
		// message was sent.
		if (args.Length < 5)
		{
			Console.Error.WriteLine("usage: Example SERVER[:PORT] FROM TO SUBJECT BODY [LICENCE-FILE]");
			return 2;
		}
		try
		{
			if (args.Length > 5)
				new EmailLicense().LoadLicenseFile(args[5]);
			EmailMessage msg = new EmailMessage(args[0]);
			msg.FromAddress = args[1];
			msg.To = args[2];
			msg.Subject = args[3];
			msg.Body = args[4];
			if (msg.Send())
			{
				Console.WriteLine("sent");
				return 0;
			}
			Console.WriteLine("not sent: " + msg.LastException());
		}
		catch (Exception e)
		{
			// Only the first line of the exception message is printed, trimmed.
			Console.WriteLine("error: " + e.Message.Split(new[] { '\n' })[0].Trim());
		}
		return 1;
	}
}
