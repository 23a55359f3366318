using System.Threading;
using Xunit;

namespace SolriVex.ServiceHosting.Tests
{
    public class ServiceHostTests
    {
        [Fact]
        public void StopCancelsRunningWorkAndWaitsForIt()
        {
            using (var host = new ServiceHost())
            {
                var started = new ManualResetEventSlim();
                var sawCancel = false;
                host.DoWork(token =>
                {
                    started.Set();
                    sawCancel = token.WaitHandle.WaitOne(5000);
                });
                Assert.True(started.Wait(5000));

                Assert.True(host.Stop(5000));
                Assert.True(sawCancel);
            }
        }

        [Fact]
        public void StopReportsWorkStillRunningAtTimeout()
        {
            using (var host = new ServiceHost())
            {
                var release = new ManualResetEventSlim();
                var started = new ManualResetEventSlim();
                host.DoWork(token => { started.Set(); release.Wait(5000); });
                Assert.True(started.Wait(5000));

                Assert.False(host.Stop(100));
                release.Set();
            }
        }
    }
}
