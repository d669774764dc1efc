/*
 * Plays lessons in the Study scene and checks the WordSort question queue behind it. The helpers
 * read WordSort.GetCurrent to learn which question is shown, then build the commands a learner
 * would give. A choice question takes a click on a choice button, and a blank takes one key per
 * letter. AnswerRightUntil repeats right answers followed by bNext. The scene tests follow the
 * messages, counters, box moves and the records saved on the service, while the last test drives
 * WordSort directly, with no game.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Memoryer.Tests
{
    public class StudyTests
    {
        // a learner logged in as student, in Study on the lesson of Main's item, the first question shown
        private static Game StartLesson(string item)
        {
            Game game = Game.LogIn("student", "123456");
            // bInfoOk closes the start panel, so the first question is on screen when the game is
            // returned.
            game.Do("click bStudy", "click " + item, "click bStudyOk", "click bInfoOk");
            return game;
        }

        private static string RightChoice(Global.QuestionInfo question)
        {
            // QuestionType 1 to 4 marks the right choice; for example, type 2 gives ChoiceB at
            // index 1.
            return new[] { question.ChoiceA, question.ChoiceB, question.ChoiceC, question.ChoiceD }[question.QuestionType - 1];
        }

        // what a learner does to answer the question shown, right or wrong: a choice, or the letters of the blank
        private static string[] Answer(bool right)
        {
            Global.QuestionInfo question = WordSort.GetCurrent();
            // A positive QuestionType is a choice question, and 0 is a blank to fill.
            if (question.QuestionType > 0)
            {
                // For a wrong answer, QuestionType % 4 picks the next letter round, which is never
                // the right one: type 1 picks B, and type 4 gives 0, which picks A.
                return new[] { "click bChoice" + "ABCD"[right ? question.QuestionType - 1 : question.QuestionType % 4] };
            }
            // The letters are the text between the first [ and the last ] of Content, with spaces
            // removed; for example, "a [b c]" gives "bc". A wrong answer types z once per letter.
            string letters = Regex.Match(question.Content, @"\[(.*)\]").Groups[1].Value.Replace(" ", string.Empty);
            return letters.Select(letter => "key " + (right ? letter : 'z')).ToArray();
        }

        private static string AnswerRightUntil(Game game, System.Func<Global.QuestionInfo, bool> until)
        {
            string printed = string.Empty;
            // The loop stops at the end of the queue, when GetCurrent is null, or leaves
            // unanswered the first shown question that meets the condition.
            while (WordSort.GetCurrent() != null && !until(WordSort.GetCurrent()))
            {
                printed += game.Do(Answer(true).Append("click bNext").ToArray());
            }
            return printed;
        }

        [Fact]
        public void StudiesALessonToTheEndAndItMovesToTheYellowBox()
        {
            using (Service service = new Service())
            {
                Game game = Game.LogIn("student", "123456");
                game.Do("click bStudy");
                // The lesson started here holds 3 questions.
                Assert.Contains("[text] Study/tInfo = 当前课本题目总数为3\\n是否开始学习?", game.Do("click bStudyOk"));
                string printed = game.Do("click bInfoOk");
                for (int i = 0; i < 3; i++)
                {
                    // Each question starts with a 30-second timer on screen.
                    Assert.Contains("[shown] Study/tSec = 30", printed);
                    bool choice = WordSort.GetCurrent().QuestionType > 0;
                    printed = game.Do(Answer(true));
                    // A right choice is shown with its answer, while a right blank only says it
                    // was right.
                    Assert.Contains(choice ? "[text] Study/tAnswer = 正确，答案为：" : "[text] Study/tAnswer = 正确", printed);
                    Assert.Contains("[sound] Study/RightAudio", printed);
                    printed = game.Do("click bNext");
                }
                Assert.Contains("[text] Study/tResult = 当前课本所有题目学习完毕!\\n总计3道题目\\n您做完这一课总共做了3遍\\n", printed);
                Assert.Contains("[shown] Study/bResult", printed);
                // One run with all answers right puts lesson 101 into box 3 on the service, and
                // the lesson is then not due until the next day.
                Assert.Contains("\"lesson_id\":\"101\",\"box_id\":\"3\"", service.Post("userstudy.php", "act", "load", "book", "10001"));
                game.Do("click bResult");
                Assert.Contains("[text] Main/tLessonTip = 您还有1天才可以学习", game.Do("click bStudy"));
            }
        }

        [Fact]
        public void AWrongChoiceAndATimeOutShowTheAnswerAndComeBackLater()
        {
            using (new Service())
            {
                Game game = StartLesson("item0");
                AnswerRightUntil(game, question => question.QuestionType > 0);
                Global.QuestionInfo wrong = WordSort.GetCurrent();
                string printed = game.Do(Answer(false));
                Assert.Contains("[text] Study/tAnswer = 错误，答案为：\\n" + RightChoice(wrong), printed);
                Assert.Contains("[text] Study/tExplain = " + wrong.Explain, printed);
                Assert.Contains("[sound] Study/WrongAudio", printed);
                Assert.Contains("[text] Study/tScoreWrong = 错误次数 1", printed);
                // QueueNum counts the lesson's entries plus the re-queued ones. The 3 questions
                // plus this wrong answer give 4.
                Assert.Equal(4, WordSort.QueueNum());

                // After bNext, 31 seconds outlast the 30-second timer of the next question. The
                // time-out counts as Overtime 1 and adds a fifth entry.
                string later = game.Do("click bNext", "wait 31");
                Assert.Matches("超时，正确答案：|时间到，您没能正确填写", later);
                Assert.Equal(1, Global.LessonList[0].Overtime);
                Assert.Equal(5, WordSort.QueueNum());
                later += game.Do("click bNext") + AnswerRightUntil(game, question => false);
                // Answering the rest right reaches a re-queued question, which is shown as its
                // second appearance.
                Assert.Contains("[text] Study/tScoreTotal = 本题出现第2次", later);
            }
        }

        [Fact]
        public void ABlankIsFilledByTheOnScreenKeysWithThreeChances()
        {
            using (new Service())
            {
                Game game = StartLesson("item0");
                AnswerRightUntil(game, question => question.QuestionType == 0);
                Assert.Contains("pBoard shown", game.Do("show pBoard"));
                Assert.Contains("\"She _____ apples.\"", game.Do("show tContent"));
                Assert.Contains("\"like 的第三人称单数\"", game.Do("show tBlankTip"));
                Assert.Contains("pBlankSen shown", game.Do("show pBlankSen"));
                // bZ fills the first underscore and Backspace clears it again.
                string printed = game.Do("click bZ", "click bBackspace");
                Assert.Contains("[text] Study/tContent = She z____ apples.", printed);
                Assert.Contains("[text] Study/tContent = She _____ apples.", printed);
                // Five letters fill the five underscores, and each wrong fill uses one of three
                // chances. After the third, the word is filled in and bNext appears.
                string[] wrong = Enumerable.Repeat("click bZ", 5).ToArray();
                Assert.Contains("[text] Study/tAnswer = 错误，还有两次机会", game.Do(wrong));
                Assert.Contains("[text] Study/tAnswer = 错误，还有一次机会", game.Do(wrong));
                printed = game.Do(wrong);
                Assert.Contains("[text] Study/tAnswer = 三次拼写错误", printed);
                Assert.Contains("[text] Study/tContent = She likes apples.", printed);
                Assert.Contains("[shown] Study/bNext", printed);
            }
        }

        [Fact]
        public void ThePointOfEachAnsweredQuestionAndTheWaysBackToMain()
        {
            using (new Service())
            {
                Game game = StartLesson("item0");
                while (WordSort.GetCurrent() != null)
                {
                    Global.QuestionInfo question = WordSort.GetCurrent();
                    // A question with an empty PointList shows the no-point text in place of its
                    // first point.
                    string point = question.PointList.Count == 0 ? "没有相应知识点" : question.PointList[0].Content;
                    game.Do(Answer(true));
                    Assert.Contains("\"" + point + "\"", game.Do("click bPoint", "show tPoint"));
                    game.Do("click bPointOk", "click bNext");
                }
                // After the result, item1 is opened and then left from the start panel with
                // bInfoBack.
                game.Do("click bResult", "click bStudy", "click item1", "click bStudyOk");
                Assert.Contains("[scene] Main", game.Do("click bInfoBack"));
                game.Do("click bStudy", "click item1", "click bStudyOk", "click bInfoOk");
                // One answer is given first, so the quit panel is tried in the middle of a lesson.
                game.Do(Answer(true));
                Assert.Contains("[shown] Study/pQuit", game.Do("click bQuit"));
                Assert.Contains("[scene] Main", game.Do("click bQuitYes"));
            }
        }

        [Fact]
        public void WhenTheServiceIsGoneAtTheEndTheLearnerCanStillGoBackToMain()
        {
            // No using block is used here because the service is disposed in the middle of the
            // test.
            Service service = new Service();
            // item2 holds two questions, so the answer after the disposal finishes the lesson
            // while the service is gone.
            Game game = StartLesson("item2");
            game.Do(Answer(true).Append("click bNext").ToArray());
            service.Dispose();
            string printed = game.Do(Answer(true).Append("click bNext").ToArray());
            Assert.Contains("[shown] Study/pResult", printed);
            Assert.Contains("[shown] Study/bResult", printed);
            Assert.Contains("[scene] Main", game.Do("click bResult"));
        }

        /// <summary>
        /// A lesson in box 3, 4 or 5 with loop 0 moves up one box, while box 6 with loop 1 goes
        /// back to box 3 with loop 2.
        /// </summary>
        [Theory]
        [InlineData(3, 0, 4, 0)]
        [InlineData(4, 0, 5, 0)]
        [InlineData(5, 0, 6, 0)]
        [InlineData(6, 1, 3, 2)]
        public void AFinishedLessonMovesToItsNextBoxAndItsRecordIsSaved(int box, int loop, int nextBox, int nextLoop)
        {
            using (Service service = new Service())
            {
                Game game = Game.LogIn("student", "123456");
                // Unit 3, in that box since long ago
                Global.LessonInfo lesson = Global.LessonList.Find(l => l.LessonId == 103);
                // The box and loop are set in memory after login, so they replace the values
                // loaded from the service.
                lesson.BoxId = box;
                lesson.StudyLoop = loop;
                game.Do("click bStudy", "click item2", "click bStudyOk", "click bInfoOk");
                AnswerRightUntil(game, question => false);
                Assert.Equal(nextBox, lesson.BoxId);
                Assert.Equal(nextLoop, lesson.StudyLoop);
                // The saved record carries the new box and loop, 2 right answers and the status of
                // questions 7 and 8.
                Assert.Contains("{\"book_id\":\"10001\",\"lesson_id\":\"103\",\"box_id\":\"" + nextBox + "\",\"right\":\"2\",\"wrong\":\"0\","
                    + "\"overtime\":\"0\",\"study_loop\":\"" + nextLoop + "\",\"question_status\":\"7,1,0,0;8,1,0,0;\"",
                    service.Post("userstudy.php", "act", "load", "book", "10001"));
            }
        }

        [Fact]
        public void WordSortRequeuesAWrongOrLateQuestionUntilItsFourthWrongAndCounts()
        {
            // Restart empties the static lists, so only these two questions are in play.
            Game.Restart();
            Global.LessonInfo lesson = new Global.LessonInfo();
            foreach (int id in new[] { 1, 2 })
            {
                Global.QuestionList.Add(new Global.QuestionInfo { QuestionId = id });
                lesson.QuestionList.Add(new Global.TinyQuestionInfo { QuestionId = id });
            }
            WordSort.InitWord(lesson);
            Assert.Equal(2, WordSort.GetQuestionNum());
            int first = WordSort.GetCurrent().QuestionId;
            // On each of the first three wrongs the question stays current and the queue grows by
            // one, up to 3 extra: 3, 4, 5. WrongNum stays 1 while the question remains queued.
            for (int wrong = 1; wrong <= 4; wrong++)
            {
                Assert.Equal(first, WordSort.GetCurrent().QuestionId);
                WordSort.SetResult(WordSort.RESULT_WRONG);
                Assert.Equal(2 + System.Math.Min(wrong, 3), WordSort.QueueNum());
                // At the fourth wrong the queue stays at 5, WrongNum drops to 0 and RightNum
                // becomes 1.
                Assert.Equal(wrong < 4 ? 1 : 0, WordSort.WrongNum());
                Assert.Equal(wrong < 4 ? 0 : 1, WordSort.RightNum());
            }
            // The ids are 1 and 2, so 3 - first is the other question.
            Assert.Equal(3 - first, WordSort.GetCurrent().QuestionId);
            WordSort.SetResult(WordSort.RESULT_RIGHT);
            Assert.Null(WordSort.GetCurrent());
            Assert.Equal(2, WordSort.RightNum());
            // The lesson totals count each of the four wrongs and the one right answer.
            Assert.Equal(4, lesson.Wrong);
            Assert.Equal(1, lesson.Right);
            Assert.Equal(4, lesson.QuestionList.Find(q => q.QuestionId == first).Wrong);

            // InitWord on the same lesson starts a new queue. A time-out re-queues the question as
            // a wrong does, and it is also counted in Overtime.
            WordSort.InitWord(lesson);
            WordSort.SetResult(WordSort.RESULT_OVERTIME);
            Assert.Equal(3, WordSort.QueueNum());
            Assert.Equal(1, WordSort.WrongNum());
            Assert.Equal(1, lesson.Overtime);
        }
    }
}
