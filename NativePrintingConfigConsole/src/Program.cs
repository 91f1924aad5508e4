using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using log4net;
using NativePrintingConfigLib;
using log4net.Config;
using System.IO;
using System.Reflection;

namespace NativePrintingConfigConsole
{
    
    class Program
    {
        private static readonly ILog logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Maps command-line symbols to argument names and builds the help text. Matching is exact
        /// and case-sensitive, and arguments never take values.
        /// </summary>
        public class CommandHandler
        {
            public string Usage;
            private Dictionary<String, FArgument> args;
            /// <summary>
            /// Key is the prefixed symbol as typed, e.g. "--excel"; value is the name given to
            /// addNewArg.
            /// </summary>
            private Dictionary<String, String> searchCommand;

            //indicator, i.e., prefixed character
            public string ShortSymbol;
            public string LongSymbol;
                
            public CommandHandler()
            {
                args = new Dictionary<string, FArgument>();
                searchCommand = new Dictionary<string, string>();
                ShortSymbol = "-";
                LongSymbol = "--";
            }

            public void addNewArg(String name, FArgument arg)
            {
                // A later registration under the same name or symbol replaces the earlier one in
                // both dictionaries without any error.
                args[name] = arg;
                // Null or empty names are skipped, so an argument may have only a short form, only
                // a long form, or neither; with neither it appears in help but can never be
                // matched.
                if(arg.ShortName != null && arg.ShortName != "")
                {
                    // Keys include the prefix, so "-a" and "--all" are separate entries both
                    // mapping to "all". Short names longer than one letter ("ac", "ma") are
                    // matched whole, never split into single flags.
                    searchCommand[String.Format("{0}{1}", ShortSymbol, arg.ShortName)] = name;
                }
                if(arg.LongName != null && arg.LongName != "")
                {
                    searchCommand[String.Format("{0}{1}", LongSymbol, arg.LongName)] = name;
                }
            }

            public bool ContainsCommand(String cmd)
            {
                return searchCommand.ContainsKey(cmd);
            }

            /// <summary>
            /// Throws KeyNotFoundException for an unregistered symbol; call ContainsCommand first.
            /// </summary>
            public String GetCommand(String cmd)
            {
                return searchCommand[cmd];
            }

            /// <summary>
            /// Lists arguments in registration order. A missing short or long name still emits a
            /// tab so the later columns stay roughly aligned.
            /// </summary>
            public String GetHelpMessage()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("Usage: {0}\r\n", Usage);
                foreach(FArgument arg in args.Values)
                {
                    if(arg.ShortName != null && arg.ShortName != "")
                    {
                        sb.AppendFormat("{0}{1}", ShortSymbol, arg.ShortName);
                        sb.Append(",\t");
                    }else
                    {
                        sb.Append("\t");
                    }
                    if(arg.LongName != null && arg.LongName != "")
                    {
                        sb.AppendFormat("{0}{1}", LongSymbol, arg.LongName);
                        sb.Append(",\t");
                    }else
                    {
                        sb.Append("\t");
                    }
                    sb.AppendFormat("{0}\r\n", arg.HelpText);
                }
                return sb.ToString();
            }

        }

        public class FArgument
        {
            // symbol, -h
            public string ShortName;
            // symbol, --help
            public string LongName;
            // help message
            public string HelpText;
        }

        private static void RunAction(AddConfigType type)
        {
            switch(type)
            {
                case AddConfigType.ACROBAT:
                    AcrobatRegistryUtils.ProcessRegistryKeys();
                    break;
                case AddConfigType.EXCEL:
                    ExcelRegistryUtils.ProcessRegistryKeys();
                    break;
                case AddConfigType.IRFANVIEW:
                    IrfanViewUtils.ProcessRegistryKeys();
                    break;
                case AddConfigType.MISCAPP:
                    MiscAppRegistryUtils.ProcessRegistryKeys();
                    break;
                // Not reachable from Main, which never stores ALL, but kept so a caller passing
                // ALL gets the same four applications.
                case AddConfigType.ALL:
                    AcrobatRegistryUtils.ProcessRegistryKeys();
                    ExcelRegistryUtils.ProcessRegistryKeys();
                    IrfanViewUtils.ProcessRegistryKeys();
                    MiscAppRegistryUtils.ProcessRegistryKeys();
                    break;
                default:
                    break;
            }

            return;
        }

        static void Main(string[] args)
        {
            string configfile = "log4net.config";
            // The path is relative to the working directory, not the executable, and the file is
            // watched so logging changes apply while running.
            XmlConfigurator.ConfigureAndWatch(new System.IO.FileInfo(configfile));

            CommandHandler handler = new CommandHandler();
            handler.Usage = "NativePrintingConfigConsole [OPTION]\r\n" +
                "Add registries for ExtraFax Native Printing\r\n";
            Dictionary<AddConfigType, bool> command = new Dictionary<AddConfigType, bool>();

            FArgument allOption = new FArgument();
            allOption.HelpText = "add all the suggested registry values";
            allOption.ShortName = "a";
            allOption.LongName = "all";
            handler.addNewArg("all", allOption);
            
            FArgument excelOption = new FArgument();
            excelOption.HelpText = "only add those registry values for Microsoft Excel";
            excelOption.ShortName = "e";
            excelOption.LongName = "excel";
            handler.addNewArg("excel", excelOption);

            FArgument acrobatOption = new FArgument();
            acrobatOption.HelpText = "only add those registry values for Adobe Reader/Acrobat";
            acrobatOption.ShortName = "ac";
            acrobatOption.LongName = "acrobat";
            handler.addNewArg("acrobat", acrobatOption);

            FArgument irfanOption = new FArgument();
            irfanOption.HelpText = "only add those registry values for IrfanView";
            irfanOption.ShortName = "i";
            irfanOption.LongName = "irfanview";
            handler.addNewArg("irfanview", irfanOption);

            FArgument miscappOption = new FArgument();
            miscappOption.HelpText = "only add those registry values for miscellaneous applications";
            miscappOption.ShortName = "ma";
            miscappOption.LongName = "miscapp";
            handler.addNewArg("miscapp", miscappOption);

            FArgument helpOption = new FArgument();
            helpOption.HelpText = "disply this help and exit";
            helpOption.ShortName = "h";
            helpOption.LongName = "help";
            handler.addNewArg("help", helpOption);
            
            foreach (string a in args)
            {
                if(handler.ContainsCommand(a))
                {
                    string cmd = handler.GetCommand(a);
                    switch (cmd)
                    {
                        // "all" adds the four application types one by one instead of
                        // AddConfigType.ALL, so the de-duplication by key still holds and no
                        // application is processed twice when "all" is combined with a single
                        // option.
                        case "all":
                            if(!command.ContainsKey(AddConfigType.IRFANVIEW))
                            {
                                command.Add(AddConfigType.IRFANVIEW, true);
                            }
                            if(!command.ContainsKey(AddConfigType.EXCEL))
                            {
                                command.Add(AddConfigType.EXCEL, true);
                            }
                            if (!command.ContainsKey(AddConfigType.ACROBAT))
                            {
                                command.Add(AddConfigType.ACROBAT, true);
                            }
                            if(!command.ContainsKey(AddConfigType.MISCAPP))
                            {
                                command.Add(AddConfigType.MISCAPP, true);
                            }
                            break;
                        case "excel":
                            if(!command.ContainsKey(AddConfigType.EXCEL))
                                command.Add(AddConfigType.EXCEL, true);
                            break;
                        case "irfanview":
                            if(!command.ContainsKey(AddConfigType.IRFANVIEW))
                                command.Add(AddConfigType.IRFANVIEW, true);
                            break;
                        case "acrobat":
                            if(!command.ContainsKey(AddConfigType.ACROBAT))
                                command.Add(AddConfigType.ACROBAT, true);
                            break;
                        case "miscapp":
                            if(!command.ContainsKey(AddConfigType.MISCAPP))
                                command.Add(AddConfigType.MISCAPP, true);
                            break;
                        // Only "help" reaches this branch, because every other registered name has
                        // its own case; the help text is printed and nothing is processed, even if
                        // valid options came earlier.
                        default:
                            System.Console.WriteLine(handler.GetHelpMessage());
                            return;
                    }
                }else
                {
                    System.Console.WriteLine(handler.GetHelpMessage());
                    return;
                }
            }

            // Reached with no arguments at all; help is shown instead of doing nothing silently.
            if (command.Count == 0)
            {
                System.Console.WriteLine(handler.GetHelpMessage());
                return;
            }

            // Each selected application runs in its own try block, so one failure is logged and
            // the remaining applications are still processed. Dictionary key order is not
            // guaranteed, so the run order may differ from the order of the options.
            foreach (AddConfigType e in command.Keys)
            {
                try
                {
                    RunAction(e);
                }
                catch(Exception ex)
                {
                    // The exception message is logged as it is; the stack trace is not logged.
                    logger.Error(ex.Message);
                }
            }
        }
    }

    public enum AddConfigType
    {
        ALL,
        EXCEL,
        IRFANVIEW,
        ACROBAT,
        MISCAPP
    };
}
