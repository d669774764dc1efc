/*
 * Keeps process-wide static state for the client: build and platform settings, server base
 * addresses, the signed-in user's profile and switches, and in-memory lists of questions,
 * knowledge points, lessons and books. SaveConfig and SaveLessonRecord read User and a LessonInfo,
 * flatten them into string pairs and pass them to POST, which returns a WWW request that the
 * caller must wait on. LoadBookRecord goes the other way: it parses a server JSON reply and writes
 * progress into matching entries of LessonList, so LessonList must be filled first. Log, Warn and
 * Error reach the Unity console only while DebugMode is 1.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class Global
{
    public const int TIME_SCALE = 20;
    //const member
    public const string PLATFORM_WIN = "win";
    public const string PLATFORM_ANDROID = "android";
    public const string PLATFORM_IPHONE = "iphone";
    public const string PLATFORM_IPAD = "ipad";
    public const string PLATFORM_EDITOR = "editor";

    /// <summary>
    /// Numeric client codes paired with the PLATFORM strings above; Init.Awake sets the win pair
    /// together.
    /// </summary>
    public const int CLIENT_TYPE_WIN    = 1;
    public const int CLIENT_TYPE_ANDROID= 2;
    public const int CLIENT_TYPE_IPHONE = 3;
    public const int CLIENT_TYPE_IPAD   = 4;
    public const int CLIENT_TYPE_EDITOR = 99;
   
    public static DateTime LoginTime;
    //记忆周期
    public static DateTime MemoryerNow;

    public const int INITBOX              = 0;
    public const int ALLBOX               = 1;
    public const int WHITEBOX             = 2;
    public const int YELLOWBOX            = 3;
    public const int GREENBOX             = 4;
    public const int BLUEBOX              = 5;
    public const int PURPLEBOX            = 6;
    /// <summary>
    /// Lexicon ids are fixed codes, not in declaration order: LEXICON_CET4 is 4 and LEXICON_PRIMARY
    /// is 5.
    /// </summary>
    public const int LEXICON_NONE         = 0;
    public const int LEXICON_JUNIOR       = 1;
    public const int LEXICON_SENIOR       = 2;
    public const int LEXICON_FREE         = 3;
    public const int LEXICON_PRIMARY      = 5;
    public const int LEXICON_CET4         = 4;
    public const int LEXICON_CET6         = 6;
    public const int LEXICON_POST         = 7;
    public const int LEXICON_IELTS        = 8;
    public const int LEXICON_TOEFL        = 9;
    public const int INIT_BOOK_ID         = 0;


    /// <summary>
    /// Start at zero and are set by Init.Awake at startup.
    /// </summary>
    public static int MajorVer         = 0;
    public static int MinorVer         = 0;
    public static int RevisionVer      = 0;

    public static string SoftName      = "grammar";
    /// <summary>
    /// 1 turns on Log, Warn and Error; Init.Awake sets it in the editor or when the config file
    /// contains DEBUGMODE=1.
    /// </summary>
    public static int DebugMode        = 0;
    public static bool FullScreenMode  = false;

    /// <summary>
    /// Relative path, so File.Exists in Init.Awake resolves it against the process working
    /// directory.
    /// </summary>
    public static readonly string DebugFile = "config.txt";

    public static Texture2D Welcome    = null;

    /// <summary>
    /// WebServer can be replaced by a WEBSERVER= line in DebugFile; Server is the base that
    /// SaveConfig and SaveLessonRecord append their script names to.
    /// </summary>
    public static string WebServer     = "http://www.learnhub.example/api/";
    public static string DataServer    = "http://www.learnhub.example/api/grammar/";
    public static string Server        = "http://203.0.113.10/api/grammar/";
    public static string VoiceServer   = "http://voice.learnhub.example/";
    /// <summary>
    /// Defaults to the android value but is overwritten with the win value in Init.Awake.
    /// </summary>
    public static string Platform      = PLATFORM_ANDROID;
    public static int    ClientType    = 0;

    public static int IsFirstLogin     = 0;
    public static int IsShowInfo       = 1;

    /// <summary>
    /// Shared lists; LoadBookRecord changes LessonList entries in place rather than replacing them.
    /// </summary>
    public static List<QuestionInfo> QuestionList = new List<QuestionInfo>();
    public static List<KnowledgeInfo> KnowledgeList = new List<KnowledgeInfo>();
    public static List<LessonInfo> LessonList = new List<LessonInfo>();
    public static List<BookInfo> BookList = new List<BookInfo>();

    /// <summary>
    /// One user per process; SaveConfig and SaveLessonRecord read UserId and PassWord from here for
    /// every request.
    /// </summary>
    public static class User
    {
        //用户id
        public static int      UserId          = 0;
        //手机号
        public static string   UserName        = string.Empty;
        //昵称
        public static string   NickName        = string.Empty;
        //头像状态
        public static int      AvatarStatus;
        //密码
        public static string   PassWord;
        //个人简介
        public static string   Intro           = string.Empty;
        //公司
        public static string   Company         = string.Empty;
        //性别 男0 女1
        public static int      Sex;
        //手机
        public static string   Phone           = string.Empty;
        //个人时间
        public static DateTime ActiveTime      = new DateTime(1, 1, 1, 0, 0, 0);
        //生日
        public static DateTime Birthday;
        //真实姓名
        public static string   RealName        = string.Empty;
        //用户组   0普通会员  100十万学员 200十万教师 500 内部员工 保留到1000
        public static int      UserGroup;
        //学生所在的学校id
        public static int      SchoolId        = 0;
        public static string   SchoolName      = string.Empty;
        //所在班级
        public static int      ClassId         = 0;
        //班级导师
        public static int      TeacherId       = 0;
        public static string   TeacherName     = string.Empty;
        //第一次登录时间
        public static DateTime FirstLogin;
        //连续登录天数
        public static int      ContinuousLoginDays;
        //等级,暂定9级，每单级别所需点数前端固定
        public static int LogLevel                   = 4;
        public static int LoginPoint;
        public static bool IsFirstLogin;
        //购买默认小初高课本
        public static bool BuySomething    = false;
        //用户可以使用的课本
        public static List<int> BookPermissionList = new List<int>() { };
        //客户端是否开启 小学
        public static int EnablePrimary;
        //初中
        public static int EnableJunior;
        //高中
        public static int EnableSenior;
        //cet4
        public static int EnableCet4;
        //cet6
        public static int EnableCet6;
        //托福
        public static int EnableToefl;
        //雅思
        public static int EnableIelts;
        // 选择课本开关
        public static int EnablePost;
        //免费课本开关
        public static int EnableFree = 1;
        //当前在学的课本
        public static int CurrentBookId = 0;
        //当前在学的课
        public static int CurrentLessonId = 1;
        //当前进度的状态
        public static int CurrentStatus;
        //登录记录，当前为第几次登陆
        public static int LoginTimes;
        //上次登录日期
        public static DateTime LastLogin;
        //上次退出日期
        public static DateTime LastLogout;
        //声音开关
        public static int      EnableSound;
        public static int EnableAssistant;
        //图片动画开关
        public static int EnableAnima;
        //科普记忆开关
        public static int EnableMem = 1;
        //拆分细节开关
        public static int EnableDivide = 1;
        //语音音标
        public static int Ipa;
        //语音引擎
        public static string VoiceEngine;
        //科普教练
        public static string Assistant;
        //智能学习队列
        public static int EnableAutoPlan;
        //论坛加密字符串
        public static string   DiscuzSalt = string.Empty;
    }
    public class QuestionInfo
    {
        public int QuestionId;

        public int QuestionType;

        public String Content;

        public String ChoiceA;
        public String ChoiceB;
        public String ChoiceC;
        public String ChoiceD;

        public string Explain;

        public int LexiconId;
        /// <summary>
        /// Knowledge points this question covers, as references into the same KnowledgeInfo
        /// objects.
        /// </summary>
        public List<Global.KnowledgeInfo> PointList = new List<KnowledgeInfo>();
    }

    //知识点
    public class KnowledgeInfo
    {
        public int SubId;
        public int ClassId;
        public String Content;

        /// <summary>
        /// Links to up to two earlier and two later points, forming a graph; any of them may be
        /// null.
        /// </summary>
        public Global.KnowledgeInfo FormerPoint1;
        public Global.KnowledgeInfo FormerPoint2;
        public Global.KnowledgeInfo LatterPoint1;
        public Global.KnowledgeInfo LatterPoint2;
    }

    /// <summary>
    /// A lesson is identified by the pair BookId and LessonId, which is how LoadBookRecord finds
    /// it.
    /// </summary>
    public class LessonInfo
    {
        public int LessonId;
        public String LessonName = string.Empty;
        public int BookId;
        public int LessonNumber;
        public int BoxId;
        public int Right;
        public int Wrong;
        public int Overtime;
        //这个是用来表示当前odd分组的，0代表其他课
        public int StudyLoop;
        public DateTime StudyTime;
        /// <summary>
        /// Per-question tallies that SaveLessonRecord serialises and LoadBookRecord restores.
        /// </summary>
        public List<TinyQuestionInfo> QuestionList = new List<TinyQuestionInfo>();
    }

    public class TinyQuestionInfo
    {
        public int QuestionId;
        public int Right;
        public int Wrong;
        public int Overtime;
    }
    /// <summary>
    /// Returns the UTF-8 MD5 hash as 32 lowercase hex characters, because "x2" pads each byte to
    /// two digits, so byte 10 gives "0a". Any exception is rethrown as a plain Exception whose
    /// message keeps the original text.
    /// </summary>
    public static string Md5(string input)
    {
        try
        {
            MD5 md5 = MD5.Create();
            byte[] buffer = Encoding.UTF8.GetBytes(input);
            byte[] bytes = md5.ComputeHash(buffer);
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                builder.Append(bytes[i].ToString("x2"));
            }
            return builder.ToString();
        }
        catch (Exception ex)
        {
            throw new Exception("Md5() fail,error:" + ex.Message);
        }
    }

    /// <summary>
    /// Each entry of json becomes one form field in iteration order; the WWW is returned
    /// unfinished, so callers must yield on it or poll isDone before reading the reply.
    /// </summary>
    public static WWW POST(string url, JSONStr json)
    {
        WWWForm form = new WWWForm();
        foreach (var kv in json)
        {
            form.AddField(kv.Key, kv.Value);
        }
        WWW www = new WWW(url, form);
        return www;
    }

    /// <summary>
    /// Uploads the sound switch and current book; lexicon_id and bookver_id are always sent as "0".
    /// </summary>
    public static WWW SaveConfig()
    {
        JSONStr json = new JSONStr();
        json.Add("act", "save");
        json.Add("id", User.UserId.ToString());
        json.Add("pwd", User.PassWord);
        json.Add("is_enable_sound", User.EnableSound.ToString());
        json.Add("lexicon_id", "0");
        json.Add("book_id", User.CurrentBookId.ToString());
        json.Add("bookver_id", "0");

        string url = Server + "userconfig.php";
        Log("SaveConfig:" + url);
        return POST(url, json);
    }


    public static WWW SaveLessonRecord(LessonInfo currentLesson)
    {
        // Each question adds "id,right,wrong,overtime;", so questions 12 (2,1,0) and 15 (0,0,1)
        // give "12,2,1,0;15,0,0,1;", the format LoadBookRecord splits back apart.
        string question_status = string.Empty;
        foreach (var question in currentLesson.QuestionList)
        {
            question_status += question.QuestionId.ToString()
                + ',' + question.Right.ToString()
                + ',' + question.Wrong.ToString()
                + ',' + question.Overtime.ToString()
                + ';';
        }
        JSONStr json = new JSONStr();
        json.Add("act", "save");
        json.Add("id", User.UserId.ToString());
        json.Add("pwd", User.PassWord);
        json.Add("book_id", currentLesson.BookId.ToString());
        json.Add("lesson_id", currentLesson.LessonId.ToString());
        json.Add("box_id", currentLesson.BoxId.ToString());
        json.Add("study_loop", currentLesson.StudyLoop.ToString());
        json.Add("question_status", question_status);
        json.Add("right", currentLesson.Right.ToString());
        json.Add("wrong", currentLesson.Wrong.ToString());
        json.Add("overtime", currentLesson.Overtime.ToString());

        string url = Server + "userstudy.php";
        Log("SaveLessonRecord :" + url);
        return POST(url, json);
    }

    /// <summary>
    /// Returns -1 for a null, blank or non-zero error reply and 0 otherwise, including when
    /// lesson_list is empty; lesson_list entries with no matching LessonList entry are ignored.
    /// </summary>
    public static int LoadBookRecord(string result)
    {
        if (result == null || result.Trim() == string.Empty) { return -1; }
        JSONNode json = JSON.Parse(result.Trim());
        int error = json["error"].AsInt;
        if (error != 0)
        {
            return -1;
        }
        if (json["lesson_list"].Count == 0)
        {
            return 0;
        }
        // Every reply entry is compared against every loaded lesson, so the cost grows with the
        // product of both counts.
        for (int i = 0; i < json["lesson_list"].Count; ++i)
        {
            foreach (var lesson in Global.LessonList)
            {
                if (lesson.BookId == json["lesson_list"][i]["book_id"].AsInt
                    && lesson.LessonId == json["lesson_list"][i]["lesson_id"].AsInt)
                {
                    lesson.BoxId = json["lesson_list"][i]["box_id"].AsInt;
                    lesson.Right = json["lesson_list"][i]["right"].AsInt;
                    lesson.Wrong = json["lesson_list"][i]["wrong"].AsInt;
                    lesson.Overtime = json["lesson_list"][i]["overtime"].AsInt;
                    // Convert.ToDateTime throws FormatException if study_time is not a date
                    // string.
                    lesson.StudyTime = Convert.ToDateTime(json["lesson_list"][i]["study_time"].Value);
                    lesson.StudyLoop = json["lesson_list"][i]["study_loop"].AsInt;

                    if (json["lesson_list"][i]["question_status"].Value != string.Empty
                        && json["lesson_list"][i]["question_status"].Value != null)
                    {
                        // The trailing ';' written by SaveLessonRecord leaves an empty last
                        // element, which the check below skips.
                        string[] tmp = json["lesson_list"][i]["question_status"].Value.Split(';');
                        foreach (string line in tmp)
                        {
                            if (line == string.Empty) { continue; }
                            string[] valueList = line.Split(',');
                            // Each segment needs four comma-separated integers; fewer throws
                            // IndexOutOfRangeException and non-numbers throw FormatException.
                            int question_id = int.Parse(valueList[0]);
                            // Every question with this id is updated, and questions missing from
                            // the string keep their current tallies.
                            foreach (var question in lesson.QuestionList)
                            {
                                if (question.QuestionId == question_id)
                                {
                                    question.Right = int.Parse(valueList[1]);
                                    question.Wrong = int.Parse(valueList[2]);
                                    question.Overtime = int.Parse(valueList[3]);
                                }
                            }
                        }
                    }
                }
            }
        }
        return 0;
    }
    //课本信息
    public class BookInfo
    {
        public int      BookId;
        public string   BookName;
        public string   Intro;
        public int      LexiconId;
        public int      BookVer;
    }

    /// <summary>
    /// Returns the first book with this id, or null when BookList has none.
    /// </summary>
    public static BookInfo GetBookById(int bookId)
    {
        foreach (var book in BookList)
        {
            if (book.BookId == bookId) { return book; }
        }
        return null;
    }

    public static bool UserPermission(int bookId)
    {
        foreach (int id in Global.User.BookPermissionList)
        {
            if (id == bookId) { return true; }
        }
        return false;
    }

    /// <summary>
    /// Log, Warn and Error drop the message unless DebugMode is 1, so release runs without the
    /// config flag stay silent.
    /// </summary>
    public static void Log(System.Object log)
    {
        if (Global.DebugMode == 1) { Debug.Log(log); }
    }

    public static void Warn(System.Object log)
    {
        if (Global.DebugMode == 1) { Debug.LogWarning(log); }
    }

    public static void Error(System.Object log)
    {
        if (Global.DebugMode == 1) { Debug.LogError(log); }
    }
}
