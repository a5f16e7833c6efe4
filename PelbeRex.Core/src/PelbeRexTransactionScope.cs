using System;

using System.Transactions;
using System.Reflection;

namespace PelbeRex.Core
{
    // Transaction scope with read committed isolation and no timeout
    public sealed class PelbeRexTransactionScope : IDisposable
    {
        // Constructor
        internal PelbeRexTransactionScope()
        {
            TransactionOptions txOptions = new TransactionOptions();
            txOptions.IsolationLevel = IsolationLevel.ReadCommitted;
            // A timeout of TimeSpan.MaxValue is requested. Without the settings change below, the
            // framework caps it at its configured maximum.
            txOptions.Timeout = TimeSpan.MaxValue;

            // Work around .NET bug that causes transaction timeout to be limited to a max
            // of 24 hours (https://support.microsoft.com/en-us/kb/2481411)
            if (!s_Initialized && !CoreShared.IsRunningOnMono)
            {
                // This runs once per process and is skipped on Mono. It writes private static
                // fields of TransactionManager through reflection, so those field names must exist
                // in the running framework.
                UpdateTransactionTimeoutSettings();
                s_Initialized = true;
            }

            // Required joins an ambient transaction if one exists, in which case these options
            // only apply to a newly created transaction.
            this.m_TransactionScope = new TransactionScope(
                TransactionScopeOption.Required, txOptions);
        }

        // Complete transaction
        public void Complete()
        {
            this.m_TransactionScope.Complete();
        }

        // Dispose transaction scope
        private void TransactionScopeDispose(bool disposing)
        {
            // A repeated Dispose call does nothing after the first.
            if (disposing && !this.m_Disposed)
            {
                this.m_TransactionScope.Dispose();
                this.m_Disposed = true;
            }
        }

        // IDisposable method
        public void Dispose()
        {
            TransactionScopeDispose(true);
            // The class has no finalizer, so this call only follows the dispose pattern.
            GC.SuppressFinalize(this);
        }

        // Modify .NET framework settings to work around transaction timeout bug
        private static void UpdateTransactionTimeoutSettings()
        {
            Type t = typeof(TransactionManager);

            FieldInfo cacheField = t.GetField("_cachedMaxTimeout", BindingFlags.Static | BindingFlags.NonPublic);
            FieldInfo maxField = t.GetField("_maximumTimeout", BindingFlags.Static | BindingFlags.NonPublic);

            cacheField.SetValue(null, true);
            maxField.SetValue(null, TimeSpan.MaxValue);
        }

        // Private member
        private bool m_Disposed;
        private readonly TransactionScope m_TransactionScope;

        // Track if we have initialized the transaction settings
        private static bool s_Initialized;
    }
}
