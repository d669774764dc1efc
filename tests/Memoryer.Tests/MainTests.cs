/*
 * Logs in through Login and checks what Main and the screens reached from it show. Some tests
 * first post a study record to the service with SaveYellowLesson or a direct Post, so the game
 * loads it when it enters Main. The tests then read the printed texts, sprites and colors, or
 * change the lesson list in Global while a screen stays open. Other tests check the Book, User,
 * Setting and KnowTree screens, and the quit path that saves the chosen book and logs out on the
 * service.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Memoryer.Tests
{
    public class MainTests
    {
        // student's Unit 1 of the first book, studied today into the yellow box: 2 right, 1 wrong
        private static void SaveYellowLesson(Service service)
        {
            // A record posted before login is what the game loads for lesson 101. Box 3 is drawn
            // yellow in the list, and the counts of 2 right and 1 wrong give the accuracy of 67%.
            service.Post("userstudy.php", "act", "save", "book_id", "10001", "lesson_id", "101", "box_id", "3", "right", "2",
                "wrong", "1", "overtime", "0", "study_loop", "0", "question_status", "1,1,0,0;2,1,1,0;");
        }

        [Fact]
        public void ListsTheLessonsWithTheirBoxAndTheDaysUntilTheNextStudy()
        {
            using (Service service = new Service())
            {
                SaveYellowLesson(service);
                Game game = Game.LogIn("student", "123456");
                // The player prints line breaks escaped, so the expected text holds a backslash
                // followed by n.
                Assert.Contains("您已经连续登陆1天\\n您总计获得了10点积分\\n您的老师是王老师\\n您所属的学校是第一中学", game.Do("show tInfo"));
                Assert.Contains("sprite=welcome.png", game.Do("show iWelcome"));
                // bInfo closes the info panel that Main opens after login, and bStudy then lists
                // the lessons.
                string printed = game.Do("click bInfo", "click bStudy");
                Assert.Contains("[text] item0/tName = Unit 1 一般现在时", printed);
                Assert.Contains("[text] item2/tCount = 题目数量: 2", printed);
                Assert.Contains("[text] item0/tLoop = 第1遍学习", printed);
                // Lesson 101 was studied today into box 3, so it is due in one day and the OK
                // button stays disabled.
                Assert.Contains("[text] Main/tLessonTip = 您还有1天才可以学习", printed);
                Assert.Contains("[interactable] Main/bStudyOk = False", printed);
                // the first lesson due again while the screen stays open
                Global.LessonList[0].StudyTime = System.DateTime.Today.AddDays(-1);
                printed = game.Do("click bStudyCancel", "click bStudy");
                Assert.Contains("[hidden] Main/pLessonTip", printed);
                Assert.Contains("[interactable] Main/bStudyOk = True", printed);
                // Today's date is put back so that the box colors below are checked for a lesson
                // that is not due.
                Global.LessonList[0].StudyTime = System.DateTime.Today;
                game.Do("click bStudyCancel", "click bStudy");
                // item0 shows yellow from its box 3 record, and item1, which has no record, shows
                // white.
                Assert.Contains("iBox shown, Image " + Color.yellow, game.Do("show item0/iBox"));
                Assert.Contains("iBox shown, Image " + Color.white, game.Do("show item1/iBox"));
                // Picking item1, which has no record, makes it studiable at once and hides the
                // waiting tip.
                printed = game.Do("click item1");
                Assert.Contains("[hidden] Main/pLessonTip", printed);
                Assert.Contains("[interactable] Main/bStudyOk = True", printed);
                Assert.Contains("[scene] Study", game.Do("click bStudyOk"));
            }
        }

        [Fact]
        public void ShowsTheKnowledgePointsAndTheAccuracyOfALesson()
        {
            using (Service service = new Service())
            {
                SaveYellowLesson(service);
                Game game = Game.LogIn("student", "123456");
                string printed = game.Do("click bStudy", "click item0/bPoint");
                // 2 right out of 3 answers is 66.67%, which is shown rounded as 67%.
                Assert.Contains("[text] Main/tPoint = 您的本课正确率为 :67%", printed);
                // Only one knowledge-point item is listed for this lesson.
                Assert.Single(Regex.Matches(printed, @"\[text\] item\d = "));
                Assert.Contains("[text] item0 = 一般现在时：", printed);
                // The yellow box icon takes its clicked sprite, while the white one shows grey.
                Assert.Contains("sprite=Img/Main/cYellowClick", game.Do("show iYellow"));
                Assert.Contains("sprite=Img/Main/cGrey", game.Do("show iWhite"));
                // OK hides the panel and also removes the list items, since item0 no longer
                // appears under lvPoint.
                printed = game.Do("click bPointOk", "show lvPoint");
                Assert.Contains("[hidden] Main/pPoint", printed);
                Assert.DoesNotContain("item0", printed);
            }
        }

        [Fact]
        public void QuitSavesTheConfigAndLogsOutOnTheService()
        {
            using (Service service = new Service())
            {
                Game game = Game.LogIn("student", "123456");
                // The wait lets the choice of the second book finish before quitting.
                game.Do("click bBook", "click item1", "wait 0.1");
                // After the confirmation, the saving text and the end sound come first. The quit
                // itself follows only after the wait of 2.5 seconds.
                string printed = game.Do("click bQuit", "click bQuitYes");
                Assert.Contains("[text] Main/tWatting = 正在保存数据.....", printed);
                Assert.Contains("[sound] Main/aEnd", printed);
                Assert.DoesNotContain("[quit]", printed);
                Assert.Contains("[quit]", game.Do("wait 2.5"));
                // On the service the learner is now offline, and a new login returns book 20001 as
                // the saved current book.
                Assert.Contains("\"online\":0", service.Post("userinfo.php", "act", "check", "name", "student"));
                Assert.Contains("\"book_id\":20001", service.Post("userinfo.php", "act", "login"));
            }
        }

        [Fact]
        public void ALearnerChoosesAPermittedBookAndItsRecordsAreLoaded()
        {
            using (Service service = new Service())
            {
                // A box 4 record for lesson 201 of the second book makes that lesson not due once
                // the book is chosen.
                service.Post("userstudy.php", "act", "save", "book_id", "20001", "lesson_id", "201", "box_id", "4", "right", "2",
                    "wrong", "0", "overtime", "0", "study_loop", "0", "question_status", "9,1,0,0;10,1,0,0;");
                Game game = Game.LogIn("student", "123456");
                string printed = game.Do("click bBook");
                Assert.Contains("[scene] Book", printed);
                Assert.Contains("[text] item0/tName = 初中英语语法", printed);
                Assert.Contains("[text] item1/tName = 高中英语语法", printed);
                // item1 is the second book, and choosing it returns to Main with CurrentBookId
                // switched.
                Assert.Contains("[scene] Main", game.Do("click item1", "wait 0.1"));
                Assert.Equal(20001, Global.User.CurrentBookId);
                printed = game.Do("click bStudy");
                Assert.Contains("[text] item0/tName = Unit 1 定语从句", printed);
                Assert.Contains("[text] Main/tLessonTip = 您还有1天才可以学习", printed);
                // Back from Book returns to Main without choosing a book.
                Assert.Contains("[scene] Main", game.Do("click bBook", "click bBack"));
            }
        }

        [Fact]
        public void ALearnerWithoutABookIsToldToChooseOneAndSeesOnlyThePermittedOnes()
        {
            using (new Service())
            {
                // This learner has no current book, so Study only shows the tip. Book lists just
                // the one permitted book.
                Game game = Game.LogIn("newbie", "abc123");
                Assert.Contains("[shown] Main/pTip", game.Do("click bStudy"));
                string printed = game.Do("click bBook");
                Assert.Contains("[text] item0/tName = 初中英语语法", printed);
                Assert.DoesNotContain("高中英语语法", printed);
            }
        }

        [Fact]
        public void UserShowsTheProfileAndMainLeadsToEachScreen()
        {
            using (new Service())
            {
                Game game = Game.LogIn("student", "123456");
                string printed = game.Do("click bUser");
                foreach (string text in new[] { "tUserName = student", "tNickName = 小明", "tSex = 男", "tBirthday = 2010/05/01", "tPhone = 13800000001", "tIntro = 我爱学英语" })
                {
                    Assert.Contains("[text] User/" + text, printed);
                }
                // Coming back from User must not open the info panel again.
                printed = game.Do("click bBack");
                Assert.Contains("[scene] Main", printed);
                Assert.DoesNotContain("[shown] Main/pInfo", printed);
                Assert.Contains("[scene] Setting", game.Do("click bSetting"));
                game.Do("click bBack");
                Assert.Contains("[scene] KnowTree", game.Do("click bTree"));
            }
        }
    }
}
