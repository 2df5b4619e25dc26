// Stands in for the host's message handler and automation libraries, which are not available
// here. Messages are shown as one line on standard error; their texts belong to the host.
using System;
using System.Collections.Generic;

namespace torneTec.Common.MessageHandler
{
    public enum Severity
    {
        Error,
        Fatal
    }

    public enum DialogFormat
    {
        OK,
        Temporary
    }

    public class BaseMessage
    {
        private readonly List<string> parameters = new List<string>();

        public BaseMessage(Severity severity)
        {
            Severity = severity;
        }

        public string ModuleName { get; set; }
        public int MainModuleNumber { get; set; }
        public int SubModuleNumber { get; set; }
        public int MessageCode { get; set; }
        public Severity Severity { get; set; }
        public DialogFormat DialogFormat { get; set; }

        public List<string> Parameters
        {
            get { return parameters; }
        }

        public void AddParameter(string parameter)
        {
            parameters.Add(parameter);
        }
    }

    public interface IMessageHandler
    {
        void InitializeMessageHandler(int mainModuleNumber, int subModuleNumber, string moduleName);
        void SubmitAndForgetChildMessage(int messageCode, Severity severity, DialogFormat dialogFormat, List<string> parameters, object parentMessage);
    }
}

namespace torneTec.Common.MessageHandler.DotNetAdapter
{
    public class MessageHandlerBase : IMessageHandler
    {
        private string moduleName;
        private int mainModuleNumber;
        private int subModuleNumber;

        public void InitializeMessageHandler(int mainModuleNumber, int subModuleNumber, string moduleName)
        {
            this.mainModuleNumber = mainModuleNumber;
            this.subModuleNumber = subModuleNumber;
            this.moduleName = moduleName;
        }

        public void SubmitAndForgetChildMessage(int messageCode, Severity severity, DialogFormat dialogFormat, List<string> parameters, object parentMessage)
        {
            Console.Error.WriteLine("{0} {1}.{2}.{3} {4} {5} [{6}]", moduleName, mainModuleNumber, subModuleNumber,
                messageCode, severity, dialogFormat, string.Join(", ", parameters ?? new List<string>()));
        }
    }
}

namespace torneTec.Common.Automation
{
    public static class AutomationFlag
    {
        /// <summary>
        /// False until the host says that it runs under automation.
        /// </summary>
        public static bool IsAutomated { get; set; }
    }
}
