/*
 * Builds a diagnostic report about the current ASP.NET request for an email message, as either
 * HTML or text. Render takes the caller's list of ServerErrorSection values and pulls two option
 * flags out of it. When the format is Html it also writes opening and closing HTML framing. It
 * then passes each section, in order, to RenderSection. RenderSection dispatches on the section:
 * exception, request information and trace output have their own helpers, while cookies, form,
 * query string, server variables, application, cache and session are read from HttpContext.Current
 * and handed to DiagnosticsCollection, whose Render gives HTML and ToString gives text. Progress
 * lines go to the message's log, and nearly every step swallows exceptions, so a failure yields
 * partial or empty output rather than an exception.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;
using System.Web.Caching;
using aspNetEmail;

namespace aspNetEmailInternal
{
	/// <summary>
	///		ServerErrorMessage 
	/// </summary>
	internal class ServerErrorReporter
	{
        /// <summary>
        /// Message whose WriteLineToLog receives progress lines; it is assigned once in the
        /// constructor and used only for logging.
        /// </summary>
        EmailMessage ep;

        internal ServerErrorReporter(EmailMessage message)
        {
            ep = message;
        }
        
        
        /// <summary>
		/// Returns an error message containing user specified information.
		/// </summary>
		internal string Render(MailFormat format, Exception exception, params ServerErrorSection[] sections)
		{	
			// No sections to return, return an empty message
            if(sections == null)
            {
                // A null array returns a fixed decoded message at once, before any logging, so
                // nothing is rendered or logged.
                return StringDecoder.Decode("ᓄᓗᓘᒉᒼᓎᓛᓟᓎᓛᒮᓛᓛᓘᓛᒼᓎᓌᓝᓒᓘᓗᒉᓜᓎᓌᓝᓒᓘᓗᓜᒉᓠᓎᓛᓎᒉᓜᓞᓙᓙᓕᓒᓎᓍᒉᓝᓘᒉᓏᓘᓛᓖᓊᓝᒗᓆ");
            }                
			
            StringBuilder builder = new StringBuilder();
            // Both flags start false and are set only if the matching option value appears
            // anywhere in the array; they are then passed unchanged to every RenderSection call,
            // including the nested ones made for All.
            bool ignoreUnderscoreNames = false;
            bool sortSectionItems = false;

            // The option values stay in the array, so the rendering loop below also passes them to
            // RenderSection, where no case names them and the default branch adds an empty string.
            foreach(ServerErrorSection option in sections)
            {
                if(option == ServerErrorSection.IgnoreUnderscoreNames)
                {
                    ignoreUnderscoreNames = true;
                }
                else if(option == ServerErrorSection.SortSectionItems)
                {
                    sortSectionItems = true;
                }
            }


            // This log line is written only after the null check, so an empty but non-null array
            // is logged here and then returns at the next check.
            ep.WriteLineToLog(StringDecoder.Decode("ᒯᓘᓛᓖᓊᓝᒼᓎᓛᓟᓎᓛᒮᓛᓛᓘᓛᒣᒉᒪᓋᓘᓞᓝᒉᓝᓘᒉᒬᓑᓎᓌᓔᒉᓏᓘᓛᒉᒽᓛᓊᓌᓎᒉᒬᓘᓗᓝᓎᓡᓝᒗ"));

            // At least one section is required
            if(sections.Length == 0)
            {
                // An empty array returns a decoded message that differs from the one returned for
                // a null array.
                return StringDecoder.Decode("ᒪᓝᒉᓕᓎᓊᓜᓝᒉᒚᒉᒼᓎᓛᓟᓎᓛᒮᓛᓛᓘᓛᒼᓎᓌᓝᓒᓘᓗᒉᓒᓜᒉᓛᓎᓚᓞᓒᓛᓎᓍᒗ");
            }

			// Output HTML tags
			try
			{
				if(format == MailFormat.Html)
				{
					// We don't add the <P> if the Trace section is being added.  By not including
					// the <P> at the first section, it allows the trace statements to be shown 
					// correctly.

					bool traceEnabled = false;
					// Only the first Trace entry is examined. If there is no context, no trace
					// object, or tracing is off, the loop breaks with traceEnabled still false,
					// and the template is written as if Trace had not been requested. An All entry
					// does not count as Trace here, so the template is written even though All
					// renders the trace.
					for(int i = 0; i < sections.Length; i++)
					{
                        if(sections[i] == ServerErrorSection.Trace)
                        {
                            if(HttpContext.Current == null || HttpContext.Current.Trace == null || !HttpContext.Current.Trace.IsEnabled)
                            {
                                break;
                            }
                            traceEnabled = true;
                            break;
                        }
                    }
            		
					if(!traceEnabled)
					{
						// The template, the title and the closing label at the end all come from
						// DiagnosticsCollection static members. None of them is written for a
						// format other than Html.
						builder.Append(DiagnosticsCollection.DumpTemplate);
					}
					
					builder.Append(DiagnosticsCollection.DumpTitle);
				}
			}
			catch{}
			
            ep.WriteLineToLog(StringDecoder.Decode("ᒯᓘᓛᓖᓊᓝᒼᓎᓛᓟᓎᓛᒮᓛᓛᓘᓛᒣᒉᒪᓋᓘᓞᓝᒉᓝᓘᒉᓏᓘᓛᓖᓊᓝᒉᓊᓕᓕᒉᓜᓎᓌᓝᓒᓘᓗᓜᒗ"));

			// Write all sections - Note, the order on the default section
			// is the order received - the sections appear in their original order
			try
			{
				if(sections != null)
				{
					// Sections render in array order, so a duplicate entry renders twice. Because
					// the whole loop sits in one try block, an exception escaping RenderSection
					// would stop all later sections, although RenderSection catches its own
					// errors.
					for(int index = 0; index < sections.Length; index++)
					{
						ServerErrorSection section = sections[index];
						builder.Append(this.RenderSection(format, exception, section, ignoreUnderscoreNames, sortSectionItems));
					}
				}
			}
			catch{}
		
            ep.WriteLineToLog(StringDecoder.Decode("ᒯᓘᓛᓖᓊᓝᒼᓎᓛᓟᓎᓛᒮᓛᓛᓘᓛᒣᒉᒪᓋᓘᓞᓝᒉᓝᓘᒉᒬᓕᓘᓜᓎᒉᒱᒽᒶᒵᒉᓜᓙᓊᓗᒉᓝᓊᓐᓜᒗᒗ"));

			// Output HTML tags
			try
			{
				if(format == MailFormat.Html)
				{
					builder.Append(DiagnosticsCollection.LabelText);
				}
			}
			catch{}
			
			// For Html, the result is the framing plus each rendered section; for text, it is just
			// the rendered sections concatenated.
			return builder.ToString();
		}


		/// <summary>
		/// Outputs ServerErrorMessage SECTIONS for Trace output
		/// </summary>
		internal string RenderSection(MailFormat format, Exception exception, ServerErrorSection section, bool ignoreUnderscoreNames, bool sortSectionItems)
        {
			// All output
            if(section == ServerErrorSection.All)
            {
                // All expands into ten fixed sections, in the order listed, by recursing with each
                // one and concatenating the results into a separate buffer.
                StringBuilder builder = new StringBuilder();
                
                builder.Append(this.RenderSection(format, exception, ServerErrorSection.Exception, ignoreUnderscoreNames, sortSectionItems));
                builder.Append(this.RenderSection(format, exception, ServerErrorSection.RequestInformation, ignoreUnderscoreNames, sortSectionItems));
                builder.Append(this.RenderSection(format, exception, ServerErrorSection.Trace, ignoreUnderscoreNames, sortSectionItems));
                builder.Append(this.RenderSection(format, exception, ServerErrorSection.Form, ignoreUnderscoreNames, sortSectionItems));
                builder.Append(this.RenderSection(format, exception, ServerErrorSection.QueryString, ignoreUnderscoreNames, sortSectionItems));
                builder.Append(this.RenderSection(format, exception, ServerErrorSection.Cookies, ignoreUnderscoreNames, sortSectionItems));
                builder.Append(this.RenderSection(format, exception, ServerErrorSection.ServerVariables, ignoreUnderscoreNames, sortSectionItems));
                builder.Append(this.RenderSection(format, exception, ServerErrorSection.Application, ignoreUnderscoreNames, sortSectionItems));
                builder.Append(this.RenderSection(format, exception, ServerErrorSection.Session, ignoreUnderscoreNames, sortSectionItems));
                builder.Append(this.RenderSection(format, exception, ServerErrorSection.Cache, ignoreUnderscoreNames, sortSectionItems));
                
                return builder.ToString();
            }


            // Output starts empty, so an exception swallowed by the catch below makes this section
            // contribute an empty string.
            string output = string.Empty;            
            // Shared by the Form, QueryString and ServerVariables cases. It stays null when there
            // is no current context, and that null is still passed to DiagnosticsCollection.
            NameValueCollection collection = null;
            Cache cache = null;
            

            try
            {
                HttpCookieCollection cookies;
                HttpApplicationState application;
                HttpSessionState session;

				switch(section)
                {
                    case ServerErrorSection.RequestInformation:
                        output = this.RenderRequestInformation(format, sortSectionItems);
                        break;

                    case ServerErrorSection.Cookies:        

                        // Each context-based case sets its source to null first and replaces it
                        // only when HttpContext.Current exists. Without a request, the collection
                        // is built from null rather than skipped.
                        cookies = null;
                        if(HttpContext.Current != null)
                        {
                            cookies = HttpContext.Current.Request.Cookies;
                        }

                        // Every collection-based case follows this pattern: Render for Html,
                        // ToString for any other format, a decoded section title, and both option
                        // flags passed through.
                        if(format == MailFormat.Html)
                        {
                            output = new DiagnosticsCollection(cookies, StringDecoder.Decode("ᒬᒸᒸᒴᒲᒮᒉᒿᒪᒵᒾᒮᒼ"), ignoreUnderscoreNames, sortSectionItems).Render();
                            
                        }
                        else
                        {
                            output = new DiagnosticsCollection(cookies, StringDecoder.Decode("ᒬᒸᒸᒴᒲᒮᒉᒿᒪᒵᒾᒮᒼ"), ignoreUnderscoreNames, sortSectionItems).ToString();
                        }

                        break;

                    case ServerErrorSection.Exception:
					     // The exception and trace helpers take no option flags, so
					     // IgnoreUnderscoreNames and SortSectionItems have no effect on those
					     // sections.
					     output = this.RenderException(format, exception);
                        break;

                    case ServerErrorSection.Form:
                        if(HttpContext.Current != null)
                        {
                            collection = HttpContext.Current.Request.Form;
                        }
                        if(format == MailFormat.Html)
                        {
                            output = new DiagnosticsCollection(collection, StringDecoder.Decode("ᒯᒸᒻᒶᒉᒭᒮᒽᒪᒲᒵᒼ"), ignoreUnderscoreNames, sortSectionItems).Render();
                        }
                        else
                        {
                            output = new DiagnosticsCollection(collection, StringDecoder.Decode("ᒯᒸᒻᒶᒉᒭᒮᒽᒪᒲᒵᒼ"), ignoreUnderscoreNames, sortSectionItems).ToString();
                        }

                        break;

                    case ServerErrorSection.QueryString:        

                        if(HttpContext.Current != null)
                        {
                            collection = HttpContext.Current.Request.QueryString;
                        }
                        if(format == MailFormat.Html)
                        {
                            output = new DiagnosticsCollection(collection, StringDecoder.Decode("ᒺᒾᒮᒻᓂᒼᒽᒻᒲᒷᒰᒉᒿᒪᒵᒾᒮᒼ"), ignoreUnderscoreNames, sortSectionItems).Render();
                        }
                        else
                        {
                            output = new DiagnosticsCollection(collection, StringDecoder.Decode("ᒺᒾᒮᒻᓂᒼᒽᒻᒲᒷᒰᒉᒿᒪᒵᒾᒮᒼ"), ignoreUnderscoreNames, sortSectionItems).ToString();
                        }

                        break;

                    case ServerErrorSection.ServerVariables:
                        if(HttpContext.Current != null)
                        {
                            collection = HttpContext.Current.Request.ServerVariables;
                        }
                        if(format == MailFormat.Html)
                        {
                            output = new DiagnosticsCollection(collection, StringDecoder.Decode("ᒼᒮᒻᒿᒮᒻᒉᒿᒪᒻᒲᒪᒫᒵᒮᒼ"), ignoreUnderscoreNames, sortSectionItems).Render();
                        }
                        else
                        {
                            output = new DiagnosticsCollection(collection, StringDecoder.Decode("ᒼᒮᒻᒿᒮᒻᒉᒿᒪᒻᒲᒪᒫᒵᒮᒼ"), ignoreUnderscoreNames, sortSectionItems).ToString();
                        }

                        break;

                    case ServerErrorSection.Application:
                        application = null;
                        if(HttpContext.Current != null)
                        {
                            application = HttpContext.Current.Application;
                        }
                        if(format == MailFormat.Html)
                        {
                            output = new DiagnosticsCollection(application, StringDecoder.Decode("ᒪᒹᒹᒵᒲᒬᒪᒽᒲᒸᒷᒉᒲᒷᒯᒸᒻᒶᒪᒽᒲᒸᒷ"), ignoreUnderscoreNames, sortSectionItems).Render();
                        }
                        else
                        {
                            output = new DiagnosticsCollection(application, StringDecoder.Decode("ᒪᒹᒹᒵᒲᒬᒪᒽᒲᒸᒷᒉᒲᒷᒯᒸᒻᒶᒪᒽᒲᒸᒷ"), ignoreUnderscoreNames, sortSectionItems).ToString();
                        }

                        break;

                    case ServerErrorSection.Cache:
                        if(HttpContext.Current != null)
                        {
                            cache = HttpContext.Current.Cache;
                        }
                        if(format == MailFormat.Html)
                        {
                            output = new DiagnosticsCollection(cache, StringDecoder.Decode("ᒬᒪᒬᒱᒮᒉᒲᒷᒯᒸᒻᒶᒪᒽᒲᒸᒷ"), ignoreUnderscoreNames, sortSectionItems).Render();
                        }
                        else
                        {
                            output = new DiagnosticsCollection(cache, StringDecoder.Decode("ᒬᒪᒬᒱᒮᒉᒲᒷᒯᒸᒻᒶᒪᒽᒲᒸᒷ"), ignoreUnderscoreNames, sortSectionItems).ToString();
                        }

                        break;

                    case ServerErrorSection.Session:
                        session = null;
                        if(HttpContext.Current != null)
                        {
                            session = HttpContext.Current.Session;
                        }
                        if(format == MailFormat.Html)
                        {
                            output = new DiagnosticsCollection(session, StringDecoder.Decode("ᒼᒮᒼᒼᒲᒸᒷᒉᒲᒷᒯᒸᒻᒶᒪᒽᒲᒸᒷ"), ignoreUnderscoreNames, sortSectionItems).Render();
                        }
                        else
                        {
                            output = new DiagnosticsCollection(session, StringDecoder.Decode("ᒼᒮᒼᒼᒲᒸᒷᒉᒲᒷᒯᒸᒻᒶᒪᒽᒲᒸᒷ"), ignoreUnderscoreNames, sortSectionItems).ToString();
                        }

                        break;

                    case ServerErrorSection.Trace:
                        output = this.RenderTrace(format);
                        break;

                    default:
                        // Reached by the two option values and by any other value without a case,
                        // including ones added to the enum later.
                        output = string.Empty;
                        break;
                }

            }
			catch{}
			
			return output;
		}


		/// <summary>
		/// Reads exception information and returns a string representation
		/// </summary>
		private string RenderException(MailFormat format, Exception exception)
        {
            NameValueCollection details = null;
			
			// Stop checking if nothing was passed
			if( exception == null )
			{
				// A null exception returns a fixed decoded string directly, without building a
				// collection.
				return StringDecoder.Decode("ᓄᒉᒮᓡᓌᓎᓙᓝᓒᓘᓗᒉᓒᓜᒉᓗᓞᓕᓕᒉᓆ");
			}
			

			// Get basic exception items
			if( exception != null )
			{
				

				details = new NameValueCollection();
				// Only the message entry gets MarkerPrefix on both its key and its value; the
				// other entries are added without it. Exception.ToString includes the type,
				// message, inner exceptions and stack trace.
				details.Add(DiagnosticsCollection.MarkerPrefix + StringDecoder.Decode("ᒶᓎᓜᓜᓊᓐᓎ"), StringDecoder.Decode("ᑶᑳ") + DiagnosticsCollection.MarkerPrefix + exception.ToString());
				// TargetSite and StackTrace are added only when they are non-null and not blank
				// after trimming, so whitespace-only values produce no row.
				if( exception.TargetSite != null && exception.TargetSite.ToString().Trim().Length > 0 )
				{
					details.Add(StringDecoder.Decode("ᒽᓊᓛᓐᓎᓝᒉᒼᓒᓝᓎ"), StringDecoder.Decode("ᑶᑳ") + exception.TargetSite);
				}
				if( exception.StackTrace != null && exception.StackTrace.Trim().Length > 0 )
				{
					details.Add(StringDecoder.Decode("ᒼᓝᓊᓌᓔᒽᓛᓊᓌᓎ"), StringDecoder.Decode("ᑶᑳ") + exception.StackTrace);
				}
				

				// GetStackFrames returns null when the trace has no frames.
				// NameValueCollection.Add(collection) appends every key and value pair, merging
				// values under keys that already exist.
				NameValueCollection frames = this.GetStackFrames(exception);
				if( frames != null )
				{
					details.Add(this.GetStackFrames(exception));
				}

			}
			

			// Output
			if(format == MailFormat.Html)
            {
				// Both option flags are fixed to false here, so exception rows are never filtered
				// or sorted.
				return new DiagnosticsCollection(details, StringDecoder.Decode("ᒮᓁᒬᒮᒹᒽᒲᒸᒷᒉᒭᒮᒽᒪᒲᒵᒼ"), false, false).Render();
            }
			else
            {
                return new DiagnosticsCollection(details, StringDecoder.Decode("ᒮᓁᒬᒮᒹᒽᒲᒸᒷᒉᒭᒮᒽᒪᒲᒵᒼ"), false, false).ToString();
            }
		}


		/// <summary>
		/// Returns the basic information about the current request.
		/// </summary>
		private string RenderRequestInformation(MailFormat format, bool sortSectionItems)
        {
			NameValueCollection details = null;
			// Without a current context, details stays null and the collection is built from null,
			// as the section cases do.
			HttpContext context = HttpContext.Current;
			if(context != null)
			{

				// Get basic error message info

				details = new NameValueCollection();
				
				string url = null;
				// Each row has its own try block, so a property that throws drops only its own
				// row. For example, if context.Session is null, the session row is lost and the
				// remaining rows are still added.
				try
				{
					url = context.Request.Url.AbsoluteUri;
					string renderedUrl = url;
					if(format == MailFormat.Html)
					{
						// The URL is HTML-encoded only for Html, because it is embedded twice
						// between decoded markup fragments. Text output keeps it raw.
						renderedUrl = HttpUtility.HtmlEncode(url);
					}
					details.Add(DiagnosticsCollection.MarkerPrefix + StringDecoder.Decode("ᒪᓋᓜᓘᓕᓞᓝᓎᒉᒾᓛᓒᒣ"), DiagnosticsCollection.MarkerPrefix + StringDecoder.Decode("ᒥᓊᒉᓑᓛᓎᓏᒦᒋ") + renderedUrl + StringDecoder.Decode("ᒋᒧ") + renderedUrl + StringDecoder.Decode("ᒥᒘᓊᒧ"));
				}
				catch{}

				
				try
				{
					// The request time is written twice, as local time and then converted with
					// ToUniversalTime. The date and time parts are joined by decoded separators.
					details.Add(DiagnosticsCollection.MarkerPrefix + StringDecoder.Decode("ᒽᓒᓖᓎᒉᓘᓏᒉᒻᓎᓚᓞᓎᓜᓝᒣᒉ"), DiagnosticsCollection.MarkerPrefix + DateTime.Now.ToShortDateString() + StringDecoder.Decode("ᒉ") + DateTime.Now.ToLongTimeString() + StringDecoder.Decode("ᒉᒑ") + DateTime.Now.ToUniversalTime().ToShortDateString() + StringDecoder.Decode("ᒉ") + DateTime.Now.ToUniversalTime().ToLongTimeString() + StringDecoder.Decode("ᒉᒾᒽᒬᒒ"));
				}
				catch{}
				
				try
				{
					details.Add(StringDecoder.Decode("ᒼᓎᓜᓜᓒᓘᓗᒉᒲᓍᒣᒉ"), context.Session.SessionID);
				}
				catch{}
				
				try
				{
					details.Add(StringDecoder.Decode("ᒻᓎᓚᓞᓎᓜᓝᒉᒽᓢᓙᓎᒣᒉ"), context.Request.HttpMethod);
				}
				catch{}

				try
				{
					details.Add(StringDecoder.Decode("ᒼᓝᓊᓝᓞᓜᒉᒬᓘᓍᓎᒣᒉ"), context.Response.StatusCode.ToString()); 
				}
				catch{}

				try
				{
					details.Add(StringDecoder.Decode("ᒻᓎᓚᓞᓎᓜᓝᒉᒮᓗᓌᓘᓍᓒᓗᓐᒣᒉ"), context.Request.ContentEncoding.HeaderName); 
				}
				catch{}

				try
				{
					details.Add(StringDecoder.Decode("ᒻᓎᓜᓙᓘᓗᓜᓎᒉᒮᓗᓌᓘᓍᓒᓗᓐᒣᒉ"), context.Response.ContentEncoding.HeaderName); 
				}
				catch{}

				try
				{
					// Environment.Version reports the version of the common language runtime that
					// is executing the code.
					details.Add(StringDecoder.Decode("ᒗᒷᒮᒽᒉᒯᓛᓊᓖᓎᓠᓘᓛᓔᒉᒿᓎᓛᓜᓒᓘᓗᒣᒉ"), Environment.Version.ToString());
				}
				catch{}

			}
			

			if(format == MailFormat.Html)
            {
				// Underscore filtering is always off for request information, while sorting
				// follows the caller's flag.
				return new DiagnosticsCollection(details, StringDecoder.Decode("ᒻᒮᒺᒾᒮᒼᒽᒉᒭᒮᒽᒪᒲᒵᒼ"), false, sortSectionItems).Render();
            }
			else
            {
                return new DiagnosticsCollection(details, StringDecoder.Decode("ᒻᒮᒺᒾᒮᒼᒽᒉᒭᒮᒽᒪᒲᒵᒼ"), false, sortSectionItems).ToString();
            }
		}


		/// <summary>
		/// trace.axd returns
		/// 
		/// Trace Information
		/// TraceMode="SortByTime"
		/// Trace Information
		/// TraceMode="SortByTime"
		/// 
		/// That is why we check if a length or 0 exists instead checking for
		/// message == null or ""
		/// </summary>
		private string RenderTrace(MailFormat format)
		{
			// Trace output is only available in HTML format
			if(format == MailFormat.Text)
			{
				// Text format returns a fixed decoded note right away, so no reflection or writer
				// is involved.
				return StringDecoder.Decode("ᓄᒉᓝᓛᓊᓌᓎᒉᓛᓎᓜᓞᓕᓝᓜᒉᓊᓛᓎᒉᓗᓘᓝᒉᓊᓟᓊᓒᓕᓊᓋᓕᓎᒉᓒᓗᒉᒶᓊᓒᓕᒯᓘᓛᓖᓊᓝᒗᒽᓎᓡᓝᒉᓏᓘᓛᓖᓊᓝᒉᓖᓘᓍᓎᒗᒉᓆᑶᑳᑶᑳ");
			}
			
			// Default result, kept when there is no context or trace object, or when the reflected
			// method is not found.
			string output = StringDecoder.Decode("ᒥᓙᒧᒥᓏᓘᓗᓝᒉᓌᓘᓕᓘᓛᒦᒌᓏᓏᒙᒙᒟᒟᒧᓄᒉᒾᓗᓊᓋᓕᓎᒉᓝᓘᒉᓊᓌᓌᓎᓜᓜᒉᓝᓑᓎᒉᒽᓛᓊᓌᓎᒬᓘᓗᓝᓎᓡᓝᒉᓘᓋᓓᓎᓌᓝᒗᒉᓆᒥᒘᓏᓘᓗᓝᒧᒥᒘᓙᒧ");
			
			// The trace context is rendered through reflection.
			
			if(HttpContext.Current != null && HttpContext.Current.Trace != null)
			{
				if(HttpContext.Current.Trace.IsEnabled)
				{
					Type traceType = HttpContext.Current.Trace.GetType();
					// Looks up a non-public instance method, by decoded name, on the runtime type
					// of the trace object, and calls it with a single HtmlTextWriter argument. The
					// writer is backed by a StringWriter, which is read back after the call.
					MethodInfo renderMethod = traceType.GetMethod(StringDecoder.Decode("ᒻᓎᓗᓍᓎᓛ"), BindingFlags.Instance | BindingFlags.NonPublic);
					if(renderMethod != null)
					{
						StringWriter stringWriter = new StringWriter();
						HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
						
						object[] arguments = new object[] 
										{
											htmlWriter
										};
					
						try
						{
							// MethodInfo.Invoke wraps exceptions from the target in
							// TargetInvocationException. The catch below embeds that exception's
							// full text in the returned markup.
							renderMethod.Invoke(HttpContext.Current.Trace, arguments);
							
							output = stringWriter.ToString().Trim();
							// Output is trimmed before this check, so a render that writes only
							// whitespace is replaced by a fixed message instead of returning
							// blank.
							if(output.Length == 0)
							{
								output = StringDecoder.Decode("ᒥᓙᒧᒥᓏᓘᓗᓝᒉᓌᓘᓕᓘᓛᒦᒌᓏᓏᒙᒙᒟᒟᒧᓄᒉᒷᓘᒉᓝᓛᓊᓌᓒᓗᓐᒉᓒᓗᓏᓘᓛᓖᓊᓝᓒᓘᓗᒉᓊᓟᓊᓒᓕᓊᓋᓕᓎᒉᓆᒥᒘᓏᓘᓗᓝᒧᒥᒘᓙᒧ");
							}
						}
						catch(Exception ex) 
						{
							output = StringDecoder.Decode("ᒥᓙᒧᒥᓏᓘᓗᓝᒉᓌᓘᓕᓘᓛᒦᒌᓏᓏᒙᒙᒟᒟᒧᒽᓑᓎᒉᓏᓘᓕᓕᓘᓠᓒᓗᓐᒉᓎᓡᓌᓎᓙᓝᓒᓘᓗᒉᓘᓌᓌᓞᓛᓛᓎᓍᒉᓠᓑᓒᓕᓎᒉᓊᓝᓝᓎᓖᓙᓝᓒᓗᓐᒉᓝᓘᒉᓊᓌᓌᓎᓜᓜᒉᓝᓑᓎᒉᒱᓝᓝᓙᒬᓘᓗᓝᓎᓡᓝᒉᒽᓛᓊᓌᓎᒬᓘᓗᓝᓎᓡᓝᒉᓘᓋᓓᓎᓌᓝᒣᒉ") + ex.ToString() + StringDecoder.Decode("ᒥᒘᓏᓘᓗᓝᒧᒥᒘᓙᒧ");
						}
					}
				}
				else
                {
					// generate error message
                    NameValueCollection message = new NameValueCollection();
                    // When tracing is disabled, a one-entry collection holding a decoded notice is
                    // rendered through Render with both flags off.
                    message.Add(StringDecoder.Decode("ᓄᒉᒽᓛᓊᓌᓒᓗᓐᒉᓒᓜᒉᓗᓘᓝᒉᓎᓗᓊᓋᓕᓎᓍᒉᓏᓘᓛᒉᓝᓑᓒᓜᒉᓠᓎᓋᒉᓊᓙᓙᓕᓒᓌᓊᓝᓒᓘᓗᒉᓆ"), StringDecoder.Decode("ᒖᒖ"));
                    output = new DiagnosticsCollection(message, StringDecoder.Decode("ᒽᓛᓊᓌᓎᒉᒲᓗᓏᓘᓛᓖᓊᓝᓒᓘᓗ"), false, false).Render();
				}
			}
			
			return output;
		}


		/// <summary>
		/// Returns the method, file and line number of each stack frame of the exception.
		/// </summary>
		private NameValueCollection GetStackFrames(Exception exception)
		{
			NameValueCollection frames = null;

			if( exception != null ) 
			{
				
				// Passing true asks StackTrace to capture file names and line numbers where symbol
				// information is available. Frame 0 is the most recent call, at the throw point.
				StackTrace stackTrace = new StackTrace(exception, true);
				// An exception that was never thrown has no frames, so null is returned and
				// RenderException adds nothing.
				if(stackTrace.FrameCount > 0)
				{
					frames = new NameValueCollection();
					for(int i = 0; i < stackTrace.FrameCount; i++)
                    {
						StackFrame frame = stackTrace.GetFrame(i);
						if(frame != null)
						{
							if(frame.GetMethod() != null && frame.GetMethod().Name != null)
							{
								// Keys repeat across frames, so NameValueCollection collects all
								// method names under one key, all file names under another and all
								// line numbers under a third. For example, three frames where only
								// two have a file give three method values but two file values,
								// and the pairing between frames is lost.
								frames.Add(StringDecoder.Decode("ᒶᓎᓝᓑᓘᓍ"), frame.GetMethod().Name);
							}
							if(frame.GetFileName() != null)
							{
								frames.Add(StringDecoder.Decode("ᒯᓒᓕᓎ"), frame.GetFileName());
							}
							// GetFileLineNumber returns 0 when the line is unknown, so only
							// positive line numbers are recorded.
							if(frame.GetFileLineNumber() > 0)
							{
								frames.Add(StringDecoder.Decode("ᒵᓒᓗᓎᒉᒷᓞᓖᓋᓎᓛ"), frame.GetFileLineNumber().ToString());
							}
						}
					}
				}
			}
			
			return frames;
		}
	}
}
