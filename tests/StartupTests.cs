/*
 * Start-up tests run the program through Session. Its timer answers each modal dialog from the
 * Answers queue in the order the dialogs open, and presses Cancel once the queue is empty. Shown
 * records each dialog instance once, so a dialog that stays open after a refused answer is
 * answered again without a new entry. Each test runs on the shared UI thread through Ui.Run and
 * owns a TestServer.
 */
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
                    // An empty address and port bring a message box, closed by the next plain OK.
                    // The server dialog stays open and takes the third answer, which is why it is
                    // listed only once in Shown.
                    session.Answers.Enqueue(Session.Answer("", ""));
                    session.Answers.Enqueue(Session.Answer());
                    session.Answers.Enqueue(Session.Answer("127.0.0.1", server.Port.ToString()));
                    // A wrong password brings a start-up message and then a new login dialog
                    // instance, so LoginDialog is listed twice.
                    session.Answers.Enqueue(Session.Answer("asmith", "wrong"));
                    session.Answers.Enqueue(Session.Answer());
                    session.Answers.Enqueue(Session.Answer("asmith", "alice"));
                    // A plain OK keeps the download dialog's own value, unlike Open, which sets it
                    // to 30.
                    session.Answers.Enqueue(Session.Answer());
                    session.Open();

                    Assert.Equal(new[] { "ServerSettingsDialog", "MessageBoxForm", "LoginDialog", "StartupMessageDialog", "LoginDialog", "DownloadSettingsDialog" }, session.Shown);
                    Assert.Equal(2, session.Application.Worksheets.Count());
                    Assert.IsType<WorksheetStaff>(session.Sheet);
                    Assert.Equal(5, session.Grid.RowCount);
                }
            });
        }

        [Fact]
        public void LaterStartsLogInWithoutAskingAndAServerThatCannotBeReachedIsAskedForAgain()
        {
            Ui.Run(() =>
            {
                // The settings folder is shared by all three sessions, so what one start saves is
                // read by the next.
                string settings = Session.NewFolder();
                using (var server = new TestServer())
                {
                    // A full start with Open's default answers writes the settings, so the next
                    // session shows only the login dialog.
                    using (new Session(server, settings).Open())
                    {
                    }
                    using (var session = new Session(server, settings))
                    {
                        session.Answers.Enqueue(Session.Answer("asmith", "alice"));
                        session.Open();
                        Assert.Equal(new[] { "LoginDialog" }, session.Shown);
                        Assert.Equal("asmith", session.Application.LaLocalSettings.CurrentUser);
                    }

                    server.Stop();
                    using (var session = new Session(server, settings))
                    {
                        // With the server stopped, this answer acknowledges the start-up message.
                        // The reopened server dialog finds the queue empty and gets Cancel, so
                        // Start returns null.
                        session.Answers.Enqueue(Session.Answer());
                        Assert.Null(session.Start());
                        Assert.Equal(new[] { "StartupMessageDialog", "ServerSettingsDialog" }, session.Shown);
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
                    // The login dialog finds no answer left and is cancelled, which ends start-up
                    // with null.
                    session.Answers.Enqueue(Session.Answer("127.0.0.1", server.Port.ToString()));
                    Assert.Null(session.Start());
                    Assert.Equal(new[] { "ServerSettingsDialog", "LoginDialog" }, session.Shown);
                }
            });
        }
    }
}
