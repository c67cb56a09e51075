/*
 * Holds label data for printing, decides when two labels count as duplicates, and runs print work
 * one job at a time. PrintQueue is one shared instance: AddJob wraps each job so that failures are
 * only logged, puts it on a blocking queue, and starts a background consumer if none is running.
 * The consumer awaits each job before it takes the next, so jobs never overlap. Complete or Cancel
 * ends the consumer.
 */
using System;
using System.Management;
using System.Threading.Tasks;
using System.Windows;
using BRADEVAN;

namespace GARLALIX {
  internal class PntLabel {
    public string Title { get; set; }
    public string PreppedBy { get; set; }
    public int LifeMonths { get; set; }
    public int LifeDays { get; set; }
    public int LifeHours { get; set; }
    public DateTime PreppedOn { get; set; }
    public UseByFocus UseByFocus { get; set; }
    public PaperType TargetPaper { get; set; }
    public BRADEVAN.Printer TargetPrinter { get; set; }
    public PntLabel() { }

    /// <summary>
    /// lbl counts as a copy when title, preparer, shelf life, use-by focus and paper all match, and
    /// both labels were prepped in the same date and hour; TargetPrinter is not compared. Within
    /// that hour, either the minutes match or lbl's time plus five seconds reaches this label's
    /// time. For example, lbl at 10:00:58 and this at 10:01:02 gives 10:01:03 ≥ 10:01:02, which is
    /// true. Times on either side of an hour change never match.
    /// </summary>
    public virtual bool IsCopyOf(PntLabel lbl) {
      if (lbl != null) {
        if (this.Title == lbl.Title && this.PreppedBy == lbl.PreppedBy) {
          if (this.PreppedOn.Date == lbl.PreppedOn.Date) {
            if (this.PreppedOn.Hour == lbl.PreppedOn.Hour) {
              if (this.PreppedOn.Minute == lbl.PreppedOn.Minute || lbl.PreppedOn.AddSeconds(5) >= this.PreppedOn) {
                if (this.LifeMonths == lbl.LifeMonths && this.LifeDays == lbl.LifeDays && this.LifeHours == lbl.LifeHours && this.UseByFocus == lbl.UseByFocus && this.TargetPaper == lbl.TargetPaper) {
                  return true;
                }
              }
            }
          }
        }
      }
      return false;
    }
  }

  public sealed class PrintQueue {
    private static readonly PrintQueue instance = new PrintQueue();
    /// <summary>
    /// Holds 1 while a consumer loop is running or about to start, and 0 otherwise; it is touched
    /// only through Interlocked.
    /// </summary>
    private static int _threadSafeBoolBackValue = 0;

    System.Threading.CancellationTokenSource cts = new System.Threading.CancellationTokenSource();
    private readonly System.Collections.Concurrent.BlockingCollection<Func<Task>> _queue = new System.Collections.Concurrent.BlockingCollection<Func<Task>>();

    private PrintQueue() { }

    public static PrintQueue Instance {
      get { return instance; }
    }
    public static bool IsProcessing {
      // Comparing against 1 and writing 1 leaves the value unchanged, so this is an atomic read.
      get { return System.Threading.Interlocked.CompareExchange(ref _threadSafeBoolBackValue, 1, 1) == 1; }
      set { System.Threading.Interlocked.Exchange(ref _threadSafeBoolBackValue, value ? 1 : 0); }
    }

    private async Task ProcessQueueAsync() {
      IsProcessing = true;
      // The loop ends only after Complete is called and the queue is drained, or after Cancel is called.
      try {
        foreach (var task in _queue.GetConsumingEnumerable(cts.Token)) {
          // This will block until there is an item in the queue
          await task();
        }
      } catch (OperationCanceledException) { }
      IsProcessing = false;
    }

    public void Complete() {
      _queue.CompleteAdding();
    }

    public void Cancel() {
      cts.Cancel();
    }

    public void StartProcessing() {
      Task.Run(() => ProcessQueueAsync());
    }

    public void AddJob(string labelDesc, Func<Task> lambda) {
      App.Logger.Trace($"Adding print job for {labelDesc}. Thread id: {AppDomain.GetCurrentThreadId()}");
      // The wrapper logs and swallows failures, so one failing job can't end the consumer loop.
      _queue.Add(async () => {
        try {
          await lambda();
        } catch (Exception ex) {
          App.Logger.Trace($"Exception printing {labelDesc}: {ex.InnerException}. Thread id: {AppDomain.GetCurrentThreadId()}");
        }
      });
      // Only the call that flips the flag from 0 to 1 starts a consumer, so concurrent adds start
      // a single loop.
      if (System.Threading.Interlocked.CompareExchange(ref _threadSafeBoolBackValue, 1, 0) == 0)
        this.StartProcessing();
    }
  }
}
