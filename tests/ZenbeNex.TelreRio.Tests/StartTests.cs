/*
 * Checks that a fresh start shows sign-in, and that a stored session survives a restart.
 */
using Xunit;

namespace ZenbeNex.TelreRio.Tests
{
    public class StartTests
    {
        [Fact]
        public void The_start_shows_sign_in_and_after_a_sign_in_a_restart_restores_the_member_root()
        {
            var app = AppHarness.Start();
            Assert.Contains("page SignInPage", app.Text);
            app.Dispose();

            app = AppHarness.SignedIn();
            Assert.Contains("tab HomePage", app.Text);

            // The restart reuses the stored session, so the member root appears without signing in
            // again.
            app = app.Restart();
            Assert.Contains("tab HomePage", app.Text);
            Assert.Contains("Ivan Horvat", app.Text);
            app.Dispose();
        }
    }
}
