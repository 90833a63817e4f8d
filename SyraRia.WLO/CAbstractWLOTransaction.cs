/*
 * Base class for logon-assistant transactions that work on a background STA thread and report back
 * to the UI thread. A subclass overrides StartOperation or StartWLOOperation and
 * GetTransactionData, launches work with StartOperationInBackGround or
 * StartWLOOperationInBackGround, and calls NotifyUpdateToController. That call moves to the
 * primary dispatcher's thread and raises m_TransactionUpdated with fresh transaction data.
 * m_bTransactionInProgress is static, so InProgress reflects all instances together; this class
 * only initialises it to false.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using NLog;
using SyraRia.AUTH;

namespace SyraRia.WLO
{
    internal delegate void TransactionUpdateHandler(CTransactionData objData);

    internal delegate void ThreadSwitchDelegate();

    internal abstract class CAbstractWLOTransaction
    {
        public event TransactionUpdateHandler m_TransactionUpdated;

        #region Private Veriables

        protected Thread m_workerThread;
        protected static bool m_bTransactionInProgress;
        /// <summary>
        /// Must be assigned before NotifyUpdateToController runs, since that method reads its
        /// Thread without a null check.
        /// </summary>
        protected Dispatcher m_objPrimaryDispatcher;
        protected Dispatcher m_objSecondaryDispatcher;
        private Logger m_objLogger;

        #endregion

        #region Properties
        /// <summary>
        /// Return if a transaction is in progress (overall all instances)
        /// </summary>
        public static bool InProgress
        {
            get
            {
                return m_bTransactionInProgress;
            }
        }
        #endregion

        #region Constructors

        static CAbstractWLOTransaction()
        {
            m_bTransactionInProgress = false;
        }

        /// <summary>
        /// The defaults do nothing, so bStatus keeps the caller's value unless a subclass overrides
        /// this.
        /// </summary>
        public virtual void StartWLOTransaction(CTransactionData data, ref bool bStatus, int m_Type)
        {
        }
        
        public virtual void StartTransaction(CTransactionData data)
        {            
        }

        /// <summary>
        /// Stops the running operation and waits until it has ended.
        /// </summary>
        public virtual void StopTransaction()
        {
            try
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("Entering StopTransaction method");
                }

                if (CAbstractWLOTransaction.InProgress == true)
                {
                    StopOperation();

                    while (CAbstractWLOTransaction.InProgress == true)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
            finally
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("Exiting StopTransaction method");
                }
            }
        }

        protected CAbstractWLOTransaction()
        {
            // Create a thread for background operation.
            // ** We dont start the operation because we dont want to start it automatically.
            m_workerThread = new Thread(new ThreadStart(StartOperation));
            // A WPF or COM object created on the worker needs a single-threaded apartment, and the
            // apartment can only be set before the thread starts.
            m_workerThread.SetApartmentState(ApartmentState.STA);

            try
            {
                // initialize logger
                m_objLogger = NLog.LogManager.GetLogger("SyraRia.WLO.log");
            }
            catch
            {
                // Every use of the logger checks for null, so a failed logger setup does not stop
                // construction.
                m_objLogger = null;
            }
        }
        #endregion

        #region Abstract Method
        protected virtual CTransactionData GetTransactionData()
        {
            // Observers receive null unless a subclass overrides this.
            return null;
        }

        /// <summary>
        /// Starts the new Transaction operation.
        /// </summary>
        protected virtual void StartOperation()
        {
        }

        /// <summary>
        /// Starts the new Transaction operation.
        /// </summary>
        protected virtual void StartWLOOperation(Object m_Type)
        {
        }

        /// <summary>
        /// Stops the current Transaction operation.
        /// </summary>
        protected virtual void StopOperation()
        {
            if (Thread.CurrentThread.ManagedThreadId != m_objSecondaryDispatcher.Thread.ManagedThreadId)
            {
                // Runs again on the thread of the operation.
                m_objSecondaryDispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadSwitchDelegate(this.StopOperation));
            }
            else if (m_objLogger != null)
            {
                m_objLogger.Trace("Thread ID in StopOperation :" + Thread.CurrentThread.ManagedThreadId);
            }
        }

        /// <summary>
        /// Used to perform an operation when a GUI of transaction request event is recieved.
        /// </summary>
        /// <param name="EventCode"></param>
        protected virtual void OnGUIEvent(int EventCode)
        {
        }
        #endregion

        #region Helpers of the transactions
        /// <summary>
        /// Rejects the data as StartTransaction does when a transaction is in progress, the data
        /// is null or of another type than the transaction takes, and takes the calling thread's
        /// dispatcher as the primary one.
        /// </summary>
        protected void CheckTransactionData(CTransactionData objTransData, Type typeExpected)
        {
            if (m_bTransactionInProgress)
            {
                throw new InvalidOperationException("A Trasnaction is already in progress");
            }
            if (objTransData == null)
            {
                throw new NullReferenceException("CTransaction Data is null");
            }
            if (objTransData.GetType() != typeExpected)
            {
                throw new InvalidCastException("Cannot Convert CTransactionData into " + typeExpected.Name);
            }
            m_objPrimaryDispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Verifies the transaction's user for web logon and returns the code that the
        /// authentication module raises before it returns (1 for verified), also kept in
        /// m_authenticationReturnCode.
        /// </summary>
        protected int VerifyUserForWebLogon(CTransactionData objTransData, int intUserMode)
        {
            VerificationForWebLogonDelegate objHandler = (intAuthenticationCode, bAutoLogin) =>
            {
                objTransData.m_authenticationReturnCode = intAuthenticationCode;
            };
            objTransData.m_authenticationReturnCode = 0;
            CAuthenticationModule.GetInstance().VerificationUpdateForWebLogon += objHandler;
            try
            {
                CAuthenticationModule.GetInstance().VerifyUserForWebLogon(objTransData.m_strUserName,
                                                                          objTransData.m_strDomain, true, intUserMode);
            }
            finally
            {
                CAuthenticationModule.GetInstance().VerificationUpdateForWebLogon -= objHandler;
            }
            if (m_objLogger != null)
            {
                m_objLogger.Trace("Auth code received: " + objTransData.m_authenticationReturnCode);
            }
            return objTransData.m_authenticationReturnCode;
        }
        #endregion

        #region Indicates updates

        protected void NotifyUpdateToController()
        {
            if (m_objLogger != null)
            {
                m_objLogger.Trace("Entering");
            }
            
            // From a worker thread the update is queued with BeginInvoke and this method returns
            // at once; GetTransactionData is then read later on the UI thread, not at the time of
            // the call.
            if (m_objPrimaryDispatcher.Thread != Thread.CurrentThread)
            {
                m_objPrimaryDispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadSwitchDelegate(OnBGProgressChanged));
            }
            else
            {
                try
                {
                    if (m_TransactionUpdated != null)
                    {
                        m_TransactionUpdated(GetTransactionData());
                    }
                }
                catch (Exception e)
                {
                    // On the UI thread a failing observer is reported in a message box instead of
                    // passing the exception to the caller.
                    MessageBox.Show(e.Message);
                }
            }
        }
        #endregion

        #region AsyncHandlers (Switched via dispatcher thread)
        /// <summary>
        /// Called by the dispatcher when progress changed to alert all view observers
        /// </summary>
        protected void OnBGProgressChanged()
        {
            if (m_objLogger != null)
            {
                // Logs whether any observer is subscribed before the event is raised.
                m_objLogger.Debug("m_TransactionUpdated " + (m_TransactionUpdated != null ? "!=" : "==") + " null");
            }
            
            if (m_TransactionUpdated != null)
            {
                // Call view observers...
                m_TransactionUpdated(GetTransactionData());
            }
        }
        #endregion

        #region WorkerThread Operations

        /// <summary>
        /// Starts the background task to query database.
        /// </summary>
        protected void StartOperationInBackGround()
        {
            // A Thread object cannot be restarted: an unstarted thread is started, a running one
            // is rejected, and any other state, such as Stopped after a finished run, gets a new
            // thread for StartOperation.
            ThreadState threadState = m_workerThread.ThreadState;
            if (threadState == ThreadState.Unstarted)
            {
                m_workerThread.Start();
            }
            else if (threadState == ThreadState.Running)
            {
                throw new InvalidOperationException("Background worker thread is already running");
            }
            else
            {
                m_workerThread = new Thread(new ThreadStart(StartOperation));
                m_workerThread.SetApartmentState(ApartmentState.STA);
                m_workerThread.Start();
            }
        }
        
        /// <summary>
        /// This method starts background wlo processing.
        /// </summary>
        /// <param name="m_Type"></param>
        protected void StartWLOOperationInBackGround(int m_Type)
        {
            ThreadState threadState = m_workerThread.ThreadState;
            if (threadState == ThreadState.Running)
            {
                throw new InvalidOperationException("Background worker thread is already running");
            }
            else
            {
                // Any other thread, the constructor's unstarted one for StartOperation included, is
                // replaced. The new thread takes m_Type as its start argument, boxed to object for
                // StartWLOOperation.
                m_workerThread = new Thread(new ParameterizedThreadStart(StartWLOOperation));
                m_workerThread.SetApartmentState(ApartmentState.STA);
                m_workerThread.Start(m_Type);
            }
        }
        #endregion

        /// <summary>
        /// show the current thread id with a messagebox.
        /// </summary>
        protected void ShowThreadID(string caption)
        {
            int id = Thread.CurrentThread.ManagedThreadId;
            // Uses a Windows Forms message box, which blocks the calling thread until it is
            // dismissed.
            System.Windows.Forms.MessageBox.Show("Thread ID=" + id, caption);
        }
    }
}
