/*
 * Drives the Login scene against a fresh Service, in which the game starts with no cached tables.
 * The tests cover the first download of the five tables and later starts from the cache, the
 * messages for a wrong password, an unknown name and an unreachable service, and the refusal of a
 * half-filled form. They also cover a table that failed to download and the reload of only a
 * changed table. Each Service sits in a using block, so its port closes and its data copy is
 * deleted when the block ends.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Memoryer.Tests
{
    public class LoginTests
    {
        [Fact]
        public void LogsInAfterTheFirstDownloadAndLaterReadsTheTablesFromTheCache()
        {
            using (new Service())
            {
                Game game = new Game("Login");
                // Half a second of game time is enough for every table download to report 100.00%.
                string printed = game.Do("wait 0.5");
                foreach (string table in new[] { "题目", "知识点", "知识图谱", "课程", "课本" })
                {
                    Assert.Contains("[text] Login/tMsg = 正在初始化" + table + "数据 - 100.00%", printed);
                }
                Assert.Contains("[sound] Login/aWelcome", printed);
                Assert.Contains("[shown] Login/pLogin", printed);
                Assert.NotNull(Global.Welcome);
                // Two reads of iLight must differ, so the light changes over time without any
                // input.
                Assert.NotEqual(game.Do("show iLight"), game.Do("show iLight"));
                // The login button turns interactable once both the name and the password fields
                // hold text.
                Assert.Contains("[interactable] Login/bLogin = True", game.Do("type iName student", "type iPwd 123456"));
                Assert.Contains("[scene] Main", game.Do("key Return", "wait 0.2"));
                Assert.Equal("小明", Global.User.NickName);
                Assert.Equal("第一中学", Global.User.SchoolName);
                Assert.Equal("王老师", Global.User.TeacherName);
                Assert.Equal(new[] { 10001, 20001 }, Global.User.BookPermissionList);
                Assert.Equal(10001, Global.User.CurrentBookId);
                Assert.Equal(DateTime.Today, Global.MemoryerNow.Date);

                // This new Game runs on the same Service, so PersistentData is not cleared again
                // and the tables come from the cache. No initialize or update message appears, yet
                // the lists still hold 12 questions and 2 books.
                printed = new Game("Login").Do("wait 0.5");
                Assert.DoesNotContain("正在初始化", printed);
                Assert.DoesNotContain("检查到后台数据更新", printed);
                Assert.Equal(12, Global.QuestionList.Count);
                Assert.Equal(2, Global.BookList.Count);
            }
        }

        [Fact]
        public void TellsOfAWrongPasswordAnUnknownNameAndANetworkFailure()
        {
            using (new Service())
            {
                Game game = new Game("Login");
                game.Do("wait 0.5", "type iName student", "type iPwd 654321");
                Assert.Contains("[text] Login/tVerInfo = 密码错误(id:10304)，请重新尝试", game.Do("click bLogin", "wait 0.2"));
                Assert.Contains("[shown] Login/pLogin", game.Do("click bVerClose"));
                game.Do("type iName nobody");
                Assert.Contains("[text] Login/tVerInfo = 用户不存在(id:10203)，请检查用户名并重新输入", game.Do("click bLogin", "wait 0.2"));
            }
            // The service is disposed by now, so the connect check of a new Game fails and shows
            // the network error.
            Assert.Contains("[text] Login/tVerInfo = 网络连接失败(id:1010A)，请检查网络再重新尝试", new Game("Login").Do("wait 0.2"));
        }

        [Fact]
        public void ATableThatFailedToDownloadIsNotCachedAndIsDownloadedOnTheNextStart()
        {
            using (Service service = new Service())
            {
                string points = Path.Combine(service.Data, "point.txt");
                // Hiding point.txt makes the knowledge-point download fail. Login still opens, but
                // g_point.dat must not be written.
                File.Move(points, points + ".away");
                Assert.Contains("[shown] Login/pLogin", new Game("Login").Do("wait 0.5"));
                Assert.False(File.Exists("PersistentData/g_point.dat"));

                File.Move(points + ".away", points);
                Assert.Contains("[shown] Login/pLogin", new Game("Login").Do("wait 0.5"));
                // With the file back, the next start downloads the table that is missing from the
                // cache and loads its 5 points.
                Assert.Equal(5, Global.KnowledgeList.Count);
            }
        }

        [Fact]
        public void WithAFieldEmptyLoginIsRefusedAndEscQuits()
        {
            using (new Service())
            {
                Game game = new Game("Login");
                game.Do("wait 0.5", "type iName student");
                Assert.Contains("[refused] Login/bLogin is not interactable", game.Do("click bLogin"));
                // Return with an empty field must not even start the connection check.
                Assert.DoesNotContain("ConnectCheck", game.Do("key Return", "wait 0.2"));
                Assert.Contains("[quit]", game.Do("key Escape"));
            }
        }

        [Fact]
        public void DownloadsAgainOnlyTheTableThatChangedOnTheService()
        {
            using (Service service = new Service())
            {
                new Game("Login").Do("wait 0.5");
                string lessons = Path.Combine(service.Data, "lesson.txt");
                File.WriteAllText(lessons, File.ReadAllText(lessons).Replace("一般现在时", "一般现在时态"));
                // The new lesson name plus a write time one minute ahead make the service report
                // the lesson table as newer than the cache.
                File.SetLastWriteTimeUtc(lessons, DateTime.UtcNow.AddMinutes(1));

                string printed = new Game("Login").Do("wait 0.5");
                // Exactly one update message shows that only the lesson table is fetched again.
                Assert.Single(Regex.Matches(printed, "检查到后台数据更新"));
                Assert.Contains("检查到后台数据更新，正在下载课程数据", printed);
                Assert.Equal(" 一般现在时态", Global.LessonList[0].LessonName);
            }
        }
    }
}
