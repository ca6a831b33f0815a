using System;
using System.Text;
using System.Xml;

namespace ConsLib
{
    public class CommandLineFlagArg
    {
        public delegate bool flagArgFunc(CommandLineFlagArg flagDef);

        public string flag;           // Flag as it appears on command-line (but without the flag char)
        public string argDescription; // Argument description (if argument)
        public string argContent;     // Place-holder for processing argument content (if argument)
        public bool required;         // True if this argument is required
        public bool caseSens;         // True if this flag is case sensitive
        public bool hasContent;       // True if this flag argument has a non-whitespace following it
        public bool onlyOne;          // True if only one instance of this flag should ever appear in the command-line
        public bool presentInCmdLn;   // True if this flag argument is encountered in the command-line
        public bool presentInCfgFile; // True if this flag argument was provided in the config file
        public flagArgFunc handler = null; // Function to call to handle this type of flag argument

        public CommandLineFlagArg(string flagStr, string description, bool isRequired, bool isCaseSensitive, bool mustHaveContent, bool onlyOneAllowed, flagArgFunc argHandler)
        {
            this.presentInCmdLn = false;
            this.presentInCfgFile = false;

            // Case-insensitive flags are stored lower-cased so lookups can compare against the
            // lower-cased input.
            this.flag = isCaseSensitive ? flagStr : flagStr.ToLower();
            this.argDescription = description;
            this.required = isRequired;
            this.caseSens = isCaseSensitive;
            this.hasContent = mustHaveContent;
            this.onlyOne = onlyOneAllowed;
            this.handler = argHandler;
        }
    }

    public class CommandLineArg
    {
        public delegate bool cmdLineArgFunc(CommandLineArg argDef);

        public bool presentInCmdLn;   // True if this argument has been supplied
        public bool required;         // True if this argument is required
        public bool onlyOne;          // True if only one instance of this simple argument should ever appear in the command-line
        public bool ordered;          // True if the argument must appear in a specific ordinal position in the command-line
        public bool foundOnCmdLn;     // True if this argument is encountered in the command-line
        public bool presentInCfgFile; // True if this argument was provided in the config file
        public int order;             // Ordinal position that this argument must appear in (0-based)
        public string argDescription; // Argument description
        public string argContent;     // Place-holder for processing argument content
        public cmdLineArgFunc handler = null; // Function to call to handle this type of argument

        public CommandLineArg(bool isRequired, bool onlyOneAllowed, int oneBasedOrder, string description, cmdLineArgFunc argHandler)
        {
            this.presentInCmdLn = false;
            this.required = isRequired;
            this.onlyOne = onlyOneAllowed;
            this.foundOnCmdLn = false;
            this.presentInCfgFile = false;
            // oneBasedOrder 1 becomes position 0; 0 or below marks the argument as taking any
            // position.
            if (oneBasedOrder > 0)
            {
                this.ordered = true;
                this.order = oneBasedOrder - 1;
            }
            else
            {
                this.ordered = false;
                this.order = 0;
            }
            this.argDescription = description;
            this.handler = argHandler;
        }
    }

    public class CommandLine
    {
        private CommandLineArg[] sArgs;     // non-flag simple command-line arguments
        private CommandLineFlagArg[] fArgs; // flag-type command-line arguments
        private int simpleCount;            // number of simple/ordered command-line arguments that have been provided
        private int fArgDefCount = 0;       // number of flag command-line arguments defined
        private int sArgDefCount = 0;       // number of non-flag simple command-line arguments defined
        private Cns.CmdLnHelpOption helpType = Cns.CmdLnHelpOption.ErrorMessageOnly;

        public CommandLine(int numberOfFlagArgs, int numberOfSimpleArgTypes, Cns.CmdLnHelpOption helpOnError)
        {
            this.helpType = helpOnError;
            if (numberOfFlagArgs > 0) this.fArgs = new CommandLineFlagArg[numberOfFlagArgs];
            if (numberOfSimpleArgTypes > 0) this.sArgs = new CommandLineArg[numberOfSimpleArgTypes];
        }
        public bool DefineFlagArg(string flagStr, string description, bool isRequired, bool isCaseSensitive, bool mustHaveContent, bool onlyOneAllowed, CommandLineFlagArg.flagArgFunc argHandler)
        {
            // fArgs is null when the constructor got zero flag args, so calling this then throws
            // instead of reporting.
            if (this.fArgDefCount >= this.fArgs.Length)
            {
                Cns.ReportError("The program tried to define more flag arguments than it initialized.");
                return false;
            }

            this.fArgs[this.fArgDefCount] = new CommandLineFlagArg(flagStr, description, isRequired, isCaseSensitive, mustHaveContent, onlyOneAllowed, argHandler);
            this.fArgDefCount += 1;
            return true;
        }
        public bool DefineSimpleArg(bool isRequired, bool onlyOneAllowed, int oneBasedOrder, string contentDescription, CommandLineArg.cmdLineArgFunc argHandler)
        {
            // sArgs is null when the constructor got zero simple arg types, so calling this then
            // throws.
            if (this.sArgDefCount >= this.sArgs.Length)
            {
                Cns.ReportError("The program tried to define more simple arguments than it initialized.");
                return false;
            }

            this.sArgs[this.sArgDefCount] = new CommandLineArg(isRequired, onlyOneAllowed, oneBasedOrder, contentDescription, argHandler);
            this.sArgDefCount += 1;
            return true;
        }
        public bool ParseArgs(ref string[] args)
        {
            int x;
            char argChar;

            // first, make sure that the flag and simple arguments were all defined
            if (fArgDefCount > 0 && this.fArgs.Length > this.fArgDefCount)
            {
                Cns.ReportError("The application did not define all the flag arguments it set up.");
                return false;
            }
            if (this.sArgDefCount > 0 && this.sArgs != null && this.sArgDefCount < this.sArgs.Length)
            {
                Cns.ReportError("The application did not define all the simple arguments it set up.");
                return false;
            }
            // Positions restart at 0 for each parse, but the presentInCmdLn marks on definitions
            // are not cleared.
            this.simpleCount = 0;

            // cycle through all arguments, using the <command-line> definitions to parse and qualify them
            for (x = 0; x < args.Length; x++)
            {
                Console.WriteLine("Argument #" + (x + 1).ToString() + ": " + args[x]);

                if (args[x].Length == 0)
                {
                    Cns.ReportCmdLnError("Illegal command-line argument: ''.", this.helpType);
                    return false;
                }
                argChar = args[x][0];
                if (argChar == '>' || argChar == '<' || argChar == '|')
                {
                    // always ignore Console redirection characters (and a separate redirection target)
                    if (args[x].Length < 2) x++;
                    continue;
                }
                if (argChar == '/' || argChar == '-')
                {
                    if (args[x].Length < 2)
                    {
                        Cns.ReportCmdLnError("Illegal command-line argument: '" + args[x] + "'.", this.helpType);
                        return false;
                    }
                    // parseFlag returns the index of the last token it consumed, or a negative
                    // code; the loop's x++ then moves past any content token it took.
                    x = parseFlag(x, args[x], (x + 1 < args.Length ? args[x + 1] : null));
                    if (x < 0)
                    {
                        // -7 is the help request code from parseFlag ("/?" or "/help"); every
                        // other negative value has already been reported.
                        if (x == -7) Cns.ShowCmdLineHelp();
                        return false;
                    }
                }
                else
                {
                    if (!parseSimpleArg(args[x])) return false;
                }
            }

            // check to make sure that all required arguments were provided
            int missing = 0;
            StringBuilder sb = new StringBuilder();
            // Required flags are checked only against the command line; one supplied only in the
            // config file still counts as missing here.
            if (this.fArgs != null) for (x = 0; x < this.fArgs.Length; x++)
                {
                    if (this.fArgs[x].required && !this.fArgs[x].presentInCmdLn)
                    {
                        if (missing > 0) sb.Append(", ");
                        missing++;
                        sb.Append("Flag argument /");
                        sb.Append(this.fArgs[x].flag);
                    }
                }
            if (this.sArgs != null) for (x = 0; x < this.sArgs.Length; x++)
                {
                    if (sArgs[x].required && !sArgs[x].presentInCmdLn)
                    {
                        if (missing > 0) sb.Append(", ");
                        missing++;
                        sb.Append(sArgs[x].argDescription);
                        sb.Append(" simple argument");
                    }
                }
            if (missing > 0)
            {
                string prefix;
                // Chooses singular or plural wording; the list is comma-separated in definition
                // order, flags before simple arguments.
                if (missing < 2)
                    prefix = "The following required argument was missing:\r\n    ";
                else
                    prefix = "The following " + missing.ToString() + " required arguments were missing:\r\n    ";
                Cns.ReportCmdLnError(prefix + sb.ToString(), helpType);
                return false;
            }

            return true;
        }
        private int parseFlag(int x, string arg, string nextArg)
        {
            string flagStr, flagCase, flagContent;
            int ic;
            CommandLineFlagArg fDef = null;

            // first, identify this as some type of command-line flag argument (/xxx[:content])
            if (this.fArgs == null)
                return this.parseSimpleArg(arg) ? x : -1;

            // now sort out the flag string (and any content)
            flagContent = null;
            ic = arg.IndexOf(':');
            if (ic == -1)
            {
                // ':' wins over '=' and ' ', so in "/a=b:c" the flag is "a=b" and the content "c".
                ic = arg.IndexOf('=');
                if (ic == -1) ic = arg.IndexOf(' ');
            }
            if (ic == -1)
            {
                flagStr = arg.Substring(1);
            }
            else
            {
                // ic is the separator index; the post-increment makes the length ic-1 (skipping
                // the leading flag char) and leaves ic pointing just past the separator. Example:
                // "/out:a.txt" has ':' at 4, giving flag "out" and content "a.txt".
                flagStr = arg.Substring(1, ic++ - 1);
                // A separator at the end, as in "/out:", leaves flagContent null, so a content
                // flag then takes the next token instead.
                if (arg.Length > ic) flagContent = arg.Substring(ic);
            }
            flagCase = flagStr.ToLower();

            // see if the user is requesting help
            if (flagCase == "?" || flagCase == "help") return -7;

            // see if the flag argument is one that we should identify
            for (ic = 0; ic < this.fArgs.Length; ic++)
            {
                if (fArgs[ic].caseSens)
                {
                    if (flagStr == fArgs[ic].flag)
                    {
                        fDef = fArgs[ic]; // found it
                        break;
                    }
                }
                else
                {
                    if (flagCase == fArgs[ic].flag)
                    {
                        fDef = fArgs[ic]; // found it
                        break;
                    }
                }
            }
            if (fDef == null)
            {
                Cns.ReportCmdLnError("Unrecognized flag argument: '" + arg + "'.", this.helpType);
                return -1;
            }
            // Duplicates are rejected only for onlyOne flags; otherwise a repeat overwrites
            // argContent and calls the handler again.
            if (fDef.presentInCmdLn && fDef.onlyOne)
            {
                Cns.ReportCmdLnError("More than one '/" + flagStr + "' flag argument presentInCmdLn (only one allowed).", this.helpType);
                return -1;
            }
            // Set before the handler runs, so a flag whose handler fails still counts as present.
            fDef.presentInCmdLn = true;

            // now see if we need to handle any flag contents
            if (fDef.hasContent)
            {
                if (flagContent == null)
                {
                    // if we still haven't found a content for this flag, look for next command-line argument
                    if (nextArg == null)
                    {
                        Cns.ReportCmdLnError("Could not find the content associated with the '/" + flagStr + "' argument.", this.helpType);
                        return -1;
                    }
                    flagContent = nextArg;
                    // The next token is consumed as content even if it starts with '/' or '-'.
                    x += 1; // let outer loop know we've already processed the next simple command-line argument
                }

                // store the flag content in the definition (so that it will be available in the handler)
                fDef.argContent = flagContent;
            }

            // call the handler for this flag argument
            if (fDef.handler != null && !fDef.handler(fDef))
            {
                string contentMsg;
                if (flagContent == null)
                    contentMsg = " (no content).";
                else
                    contentMsg = " content: '" + flagContent + "'.";
                Cns.ReportCmdLnError("Handler failed for the /" + flagStr + contentMsg, this.helpType);
                return -1;
            }

            return x; // return the current pointer to the command-line argument list
        }
        private bool parseSimpleArg(string arg)
        {
            CommandLineArg argDef = null;
            int ic;

            // first, make sure there are simple arguments defined
            if (this.sArgs == null)
            {
                Cns.ReportCmdLnError("No information is available to parse argument: '" + arg + "'.", this.helpType);
                return false;
            }

            // figure out what type of simple argument this is
            for (ic = 0; ic < this.sArgs.Length; ic++)
            {
                // see if this is an unordered argument, or the ordered argument expected at this position
                if (!this.sArgs[ic].ordered || this.sArgs[ic].order == this.simpleCount)
                {
                    argDef = this.sArgs[ic]; // found it
                    break;
                }
            }
            if (argDef == null)
            {
                Cns.ReportCmdLnError("Could not identify this argument: '" + arg + "'.", this.helpType);
                return false;
            }
            if (argDef.presentInCmdLn && argDef.onlyOne)
            {
                Cns.ReportCmdLnError("More than one '" + argDef.argDescription + "' argument present (only one allowed).", this.helpType);
                return false;
            }

            // store the argument content for handling
            argDef.presentInCmdLn = true;
            argDef.argContent = arg;

            // call the handler for this argument
            if (argDef.handler != null && !argDef.handler(argDef))
            {
                Cns.ReportCmdLnError("Handler failed for the command-line argument: '" + arg + "'.", this.helpType);
                return false;
            }

            // Counts only accepted simple arguments; this is the 0-based position matched against
            // each ordered definition's order.
            this.simpleCount += 1;
            return true;
        }
        /// <summary>
        /// Each node with a 'flag' attribute is a flag; any other node is a simple argument with an
        /// optional 'order'. Processing stops at the first failure, and an empty list returns true.
        /// </summary>
        public bool parseConfigArgs(XmlNodeList cmdArgList)
        {
            for (int x = 0; x < cmdArgList.Count; x++)
            {
                XmlNode xn = cmdArgList[x];
                XmlAttribute xa;

                xa = xn.Attributes["flag"];
                if (xa != null)
                {
                    if (!parseConfigFlagArg(xa.Value, xn.InnerText)) return false;
                }
                else
                {   // this must be a <const> argument node (either an argument, or an unrecognized element)
                    // Without an 'order' attribute the order is 0, which matches an argument
                    // defined with oneBasedOrder 1 as well as any unordered one.
                    int order = 0;
                    xa = xn.Attributes["order"];
                    if (xa != null)
                    {
                        string ostr = xa.Value;
                        if (ostr != null)
                        {
                            // The config order is compared directly with the stored 0-based order,
                            // so order="0" means the first position.
                            if (!int.TryParse(ostr, out order))
                            {
                                Cns.ReportError("An 'order' attribute appeared with invalid content in the config file (order=\"" + ostr + "\").");
                                return false;
                            }
                        }
                        else
                        {
                            Cns.ReportError("An 'order' attribute appeared without any content in the config file.");
                            return false;
                        }
                    }
                    if (!parseSimpleConfigArg(xn.InnerText, order)) return false;
                }
            }
            return true;
        }
        private bool parseConfigFlagArg(string flag, string content)
        {
            CommandLineFlagArg fDef = null;
            string iFlag;
            int ic;

            // first, make sure there are text flag arguments defined
            if (this.fArgs == null)
            {
                Cns.ReportError("Config file specified a command-line flag argument (/" + flag + "), but no flag arguments are defined.");
                return false;
            }
            if (flag == null || flag.Length < 1)
            {
                Cns.ReportError("Config file contained a <cmdArg> element with an empty 'flag' attribute");
                return false;
            }

            // see if the flag argument is one that we should identify
            iFlag = flag.ToLower();
            // The loop leaves fDef on the last definition when nothing matches, so the index check
            // below decides the match, not fDef.
            for (ic = 0; ic < this.fArgs.Length; ic++)
            {
                fDef = fArgs[ic];
                if (fDef.caseSens)
                {
                    if (flag == fDef.flag) break; // found it
                }
                else
                {
                    if (iFlag == fDef.flag) break; // found it
                }
            }
            if (ic >= this.fArgs.Length)
            {
                Cns.ReportError("Unrecognized flag argument in config file: /" + flag + ".");
                return false;
            }
            // A command-line value takes precedence; the config entry is skipped without calling
            // the handler, whatever onlyOne says.
            if (fDef.presentInCmdLn)
            {
                // this flag argument was already provided as a command-line argument; ignore it!
                return true;
            }
            fDef.presentInCfgFile = true;

            // now see if we need to handle any flag contents
            if (fDef.hasContent)
            {
                // Content is required only when the flag definition expects content; otherwise
                // InnerText is passed to the handler only through the error message.
                if (content == null || content.Length < 1)
                {
                    Cns.ReportError("A /" + flag + " command-line argument in the config file is missing required content.");
                    return false;
                }

                // store the flag content in the definition (so that it will be available in the handler)
                fDef.argContent = content;
            }

            // call the handler for this flag argument
            if (fDef.handler != null && !fDef.handler(fDef))
            {
                string contentMsg;
                if (content == null)
                    contentMsg = " (with no content).";
                else
                    contentMsg = " with content: '" + content + "'.";
                Cns.ReportError("Handler failed for the config-file /" + flag + contentMsg);
                return false;
            }

            return true;
        }
        private bool parseSimpleConfigArg(string arg, int order)
        {
            CommandLineArg argDef = null;
            int ic;

            // first, make sure there are simple arguments defined
            if (this.sArgs == null)
            {
                Cns.ReportError("No information is available to parse config-file simple command-line argument: '" + arg + "'.");
                return false;
            }

            // figure out what type of simple argument this is
            for (ic = 0; ic < this.sArgs.Length; ic++)
            {
                argDef = sArgs[ic];
                if (!argDef.ordered || argDef.order == order) break; // found it
            }
            if (ic >= this.sArgs.Length)
            {
                Cns.ReportError("Could not identify this command-line argument in the config-file: '" + arg + "'.");
                return false;
            }
            // Unlike flags, a simple argument already given on the command line is overridden by
            // the config file unless it is onlyOne.
            if (argDef.presentInCmdLn && argDef.onlyOne)
            {
                // none of these arguments are valid, because only one is allowed, and the command-line arg version was provided
                return true;
            }
            // presentInCmdLn is not set, so config-file simple arguments do not satisfy the
            // required check in ParseArgs.
            argDef.presentInCfgFile = true;

            // store the argument content for handling
            argDef.argContent = arg;

            // call the handler for this argument
            if (argDef.handler != null && !argDef.handler(argDef))
            {
                Cns.ReportError("Handler failed for the config-file command-line argument: '" + arg + "'.");
                return false;
            }

            return true;
        }
    }
}
