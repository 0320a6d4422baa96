/*
 * Runs per-frame update delegates either inline or on up to four worker threads. ThreadPool, a
 * game component registered as a service, collects UpdateFunction delegates through AddQueue and
 * hands them out in Update or Start. Each ThreadPoolThread owns one thread that loops: run its
 * task, mark itself idle, then block on an auto-reset event until SetTask hands it work or Stop
 * tells it to leave; Stop waits for it to end. Worker threads start only when first needed, and
 * a group number tags the workers of one Start call so it can wait for that batch.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using DebugSample;

namespace Cmn
{
    // AddQueueで予約する更新関数
    public delegate void UpdateFunction(GameTime gametime);

    class ThreadPoolThread : IDisposable
    {
        //---------------------------------
        // プロパティ
        //---------------------------------
        public int GroupID { get; set; }
        public bool IsEnable { get; private set; }
        public bool IsIdle { get; private set; }
        public int HWThreadNo { get; private set; }


        private Thread thread;
        private AutoResetEvent ThreadIdleEvent;
        private AutoResetEvent ThreadExitEvent;

        private UpdateFunction processfunc;
        /// <summary>
        /// Written by the caller's thread in SetTask and read by the worker after it wakes.
        /// </summary>
        private GameTime gametime;

        private bool needexit;

        //---------------------------
        // コンストラクタ・デストラクタ
        //---------------------------
        public ThreadPoolThread(int threadNo)
        {
            // Only 1, 3, 4 and 5 are accepted; any other number throws before anything is stored.
            switch (threadNo) {
                case 1:
                case 3:
                case 4:
                case 5:
                    // OK
                    break;
                default:
                    throw new ArgumentOutOfRangeException("threadNoは1,3,4,5のみ指定できます。");
            }

            HWThreadNo = threadNo;
            IsEnable = false;
            // No thread exists yet; Start creates it, so a new instance is idle but not enabled.
            IsIdle = true;
        }
        ~ThreadPoolThread()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            // Both paths only stop the thread; Stop has no effect once IsEnable is false, so
            // repeated calls do nothing more.
            Stop();
        }

        //----------------------------------------
        // スレッド
        //----------------------------------------
        public void ThreadFunction()
        {
            // The first pass finds no task and goes straight to waiting, idle since Start; only
            // the end of a task marks it idle, so a task handed over before the first wait keeps
            // it busy. Clearing the delegate means the wake-up from Stop runs nothing.
            do {
                if (processfunc != null) {
                    processfunc(gametime);
                    processfunc = null;
                    IsIdle = true;
                }
                if (!needexit) {
                    // An AutoResetEvent stays signalled if Set comes before WaitOne, so a task
                    // handed over just before this line is not missed.
                    ThreadIdleEvent.WaitOne();
                }
            } while (!needexit);
        }

        //----------------------------------------
        // スレッド開始・終了
        //----------------------------------------
        public void Start()
        {
            // Starting a running worker does nothing; each real start makes a new thread and new
            // events.
            if (!IsEnable) {
                thread = new Thread(ThreadFunction);
                ThreadIdleEvent = new AutoResetEvent(false);
                ThreadExitEvent = new AutoResetEvent(false);

                if (thread == null || ThreadIdleEvent == null || ThreadExitEvent == null) {
                    throw new InvalidOperationException(
                        "スレッドの生成に失敗しました。");
                }

                IsIdle = true;
                IsEnable = true;
                needexit = false;
                thread.Start();
            }
        }
        public void Stop()
        {
            // needexit is raised before the event is set, so a busy worker sees it after its task
            // and an idle one is woken to leave. Stop waits for the thread to end before the
            // events are closed, so a later Start never runs beside the old thread.
            if (IsEnable) {
                processfunc = null;
                needexit = true;
                ThreadIdleEvent.Set();
                thread.Join();
                IsEnable = false;
                IsIdle = true;

                thread = null;
                ThreadExitEvent.Close();
                ThreadIdleEvent.Close();
                ThreadExitEvent = null;
                ThreadIdleEvent = null;
            }
        }
        //----------------------------------------
        // タスク
        //----------------------------------------
        public void SetTask(UpdateFunction func, GameTime gametime)
        {

            if (func == null) {
                throw new ArgumentNullException("func");
            }
            if (!IsIdle) {
                throw new InvalidOperationException(
                    "スレッドがアイドル状態ではありません。");
            }
            // The task is stored before IsIdle is cleared and the event set, so the woken worker
            // always finds it.
            processfunc = func;
            this.gametime = gametime;
            IsIdle = false;
            ThreadIdleEvent.Set();
        }
    }


    // マルチスレッドプールを隠蔽し、タスクを投げるとよしなに処理してくれるもの
    public class ThreadPool : GameComponent
    {
        //---------------------------------
        // 公開プロパティ
        //---------------------------------
        private const int maxhwthreads = 4;
        private int maxThreads;
        public int MaxThreads {
            set {
                // 0 runs every task on the calling thread; 1 to 4 use that many workers from the
                // front of ThreadList.
                if (value < 0 || value > maxhwthreads) {
                    throw new ArgumentOutOfRangeException("MaxThreadsの範囲は0～4である必要があります");
                }
                maxThreads = value;
            }
            get {
                return maxThreads;
            }
        }
        //---------------------------------
        // 公開メソッド・コンストラクタ
        //---------------------------------
        public ThreadPool(Game game, int maxthreads)
            : base(game)
        {
            // ThreadPool Service を提供
            Game.Services.AddService(typeof(ThreadPool), this);

            MaxThreads = maxthreads;

            // Slots are filled in the order 5, 4, 3, 1, so MaxThreads 2 uses the workers numbered
            // 5 and 4.
            int[] TList = { 5, 4, 3, 1 };
            for (int i = 0; i < ThreadList.Length; i++) {
                ThreadList[i] = new ThreadPoolThread(TList[i]);
            }
        }
        public ThreadPool(Game game)
            : this(game, 0)
        {
        }

        protected override void Dispose(bool disposing)
        {
            // Workers are stopped and pending tasks dropped before disposal; each worker's own
            // Stop then finds it already stopped.
            Stop();
            Clear();
            foreach (var threadpoolthread in ThreadList) {
                threadpoolthread.Dispose();
            }
            base.Dispose(disposing);
        }

        //---------------------------------
        // アップデート関数予約
        //---------------------------------
        private Queue<UpdateFunction> UpdateQueue = new Queue<UpdateFunction>();
        /// <summary>
        /// Static, so the counter is shared by every ThreadPool instance.
        /// </summary>
        private static int groupid;

        public override void Update(GameTime gameTime)
        {
            // Dispatches without waiting; when no worker is idle the rest stays queued for the
            // next frame.
            if (UpdateQueue.Count > 0) {
                Start(gameTime, false);
            }
            base.Update(gameTime);
        }

        public void AddQueue(UpdateFunction func)
        {
            UpdateQueue.Enqueue(func);
        }
        public void Clear()
        {
            UpdateQueue.Clear();
        }

        ThreadPoolThread[] ThreadList = new ThreadPoolThread[maxhwthreads];

        public void Stop()
        {
            foreach (var thread in ThreadList) {
                if (thread.IsEnable) {
                    thread.Stop();
                }
            }
        }

        //---------------------------------
        // タスク開始
        //---------------------------------
        public void Start(GameTime gametime, bool exitwait)
        {
            if (MaxThreads == 0) {
                // シングルスレッドで動かす
                foreach (var item in UpdateQueue) {
                    // With no workers each task runs in queue order on the calling thread and
                    // exitwait has no effect.
                    item(gametime);
                }
                UpdateQueue.Clear();
                return;
            }

            // 処理を開始するときカウント
            groupid++;

            // Each pass gives the next task to the first idle worker among the first MaxThreads,
            // starting workers lazily; with none idle the loop stops if exitwait is false, leaving
            // the rest queued, and otherwise keeps spinning until one frees up.
            while (UpdateQueue.Count > 0) {
                bool AllBusy = true;
                for (int i = 0; i < MaxThreads; i++) {
                    if (!ThreadList[i].IsEnable) {
                        ThreadList[i].Start();
                    }
                    if (ThreadList[i].IsIdle) {
                        // Tagging before SetTask lets the wait below recognise this call's
                        // workers.
                        ThreadList[i].GroupID = groupid;
                        ThreadList[i].SetTask(UpdateQueue.Dequeue(), gametime);
                        AllBusy = false;
                        break;
                    }
                }
                if (AllBusy && !exitwait) {
                    break;
                }
            }

            if (exitwait) {
                bool allIdle;
                // Spins until every worker tagged with this call's group number is idle; workers
                // from earlier calls are not waited on.
                do {
                    allIdle = true;
                    foreach (var thread in ThreadList) {
                        if (groupid == thread.GroupID) {
                            if (!thread.IsIdle) {
                                allIdle = false;
                                continue;
                            }
                        }
                    }
                } while (!allIdle);
            }
            return;
        }
    }
}
