/*
 * Parses command-line flags into a message, level, event ID and category, then writes one entry to
 * the Windows Application event log under a fixed source name. With no arguments, or with --help,
 * it prints the usage resource and returns before touching the log. The source is registered on
 * the first run, which can need elevated rights; a SecurityException there ends the program with a
 * hint. HTML tags are stripped from the message before it is written.
 */
using System;
using System.Diagnostics;
using System.Security;
using System.Text.RegularExpressions;

namespace eventvalvitro
{
    class Program
    {
        static void Main(string[] args)
        {
            bool showHelp = false;
            string eventSourceName = "Valvitro";
            string eventLog = "APPLICATION";

            // Params
            string msg = string.Empty;
            string lvl = string.Empty;
            string id = string.Empty;
            string cat = string.Empty;

            if (args.Length == 0)
            {
                showHelp = true;
            }
            else
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string param = args[i];
                    string paramValue = string.Empty;
                    // Each flag takes the next argument as its value, and a flag in last position
                    // gets an empty value. Values are also checked as flags, so "--d --help" both
                    // sets the message to "--help" and turns on help.
                    if (i + 1 < args.Length)
                    {
                        paramValue = args[i + 1];
                    }

                    // Unknown arguments fall to the default case and are ignored; a repeated flag
                    // keeps its last value.
                    switch (param.ToLower())
                    {
                        case "--help":
                            showHelp = true;
                            break;
                        case "--d":
                            msg = paramValue;
                            break;
                        case "--l":
                            lvl = paramValue;
                            break;
                        case "--id":
                            id = paramValue;
                            break;
                        case "--t":
                            cat = paramValue;
                            break;
                        default:
                            break;
                    }
                }
            }

            if (showHelp == true)
            {
                showUsage();
                return;
            }

            // Create the source, if it does not already exist.
            try
            {
                if (!EventLog.SourceExists(eventSourceName))
                {
                    // Registering binds the source to the Application log, and later runs skip
                    // this branch.
                    EventLog.CreateEventSource(eventSourceName, eventLog);
                }
            }
            catch (SecurityException secEx)
            {
                Console.WriteLine("\r\nA security error occurred, try running with elevated security permissions (Run as Administrator)." + "\r\n\r\n" + secEx.Message);
                return;
            }

            // Create an EventLogEntryType
            EventLogEntryType entryType = EventLogEntryType.Information;
            // An empty or unrecognised level keeps Information; "critical" and "error" both give
            // Error.
            switch (lvl.ToLower())
            {
                case "error":
                    entryType = EventLogEntryType.Error;
                    break;
                case "info":
                    entryType = EventLogEntryType.Information;
                    break;
                case "critical":
                    entryType = EventLogEntryType.Error;
                    break;
                case "warning":
                    entryType = EventLogEntryType.Warning;
                    break;
                default:
                    break;
            }

            // Create an integer for the EventID
            int eventID = 0;
            if (!string.IsNullOrEmpty(id))
            {
                // int.Parse throws on non-numeric or out-of-range text, and nothing here catches
                // it, so the entry is never written in that case.
                eventID = int.Parse(id);
            }

            // Create a category for EventID
            short category = 0;
            if (!string.IsNullOrEmpty(cat))
            {
                // Names are matched case-insensitively to categories 1 to 4; any other name leaves
                // 0.
                switch (cat.ToLower())
                {
                    case "server":
                        category = 1;
                        break;
                    case "monitoring":
                        category = 2;
                        break;
                    case "configuration":
                        category = 3;
                        break;
                    case "device":
                        category = 4;
                        break;
                    default:
                        break;
                }
            }

            // Strip HTML
            msg = StripHtml(msg);
                        
            // Log an entry to the event log.
            EventLog.WriteEntry(eventSourceName, msg, entryType, eventID, category);

            return;
        }

        static void showUsage()
        {
            Console.Write(eventvalvitro.Properties.Resources.Usage);
        }

        static string StripHtml(string source)
        {
            // NOTE : Mailserver supports only these two forms of HTML line breaks :
            // <br>, <br/>
            string result = source.Replace("<br/>", "\n");
            result = result.Replace("<br>", "\n");
            // Line breaks are replaced first so they survive this pattern, which deletes
            // everything from a '<' to the next '>'. For example, "a<br>b<b>c</b>" becomes "a", a
            // newline, then "bc".
            result = Regex.Replace(result, "<[^>]*>", string.Empty);
            return result;
        }
    }
}
