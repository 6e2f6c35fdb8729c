/*
 * Starts the StandIn server once per test run and checks TwitterClient against it. The static
 * constructor runs the server's Main on a background thread at the TwitterApi URL from app
 * settings, then waits up to 50 × 100 ms for CanConnect to succeed. Start is empty; calling it
 * only forces that constructor to run before the test.
 */
using System.Configuration;
using System.Threading;
using Twitter;
using Xunit;

namespace Tests
{
    /// <summary>
    /// TwitterApiの指すURLで、Twitterのスタンドインをテストの間動かす
    /// </summary>
    internal static class StandIn
    {
        public const string Acount = "quicker";
        public const string Password = "secret";

        static StandIn()
        {
            string api = ConfigurationManager.AppSettings["TwitterApi"];
            // A background thread does not keep the test process alive after the tests end.
            new Thread(() => TwitterStandIn.Program.Main(new[] { api, Acount + ":" + Password })) { IsBackground = true }.Start();
            for (int i = 0; i < 50 && !new TwitterClient(Acount, Password).CanConnect(); i++)
            {
                Thread.Sleep(100);
            }
        }

        public static void Start()
        {
        }
    }

    public class TwitterClientTests
    {
        [Fact]
        public void CanConnectOnlyWithRightPassword()
        {
            StandIn.Start();
            Assert.True(new TwitterClient(StandIn.Acount, StandIn.Password).CanConnect());
            Assert.False(new TwitterClient(StandIn.Acount, "wrong").CanConnect());
        }

        [Fact]
        public void UpdateStatusDeliversTextUnchangedAndRefusesEmpty()
        {
            StandIn.Start();
            var client = new TwitterClient(StandIn.Acount, StandIn.Password, "Quicker");
            // Mixes non-ASCII text with &, % and +, which must be escaped when sent, so the
            // server's decoding gives back the same string.
            Assert.True(client.UpdateStatus("日本語 & 100% + テスト"));
            Assert.Contains(StandIn.Acount + ": 日本語 & 100% + テスト", TwitterStandIn.Program.Statuses);
            Assert.False(client.UpdateStatus(""));
        }
    }
}
