// Stand-in for Siemens.Automation.Setup.Core.OperationProgressEventArgs of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// Progress of an operation about an item of type <typeparamref name="T"/>.
    /// </summary>
    public class OperationProgressEventArgs<T> : OperationProgressEventArgs
    {
        /// <summary>Creates the progress information.</summary>
        public OperationProgressEventArgs(string message, int progress, T data)
            : base(message, progress)
        {
            Data = data;
        }

        /// <summary>The item the progress is about.</summary>
        public T Data { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} ({1})", base.ToString(), Data);
        }
    }
}
