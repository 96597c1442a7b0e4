using System;
using System.Threading;
using System.ComponentModel;

namespace TORVALIX
{
    /// <summary>
    /// This class mimics basic capabilities of the BackgroundWorker class from
    /// the Base Class Library, but creates a new thread running in STA instead
    /// of MTA. Most method and event signatures and semantics should behave
    /// identically to BackgroundWorker. It should not be used in place of
    /// BackgroundWorker where not required.
    /// </summary>
    /// <remarks>
    /// This implementation does not support not Pausing the async operation.
    /// </remarks>
    public class StaBackgroundWorker
    {
        #region Events

        /// <summary>
        /// Occurs when RunWorkerAsync is called.
        /// </summary>
        public event DoWorkEventHandler DoWork;

        /// <summary>
        /// Occurs when ReportProgress is called.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Occurs when operation is completed, cancelled, or has raised an
        /// exception.
        /// </summary>
        public event RunWorkerCompletedEventHandler RunWorkerCompleted;

        #endregion Events

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the StaBackgroundWorker class.
        /// </summary>
        public StaBackgroundWorker()
        {
            // The delegates are built once and reused for every run, so posting progress and
            // completion creates no new delegates.
            threadStart = new ParameterizedThreadStart(this.WorkerThreadStart);
            operationCompleted = AsyncOperationCompleted;
            progressReporter = ProgressReporter;
        }

        #endregion Constructor

        #region Methods

        private void AsyncOperationCompleted(object arg)
        {
            // Clear the running state on the starting context before raising the event, so a
            // RunWorkerCompleted handler can call RunWorkerAsync again without getting "already
            // running".
            isRunning = false;
            // Reset here as well as at start, so a cancel request from one run does not carry over
            // into CancellationPending of the next.
            cancellationPending = false;
            OnRunWorkerCompleted((RunWorkerCompletedEventArgs)arg);
        }

        /// <summary>
        /// Requests cancellation of the asynchronous operation being run.
        /// This method doesn't force the cancellation, the operation will
        /// continue running until it completes or reaches a method that
        /// checks whether CancellationPending flag has been set.
        /// </summary>
        public void CancelAsync()
        {
            if (!WorkerSupportsCancellation)
            {
                throw new InvalidOperationException("Worker doesn't support cancellation.");
            }

            // This only sets a flag; DoWork handlers have to poll CancellationPending themselves
            // and set e.Cancel for the run to be reported as cancelled.
            cancellationPending = true;
        }

        /// <summary>
        /// Event raising method for DoWork event. This method marshals
        /// invoking execution of the DoWork event handlers to the thread
        /// associated with the underlying AsyncOperation.
        /// </summary>
        /// <param name="e">
        /// An instance of DoWorkEventArgs containing static arguments for
        /// the DoWork event handlers, including the arguments passed to the
        /// RunWorkerAsync() method, and the result of this async operation.
        /// </param>
        protected virtual void OnDoWork(DoWorkEventArgs e)
        {
            // The event is read twice with no local copy, so removing the last handler on another
            // thread between the check and the call can throw NullReferenceException.
            if (DoWork != null)
                DoWork(this, e);
        }

        /// <summary>
        /// Raises the OnProgressChanged event. This method marshals invoking
        /// execution of the ProgressChanged event handlers to the thread
        /// associated with the underlying AsyncOperation.
        /// </summary>
        /// <param name="e">
        /// An instance of ProgressChangedEventArgs containing the percent
        /// progress value and the userState object passed to the
        /// ReportProgress() method.
        /// </param>
        protected virtual void OnProgressChanged(ProgressChangedEventArgs e)
        {
            if (ProgressChanged != null)
                ProgressChanged(this, e);
        }

        /// <summary>
        /// The event raising method for the RunWorkerCompleted event. This
        /// method marshals execution of the event handlers to the thread
        /// associated with the underlying AsyncOperation.
        /// </summary>
        /// <param name="e">
        /// An instance of AsyncCompletedEventArgs containing the result of
        /// the async operation, including static arguments passed to the
        /// RunWorkerAsync method, any exceptions encountered while executing
        /// the DoWork handlers, and a flag that signals whether the work was
        /// cancelled.
        /// </param>
        protected virtual void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            if (RunWorkerCompleted != null)
                RunWorkerCompleted(this, e);
        }

        private void ProgressReporter(Object arg)
        {
            OnProgressChanged((ProgressChangedEventArgs)arg);
        }

        /// <summary>
        /// Raises the ProgressChanged event on the thread associated with
        /// the underlying AsyncOperation object. The handlers for the
        /// ProgressChanged event will be called before this method returns.
        /// </summary>
        /// <param name="percentProgress">
        /// The progress percentage to pass to the ProgressChanged event
        /// handler.
        /// </param>
        public void ReportProgress(int percentProgress)
        {
            ReportProgress(percentProgress, null);
        }

        /// <summary>
        /// Raises the ProgressChanged event on the thread associated with
        /// the underlying AsyncOperation object. The handlers for the
        /// ProgressChanged event will be called before this method returns.
        /// </summary>
        /// <param name="percentProgress">
        /// The progress percentage to pass to the ProgressChanged event
        /// handler.
        /// </param>
        /// <param name="userState">
        /// An object containing data to be passed to the ProgressChanged
        /// event handler.
        /// </param>
        public void ReportProgress(int percentProgress, Object userState)
        {
            if (!WorkerReportsProgress)
            {
                throw new InvalidOperationException("Worker doesn't report progress.");
            }

            // percentProgress is not checked, so values outside 0 to 100 reach the handlers as
            // they are.
            ProgressChangedEventArgs args = new ProgressChangedEventArgs(percentProgress, userState);
            // The null branch only runs when a progress report comes before the first
            // RunWorkerAsync. In that case handlers run on the caller's thread. Post does not
            // wait, so handlers may run after this method has returned.
            if (asyncOperation != null)
                asyncOperation.Post(this.progressReporter, args);
            else
                this.progressReporter(args);
        }

        /// <summary>
        /// Starts execution of an operation and raises the RunWorkerCompleted
        /// event when the operation has completed or an exception has been
        /// thrown.
        /// </summary>
        public void RunWorkerAsync()
        {
            RunWorkerAsync(null);
        }

        /// <summary>
        /// Starts execution of an operation and raises the RunWorkerCompleted
        /// event when the operation has completed or an exception has been
        /// thrown.
        /// </summary>
        /// <param name="argument">
        /// A parameter for use by the background operation to be executed in
        /// the DoWork event handler.
        /// </param>
        public void RunWorkerAsync(Object argument)
        {
            // Only one run at a time; isRunning stays true until the completion callback has been
            // dispatched on the starting context.
            if (isRunning)
            {
                throw new InvalidOperationException("Worker is already running.");
            }

            // The flags are set before the thread starts, so IsBusy is already true when this
            // method returns and a second call throws. They are plain fields with no lock, so two
            // threads calling at once can both pass the check.
            isRunning = true;
            cancellationPending = false;
            // A null user state is enough here; the operation only serves to capture the current
            // synchronization context. Without a context (for example a console thread), posts go
            // to the thread pool.
            asyncOperation = AsyncOperationManager.CreateOperation(null);

            Thread thread = new Thread(threadStart);
            // The apartment must be set before Start; it is the reason this class exists, because
            // STA-only components cannot be used from the MTA threads of the library worker.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start(argument);
        }

        private void WorkerThreadStart(Object argument)
        {
            Object argumentValue = null;
            Exception exception = null;
            Boolean cancelled = false;

            // Any exception from a DoWork handler is caught here and handed to RunWorkerCompleted
            // through the Error property instead of ending the worker thread, so the completion
            // event is always raised.
            try
            {
                DoWorkEventArgs doWorkEventArgs = new DoWorkEventArgs(argument);
                OnDoWork(doWorkEventArgs);

                // A cancelled run reports no Result: the value stays null, the same way the
                // library BackgroundWorker reports a cancelled run.
                if (doWorkEventArgs.Cancel)
                {
                    cancelled = true;
                }
                else
                {
                    argumentValue = doWorkEventArgs.Result;
                }
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            RunWorkerCompletedEventArgs completedArgs = new RunWorkerCompletedEventArgs(argumentValue, exception, cancelled);
            // Post the completion through the AsyncOperation captured at start, so
            // RunWorkerCompleted runs on the starting thread's synchronization context (the
            // dispatcher when started from WPF). PostOperationCompleted also ends the operation,
            // so it may be called only once per run.
            asyncOperation.PostOperationCompleted(operationCompleted, completedArgs);
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the application has requested
        /// cancellation of a background operation.
        /// </summary>
        [Browsable(false)]
        public Boolean CancellationPending
        {
            get { return cancellationPending; }
        }

        /// <summary>
        /// Gets a value indicating whether the Background Worker is running an
        /// asynchronous operation. True if the Background Worker is running an
        /// asynchronous operation; otherwise, false.
        /// </summary>
        [Browsable(false)]
        public Boolean IsBusy
        {
            get { return isRunning; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Background Worker can
        /// report progress updates. True if the Background Worker can report
        /// progress updates; otherwise, false. The default is false.
        /// </summary>
        public Boolean WorkerReportsProgress
        {
            get { return workerReportsProgress; }
            set { workerReportsProgress = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Background Worker
        /// supports asynchronous cancellation. True if the Background Worker
        /// supports cancellation; otherwise, false. The default is false.
        /// </summary>
        public Boolean WorkerSupportsCancellation
        {
            get { return canCancelWorker; }
            set { canCancelWorker = value; }
        }

        #endregion Properties

        #region Fields

        private AsyncOperation asyncOperation;
        private Boolean canCancelWorker;
        private Boolean cancellationPending;
        private Boolean isRunning;
        private readonly SendOrPostCallback operationCompleted;
        private readonly SendOrPostCallback progressReporter;
        private readonly ParameterizedThreadStart threadStart;
        private Boolean workerReportsProgress;

        #endregion Fields

    }
}
