using System.Linq;
using Leap.Timesheet.ObjectModel;
using Xunit;

namespace Leap.Timesheet.Tests
{
    public class StartupTests
    {
        [Fact]
        public void FirstStartAsksForTheServerThenLogsInAndOpensTheUsersEntries()
        {
            Ui.Run(() =>
            {
                using (var server = new TestServer())
                using (var session = new Session(server))
                {
                    session.StartupUI.Passwords.Clear();
                    session.StartupUI.Passwords.Enqueue("wrong");
                    session.StartupUI.Passwords.Enqueue("alice");
                    session.Open();

                    Assert.Equal(new[] { "settings", "login", "message:Login", "login", "days" }, session.StartupUI.Shown);
                    Assert.Equal(2, session.Application.Worksheets.Count());
                    Assert.IsType<WorksheetStaff>(session.Sheet);
                    Assert.Equal(8, session.Grid.RowCount);
                }
            });
        }

        [Fact]
        public void LaterStartsLogInWithoutAskingAndAServerThatCannotBeReachedIsAskedForAgain()
        {
            Ui.Run(() =>
            {
                string settings = Session.NewFolder();
                using (var server = new TestServer())
                {
                    using (new Session(server, settings).Open())
                    {
                    }
                    using (var session = new Session(server, settings).Open())
                    {
                        Assert.Equal(new[] { "login" }, session.StartupUI.Shown);
                        Assert.Equal("asmith", session.Application.LaLocalSettings.CurrentUser);
                    }

                    server.Stop();
                    using (var session = new Session(server, settings))
                    {
                        session.StartupUI.Ports.Clear();
                        Assert.False(session.Application.Startup());
                        Assert.Equal(new[] { "message:Server", "settings" }, session.StartupUI.Shown);
                    }
                }
            });
        }

        [Fact]
        public void CancelledLoginQuits()
        {
            Ui.Run(() =>
            {
                using (var server = new TestServer())
                using (var session = new Session(server))
                {
                    session.StartupUI.Passwords.Clear();
                    Assert.False(session.Application.Startup());
                    Assert.Equal(new[] { "settings", "login" }, session.StartupUI.Shown);
                }
            });
        }
    }
}
