/*
 * Describes one deployment step: an optional file or folder copy, then running a program, then
 * judging its exit code. A Command round-trips through XML via GetXmlElement and LoadXml, which
 * use the same eight child element names. Execute calls Copy first, runs the executable with
 * environment variables expanded, and stores the exit code in returnCode. isSuccessReturnCode and
 * ShouldProceed read that stored code, so their answers only mean something after Execute has run.
 */
using System;
using System.Xml;
using ElreVan.Policy.Utilities;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;

namespace ElreVan.Policy
{
    public class Command
    {
        /// <summary>
        /// Exit code of the last Execute call, and zero before the first one.
        /// </summary>
        private int returnCode;
        private string executer;
        private string fileOrFolderPath;
        private string copyTo;
        private string arguments;
        private CopyOption copyOption;
        private bool runInteractively;
        /// <summary>
        /// Comma-separated integer exit codes that count as success. An empty string accepts any
        /// code.
        /// </summary>
        private string successCode;
        /// <summary>
        /// When true, ShouldProceed reports false after an unsuccessful run.
        /// </summary>
        private bool quitOnFailure = false;

        public int ReturnCode
        {
            get { return returnCode; }
            set { returnCode = value; }
        }

        public string Executer
        {
            get { return executer; }
            set { executer = value; }
        }

        public string FileOrFolderPath
        {
            get { return fileOrFolderPath; }
            set { fileOrFolderPath = value; }
        }

        public string CopyTo
        {
            get { return copyTo; }
            set { copyTo = value; }
        }

        public string Arguments
        {
            get { return arguments; }
            set { arguments = value; }
        }

        public CopyOption FileCopyOption
        {
            get { return copyOption; }
            set { copyOption = value; }
        }

        public bool RunInteractively
        {
            get { return runInteractively; }
            set { runInteractively = value; }
        }

        public string SuccessCode
        {
            get { return successCode; }
            set { successCode = value; }
        }

        public bool QuitOnFailure
        {
            get { return quitOnFailure; }
            set { quitOnFailure = value; }
        }

        /// <summary>
        /// Builds a Command element from the given document but does not attach it, so the caller
        /// must append it.
        /// </summary>
        public XmlElement GetXmlElement(XmlDocument xmlDocument)
        {
            XmlElement commandElement = xmlDocument.CreateElement("Command");
            XmlWrapper.AddElement(xmlDocument, commandElement, "Executer", this.Executer);
            XmlWrapper.AddElement(xmlDocument, commandElement, "Arguments", this.Arguments);
            XmlWrapper.AddElement(xmlDocument, commandElement, "FileCopyOption", this.FileCopyOption.ToString());
            XmlWrapper.AddElement(xmlDocument, commandElement, "FileOrFolderPath", this.FileOrFolderPath);
            XmlWrapper.AddElement(xmlDocument, commandElement, "CopyTo", this.CopyTo);
            XmlWrapper.AddElement(xmlDocument, commandElement, "RunInteractively", this.RunInteractively.ToString());
            XmlWrapper.AddElement(xmlDocument, commandElement, "SuccessCode", this.SuccessCode.ToString());
            XmlWrapper.AddElement(xmlDocument, commandElement, "QuitOnFailure", this.QuitOnFailure.ToString());
            
            return commandElement;
        }

        /// <summary>
        /// Takes the first descendant with each tag name. A missing element makes Item(0) return
        /// null, and the InnerText access then throws. FileCopyOption must name a CopyOption
        /// member, and RunInteractively and QuitOnFailure must parse as True or False.
        /// </summary>
        public static Command LoadXml(XmlElement xmlElement)
        {
            Command command = new Command();
            command.Executer = xmlElement.GetElementsByTagName("Executer").Item(0).InnerText;
            command.Arguments = xmlElement.GetElementsByTagName("Arguments").Item(0).InnerText;
            command.FileCopyOption = (CopyOption)Enum.Parse(typeof(CopyOption), xmlElement.GetElementsByTagName("FileCopyOption").Item(0).InnerText);
            command.FileOrFolderPath = xmlElement.GetElementsByTagName("FileOrFolderPath").Item(0).InnerText;
            command.CopyTo = xmlElement.GetElementsByTagName("CopyTo").Item(0).InnerText;
            command.RunInteractively = Boolean.Parse(xmlElement.GetElementsByTagName("RunInteractively").Item(0).InnerText);
            command.SuccessCode = xmlElement.GetElementsByTagName("SuccessCode").Item(0).InnerText;
            command.QuitOnFailure = Boolean.Parse(xmlElement.GetElementsByTagName("QuitOnFailure").Item(0).InnerText);

            return command;
        }

        //This method expands all environment variables  assuming the executor run in admin context to make 
        //sure all hard coded paths on the file system will expand to their right % values
        public bool Execute()
        {
            // Copy runs before the process starts, so the executable or its inputs can be among
            // the copied files. A copy failure propagates, and the process is then never started.
            Tracer.LogEntrace();
            //try to copy incase we have something to copy
            Copy();

            //actually execute 
            returnCode = ProcessClass.Execute(Environment.ExpandEnvironmentVariables(Executer), Environment.ExpandEnvironmentVariables(Arguments), TimeSpan.FromHours(1), RunInteractively);

            // Judged against the code just stored, so the SuccessCode list alone decides the
            // returned value.
            bool isSuccessful = isSuccessReturnCode();

            Tracer.LogExit(isSuccessful);

            return isSuccessful;
        }

        /// <summary>
        /// Does nothing when FileCopyOption is neither CopyFile nor CopyFolder. Any failure is
        /// written to the event log with the unexpanded paths and then rethrown.
        /// </summary>
        public void Copy()
        {
            Tracer.LogEntrace();
            try
            {
                if (this.FileCopyOption.Equals(CopyOption.CopyFile))
                {
                    string sourceFilePath = Environment.ExpandEnvironmentVariables(this.FileOrFolderPath);

                    string destinationFilePath = Environment.ExpandEnvironmentVariables(this.CopyTo);

                    // A CopyTo ending in a separator has no file name, so the source's name is
                    // appended. For example, source C:\Src\a.msi with CopyTo C:\Pkg\ gives
                    // C:\Pkg\a.msi.
                    if (String.IsNullOrEmpty(Path.GetFileName(destinationFilePath)))
                    {
                        destinationFilePath = Path.Combine(destinationFilePath, Path.GetFileName(sourceFilePath));
                    }

                    // File.Copy does not create missing folders, so the destination folder chain
                    // is created first. The true argument overwrites an existing file.
                    Directory.CreateDirectory(Path.GetDirectoryName(destinationFilePath));

                    File.Copy(sourceFilePath, destinationFilePath, true);
                }
                else if (this.FileCopyOption.Equals(CopyOption.CopyFolder))
                {
                    FileUtil.CopyFolder(Environment.ExpandEnvironmentVariables(fileOrFolderPath), Environment.ExpandEnvironmentVariables(this.CopyTo));
                }
            }
            catch
            {
                Logger.Log(String.Format("Copy operation failed while copying files from {0} to {1}", this.FileOrFolderPath, this.CopyTo), EventLogEntryType.Error);
                throw;
            }
            Tracer.LogExit();
        }

        /// <summary>
        /// Returns true unless QuitOnFailure is set and the stored exit code is not in the success
        /// list.
        /// </summary>
        public bool ShouldProceed()
        {
            Tracer.LogEntrace();
            bool result = true;
            if (this.QuitOnFailure)
                result = isSuccessReturnCode();

            Tracer.LogExit(result);
            return result;
        }

        /// <summary>
        /// Checks the stored exit code against each comma-separated entry. For example, SuccessCode
        /// "0,3010" with returnCode 3010 matches on the second entry. Int32.Parse accepts spaces
        /// around an entry, as in "0, 3010", but throws on an empty entry such as "0,,1".
        /// </summary>
        private bool isSuccessReturnCode()
        {
            Tracer.LogEntrace();

            bool success = false;
            if (this.SuccessCode == "")
            {
                //default to success
                success = true;
            }
            else
            {
                string[] successCodes = this.SuccessCode.Split(',');
                foreach (string code in successCodes)
                {
                    if (Int32.Parse(code) == returnCode)
                    {
                        success = true;
                        break;
                    }
                }
            }

            Tracer.LogExit(success);

            return success;
        }

    }



}
