/*
 * Tests LoadingDataProgress and the progress values of the loading event args. Report calls its
 * handler, blocks while IsPause is set and throws OperationCanceledException once IsCancel is set.
 * Progress is a percentage of the total, or -1 when there is no total.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace SystemNet.Tests
{
    public class ProgressTests
    {
        [Fact]
        public async Task ProgressReportsWaitsWhilePausedAndCancels()
        {
            var reported = new List<double>();
            var progress = new LoadingDataProgress((s, e) => reported.Add(e.Progress));

            // 50 of 200 bytes reports a Progress of 25.
            progress.Report(new LoadingDataEventArgs(50, 50, 200));
            progress.IsPause = true;
            // Runs on another thread because Report blocks while paused, and it completes once
            // IsPause is cleared.
            var paused = Task.Run(() => progress.Report(new LoadingDataEventArgs(150, 200, 200)));
            Thread.Sleep(100);
            Assert.False(paused.IsCompleted);
            progress.IsPause = false;
            await paused;
            progress.IsCancel = true;

            Assert.Throws<OperationCanceledException>(() => progress.Report(new LoadingDataEventArgs(1, 1)));
            // The cancelled report adds nothing to the list.
            Assert.Equal(new double[] { 25, 100 }, reported);
        }

        [Fact]
        public void LoadingDataWithoutTotalHasNoProgress()
        {
            var data = new LoadingDataEventArgs(10, 10);

            Assert.Equal(-1, data.Progress);
            Assert.False(data.IsFinish);
        }

        [Fact]
        public void FileTransferArgsGiveTheirPercentage()
        {
            var file = NetworkResource.File("/data.bin", 400);

            // 100 of a 400-byte file gives 25 percent.
            Assert.Equal(25, new DownloadFileEventArgs(file, 100).Progress);
            Assert.Equal(100, new UploadFileEventArgs(file, 400).Progress);
        }
    }
}
