// Stand-in for Siemens.Automation.Setup.Core.OperationResult of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// Result of an operation with an optional error message; it failed when it has an error message
    /// (derived classes decide otherwise by overriding GetFailed).
    /// </summary>
    public class OperationResult<T>
    {
        #region private members
        private T m_Result;
        private readonly string m_ErrorMessage;
        #endregion

        #region construction
        /// <summary>A result without error.</summary>
        public OperationResult(T result)
            : this(result, null)
        {
        }

        /// <summary>A result with an error message.</summary>
        public OperationResult(T result, string errorMessage)
        {
            m_Result = result;
            m_ErrorMessage = errorMessage;
        }
        #endregion

        #region properties
        /// <summary>The result value.</summary>
        public T Result
        {
            get { return GetResult(); }
        }

        /// <summary>The error message (null if none).</summary>
        public string ErrorMessage
        {
            get { return GetErrorMessage(); }
        }

        /// <summary>True if the operation failed.</summary>
        public bool Failed
        {
            get { return GetFailed(); }
        }
        #endregion

        #region methods
        /// <summary>Returns the result value.</summary>
        public T GetResult()
        {
            return m_Result;
        }

        /// <summary>Changes the result value.</summary>
        protected void SetResult(T result)
        {
            m_Result = result;
        }

        protected virtual string GetErrorMessage() { return m_ErrorMessage; }

        protected virtual bool GetFailed() { return !string.IsNullOrEmpty(GetErrorMessage()); }

        public override string ToString()
        {
            return Failed ? string.Format("{0} ({1})", m_Result, ErrorMessage) : string.Format("{0}", m_Result);
        }
        #endregion
    }
}
