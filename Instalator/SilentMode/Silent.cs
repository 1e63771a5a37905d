/*
 * Entry point of silent mode. The constructor parses the command line, and Process builds a chain
 * of SelectItems, DownloadItems and InstallItems to match the command, then starts it. The chain
 * always begins with SelectItems, which is given null. Download stops after downloading, Install
 * skips downloading, and DownloadAndInstall runs all three steps. When parsing fails Process does
 * nothing, and ParsingResult.Success tells callers which case occurred.
 */
using Instalator.Commons;
using Instalator.Model;
using InstalatorCore.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Instalator.SilentMode
{
    class Silent
    {
        public ParseResult ParsingResult { get; set; }

        private ResponsiblityApprover _selectItems;
        private ResponsiblityApprover _downloadItems;
        private ResponsiblityApprover _installItems;

        public Silent(string commandLine)
        {
            ParsingResult = ParseCommandLine(commandLine);
        }

        public void Process()
        {
            if (ParsingResult.Success)
            {
                // Marks the application as running silently, under the key "silent".
                Application.Current.Properties.Add("silent", true);

                _selectItems = new SelectItems(ParsingResult.ProgramNames);
                _downloadItems = new DownloadItems();
                _installItems = new InstallItems();

                switch (ParsingResult.CommandType)
                {
                    case CommandType.Download:
                        _selectItems.SetSuccessor(_downloadItems);
                        break;
                    case CommandType.Install:
                        _selectItems.SetSuccessor(_installItems);
                        break;
                    case CommandType.DownloadAndInstall:
                        _selectItems.SetSuccessor(_downloadItems);
                        _downloadItems.SetSuccessor(_installItems);

                        break;
                }

                _selectItems.ProcessRequest(null);
            }
        }

        private ParseResult ParseCommandLine(string commandLine)
        {
            // Only the first match is used. For "/install=a,b", group 1 is "install" and group 2
            // is "a,b", and because \S+ stops at whitespace the name list holds no spaces.
            Regex rx = new Regex(@"/(downloadandinstall|download|install)=(\S+)", RegexOptions.IgnoreCase);
            var match = rx.Match(commandLine);
            if (match.Success && match.Groups.Count == 3)
            {
                bool success;

                // Case-insensitive parsing maps the matched word onto CommandType, so
                // "DOWNLOADANDINSTALL" gives DownloadAndInstall.
                success = System.Enum.TryParse(match.Groups[1].Value, true, out CommandType commandType);

                // Empty entries are dropped, so "/download=,," leaves no names and the result is a
                // failure.
                var programNames = match.Groups[2].Value.Split(new string[] { ",", }, System.StringSplitOptions.RemoveEmptyEntries);

                if (success && programNames.Length > 0)
                {
                    return new ParseResult(true, commandType, programNames.ToList());
                }
            }

            return new ParseResult(false);
        }

        internal enum CommandType
        {
            Install,
            Download,
            DownloadAndInstall
        }

        internal class ParseResult
        {
            public bool Success { get; set; }
            public CommandType CommandType { get; set; }
            public List<string> ProgramNames { get; set; }

            public ParseResult(bool success)
            {
                Success = success;
            }

            public ParseResult(bool success, CommandType commandType, List<string> programNames)
            {
                Success = success;
                CommandType = commandType;
                ProgramNames = programNames;
            }
        }
    }
}
