using System;

namespace WirelessWizard
{
    /// <summary>
    /// What an APWorker job is doing on a node, handed to APWorker.OnWorkChange.
    /// </summary>
    public class WorkItemEventArgs : EventArgs
    {
        private string message;

        public WorkItemEventArgs(string message)
        {
            this.message = message;
        }

        public string Message
        {
            get { return message; }
        }
    }
}
