/*
 * An IProgress implementation that lets the side receiving reports pause or cancel the work. Each
 * Report call waits while IsPause is set, throws once IsCancel is set, and otherwise forwards the
 * value to ProgressChanged.
 */
using System;

namespace System.Net
{
    public class LoadingDataProgress : IProgress<LoadingDataEventArgs>
    {
        public bool IsCancel { get; set; }
        public bool IsPause { get; set; }

        public LoadingDataProgress()
        {
        }

        public LoadingDataProgress(EventHandler<LoadingDataEventArgs> handler)
        {
            ProgressChanged += handler;
        }

        public event EventHandler<LoadingDataEventArgs> ProgressChanged;
        public void Report(LoadingDataEventArgs value)
        {
            // Spins on the reporting thread until another thread clears IsPause.
            while (IsPause)
            { };

            // The exception unwinds whichever operation called Report.
            if (IsCancel)
                throw new OperationCanceledException();

            if (ProgressChanged != null)
                ProgressChanged(this, value);
        }
    }
}
