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
    }
}
