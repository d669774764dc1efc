/*
 * Runs the login scene. On start it checks the client version with the web server. It then loads
 * five data sets (questions, knowledge points, question-to-point links, lessons, books), each from
 * a local cache file or, when the cache is missing or older than the server's timestamp, from the
 * data server. Only then does the login panel appear, and a login goes through ConnectCheck and
 * then ConnectLogin, which opens the Main scene. Results land in static Global fields and lists,
 * while ShowMsg and FixedUpdate animate a status line and ShowVerInfo reports errors in a dialog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using System;
using System.IO;
using UnityEngine.UI;
using Ionic.Zlib;

public class Login : MonoBehaviour
{

    /// <summary>
    /// Debug-only object, shown in Awake only when Global.DebugMode is 1.
    /// </summary>
    public GameObject Reporter;
    public GameObject pLogin;
    public GameObject pVer;

    public Text tVer;
    public Text tMsg;
    public Text tVerInfo;

    public Button bLogin;
    public Button bQuit;
    public Button bVerClose;
    public Button bVerQuit;

    public InputField iName;
    public InputField iPwd;

    public AudioSource aWelcome;

    /// <summary>
    /// Milliseconds counted by FixedUpdate toward the next dot of the status animation.
    /// </summary>
    private int tmpMilliSec = 0;
    /// <summary>
    /// Number of dots currently appended to the status text; cycles from 1 to 5.
    /// </summary>
    private int tmpPointNum = 0;
    /// <summary>
    /// Base status text that FixedUpdate decorates with dots or progress; set through ShowMsg.
    /// </summary>
    private string tmpMsg = string.Empty;
    /// <summary>
    /// Set to 1 only when the question cache file is missing, which then forces every later data
    /// set to download as well, as a first-time setup.
    /// </summary>
    private int NeedDown = 0;
    private int NeedDownPoint = 0;
    /// <summary>
    /// Per-set flags set to 1 when that cache file is missing or older than the server's timestamp
    /// for it; all are reset to 0 before loading starts.
    /// </summary>
    private int NeedDownQuestion = 0;
    private int NeedDownLesson = 0;
    private int NeedDownBook = 0;
    private int NeedDownQuestionPoint = 0;

    /// <summary>
    /// While true, FixedUpdate shows the progress of downloadOperation; it is cleared only after
    /// the last data set is loaded.
    /// </summary>
    private bool Downloading = false;
    private WWW downloadOperation;

    private void Awake()
    {
        // Builds the label as "Version major.minor.revision" from the Global version numbers.
        tVer.text = "Version " + Global.MajorVer + "." + Global.MinorVer + "." + Global.RevisionVer;
        if (Global.DebugMode == 1)
        {
            tVer.text += " 测试版";
            Reporter.SetActive(true);
        }
        else
        {
            Reporter.SetActive(false);
        }
    }

    // Use this for initialization
    void Start()
    {
        //添加登录按钮事件
        bLogin.onClick.AddListener(OnLoginClick);
        bQuit.onClick.AddListener(OnQuitClick);
        bVerQuit.onClick.AddListener(OnQuitClick);
        bVerClose.onClick.AddListener(OnVerCloseClick);

        ShowMsg("正在连接网络");

        //检查当前软件是否合法版本
        Global.Log("call CheckVersion()");
        // CheckVersion runs as a coroutine across many frames, loading all data before the login
        // panel can appear.
        StartCoroutine(CheckVersion());

        // The button stays disabled until Update sees a key press with both fields filled.
        bLogin.interactable = false;
    }

    /// <summary>
    /// Hides the login panel and shows the status line; the text itself is written by FixedUpdate,
    /// so it changes on the next 600 ms tick or, during a download, on the next fixed step.
    /// </summary>
    void ShowMsg(string msg)
    {
        pLogin.gameObject.SetActive(false);
        tmpMsg = msg;
        tMsg.gameObject.SetActive(true);
    }

    void FixedUpdate()
    {
        // Counts each fixed step as 20 ms, so 30 calls make one 600 ms dot interval.
        tmpMilliSec += 20;
        if(Downloading == true)
        {
            // During a download the progress percentage overwrites the text every step, e.g.
            // progress 0.5 shows the message followed by " - 50.00%"; the dot text below replaces
            // it for only one step every 600 ms.
            tMsg.text = tmpMsg + " - " + string.Format("{0:F}%", downloadOperation.progress * 100f);
        }
        if(tmpMilliSec >= 600)
        {
            tmpPointNum++;
            string tmpPoint = string.Empty;
            for(int i=0;i< tmpPointNum; i++)
            {
                tmpPoint += ".";
            }
            tMsg.text = tmpMsg + tmpPoint;
            tmpMilliSec = 0;
        }
        // The reset comes after drawing, so the dots run 1, 2, 3, 4, 5 and then start again at 1.
        if(tmpPointNum == 5)
        {
            tmpPointNum = 0;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Escape quits from any state of this scene, including while data is loading.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Global.Log("Press Esc");
            OnQuitClick();
        }

        
        //检测按键
        if (Input.GetKeyDown(KeyCode.Return))
        {
            // Enter logs in only when both fields hold non-blank text, the same rule OnLoginClick
            // checks again.
            if (iPwd.text.Trim() != string.Empty && iName.text.Trim() != string.Empty)
            {
                OnLoginClick();
            }
        }

        // Tab moves focus from the name field to the password field; from any other focus it goes
        // back to the name field.
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (iName.isFocused)
            {
                iPwd.Select();
            }
            else
            {
                iName.Select();
            }
        }

        // Button state is re-evaluated only on a key press, so text entered without a key-down
        // event does not enable it until the next key.
        if (Input.anyKeyDown)
        {
            if (iPwd.text.Trim() != string.Empty && iName.text.Trim() != string.Empty)
            {
                bLogin.interactable = true;
            }
            else
            {
                bLogin.interactable = false;
            }
        }
    }

    void OnLoginClick()
    {
        // Guard repeated here because both the button and the Enter key call this method.
        if (iPwd.text.Trim() != string.Empty && iName.text.Trim() != string.Empty)
        {
            StartCoroutine(ConnectCheck());
        }
    }

    void OnVerCloseClick()
    {
        pVer.SetActive(false);
        // Books are the last data set CheckVersion loads, so a non-empty list means loading
        // finished and the login panel can return; otherwise the dialog closes with only the
        // status line showing.
        if (Global.BookList.Count > 0) //数据已加载，可以重新登录
        {
            ShowButton();
        }
    }

    void OnQuitClick()
    {
        Global.Log("======================Application Quit===================");
        Application.Quit();
    }

    IEnumerator CheckVersion()
    {
        // Posts the platform, version numbers and software name; the reply supplies server
        // addresses and one timestamp per data set used below.
        string url = Global.WebServer + "version.php";
        JSONStr jsonStr = new JSONStr();
        jsonStr.Add("act", "check");
        jsonStr.Add("platform", Global.Platform);
        jsonStr.Add("major", Global.MajorVer.ToString());
        jsonStr.Add("minor", Global.MinorVer.ToString());
        jsonStr.Add("revision", Global.RevisionVer.ToString());
        jsonStr.Add("soft", Global.SoftName);

        Global.Log("CheckVersion:" + url + "?" + jsonStr.ToUrlPar());
        WWW www = Global.POST(url, jsonStr);

        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Global.Log(www.error);
            ShowVerInfo("网络连接失败(id:1010A)，请检查网络再重新尝试", 0);
            yield break;
        }


        Global.Log("version check return - " + www.text);

        if (www.text.Trim() == string.Empty || www.text == null)
        {
            ShowVerInfo("网络连接失败(id:1010B)，请检查网络再重新尝试", 0);
            yield break;
        }

        string info = string.Empty;
        JSONNode checkVerJson = JSON.Parse(www.text.Trim());
        int error = checkVerJson["error"].AsInt; // -1:sql error, -2:parm error, -3:server fix, 1:is new version, 2:need update, 0:ok

        if (error == -1)
        {
            ShowVerInfo("数据库连接失败(id:10101)，请检查网络再重新尝试", 0);
            yield break;
        }
        if (error == -2)
        {
            ShowVerInfo("参数传递错误(id:10102)，请检查网络再重新尝试", 0);
            yield break;
        }
        if (error == -3)
        {
            ShowVerInfo("服务器正在维护(id:10103)，请稍候再尝试，或者登录www.service.example查看详细信息", 1);
            yield break;
        }

        // Code 1 only informs: the dialog is shown with a close button and loading carries on,
        // while code 0 continues without a dialog.
        if (error == 1)
        {
            info = checkVerJson["info"].Value;
            ShowVerInfo(info, 0);
        }
        else if (error == 2)
        {
            info = checkVerJson["info"].Value;
            ShowVerInfo(info, 1);
            yield break;
        }
        else if (error != 0)
        {
            ShowVerInfo("未知错误(id:1010x)，请重新尝试", 0);
            yield break;
        }


        // These addresses are used by the downloads below and by later requests; ConnectCheck
        // later replaces Server and VoiceServer with values from its own reply.
        Global.Server = checkVerJson["server"].Value;
        Global.DataServer = checkVerJson["data_server"].Value;
        Global.VoiceServer = checkVerJson["voice_server"].Value;

        int update = checkVerJson["update"].AsInt;
        info = checkVerJson["info"].Value;
        string welcome = checkVerJson["welcome"].Value;
        int question_time = checkVerJson["question_time"].AsInt;
        int point_time = checkVerJson["point_time"].AsInt;
        int questionpoint_time = checkVerJson["questionpoint_time"].AsInt;
        int book_time = checkVerJson["book_time"].AsInt;
        int lesson_time = checkVerJson["lesson_time"].AsInt;

        // update 2 offers only quit and update 1 only close; either way loading stops, so after
        // closing, BookList stays empty and the login panel stays hidden.
        if (update == 2)
        {
            ShowVerInfo("你的版本已经过期，请退出之后下载新版本", 1);
            yield break;
        }
        if (update == 1)
        {
            ShowVerInfo("你的版本已经过期，请退出之后下载新版本", 0);
            yield break;
        }

        Global.Log("url welcome - " + welcome);
        www = new WWW(welcome);
        if (!string.IsNullOrEmpty(www.error))
        {
            Global.Log("load png error!");
            yield break;
        }
        yield return www;
        // The welcome image is kept in Global for use outside this scene.
        Global.Welcome = www.texture;
        


        // Cache age is measured as whole seconds between a file's last write time and the 1970
        // epoch in local time, then compared with the server's timestamp for that set.
        DateTime dt1970 = new DateTime(1970, 1, 1);

        NeedDown = 0;
        NeedDownQuestion = 0;
        NeedDownBook = 0;
        NeedDownLesson = 0;
        NeedDownPoint = 0;
        NeedDownQuestionPoint = 0;
        Global.Log("##Start Load Dictionary Data : " + DateTime.Now.Ticks.ToString().Insert(11, "."));

        string cache_question = Application.persistentDataPath + "/g_question.dat";
        Global.Log("##Application.persistentDataPath : " + Application.persistentDataPath);
        if (File.Exists(cache_question) == false)
        {
            NeedDown = 1;
        }
        Global.Log("File.GetLastWriteTime : " + (File.GetLastWriteTime(cache_question).Ticks - dt1970.ToLocalTime().Ticks) / 10000000);
        Global.Log("question_time : " + question_time);
        if (File.Exists(cache_question))
        {
            // A cache older than the server time triggers a download: a file at 1,000 s with
            // question_time 2,000 gives 1,000 < 2,000, so NeedDownQuestion becomes 1; an equal or
            // newer file keeps the cache.
            if ((File.GetLastWriteTime(cache_question).Ticks - dt1970.ToLocalTime().Ticks) / 10000000 < question_time)
            {
                NeedDownQuestion = 1;
            }
        }

        string DeCompress = string.Empty;
        if (NeedDown == 1 || NeedDownQuestion == 1)
        {
            if(NeedDown == 1)
            {
                ShowMsg("正在初始化题目数据");
            }
            else
            {
                ShowMsg("检查到后台数据更新，正在下载题目库");
            }

            Downloading = true;

            downloadOperation = new WWW(Global.DataServer + "g_question.dat");

            yield return downloadOperation;

            Global.Log("DownLoad :"+Global.DataServer + "g_question.dat");

            // The cache file is written only when the download succeeded, but the downloaded text
            // is decoded either way.
            if (string.IsNullOrEmpty(downloadOperation.error))
                File.WriteAllText(Application.persistentDataPath + "/g_question.dat", downloadOperation.text);

            // Downloaded and cached data share one format, Base64 text of zlib-compressed UTF-8,
            // which is why the raw downloaded text is what gets cached.
            DeCompress = System.Text.Encoding.UTF8.GetString(ZlibStream.UncompressBuffer(Convert.FromBase64String(downloadOperation.text)));
        }
        else
        {
            // The cached copy is read through WWW with a file URL, so this branch also yields like
            // a download.
            www = new WWW("file:///" + Application.persistentDataPath + "/g_question.dat");
            yield return www;
            DeCompress = System.Text.Encoding.UTF8.GetString(ZlibStream.UncompressBuffer(Convert.FromBase64String(www.text)));
        }

        // Records are separated by CRLF with empty lines dropped. Each question record has nine
        // '#'-separated fields: id, type, content, four choices, explanation and lexicon id.
        // Inside the content, "^^" becomes a line break.
        string[] question_list = DeCompress.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string rows in question_list)
        {
            Global.QuestionInfo q = new Global.QuestionInfo();
            string[] data = rows.Split('#');
            // A non-numeric id or a row with too few fields throws here, which stops the coroutine
            // and leaves the login panel hidden.
            q.QuestionId = int.Parse(data[0]);
            q.QuestionType = int.Parse(data[1]);
            q.Content = data[2].Replace("^^", "\r\n");
            q.ChoiceA = data[3];
            q.ChoiceB = data[4];
            q.ChoiceC = data[5];
            q.ChoiceD = data[6];
            q.Explain = data[7];
            q.LexiconId = int.Parse(data[8]);
            Global.QuestionList.Add(q);
        }
        Global.Log("load question : "+ Global.QuestionList.Count);

        string cache_point = Application.persistentDataPath + "/g_point.dat";
        if (File.Exists(cache_point))
        {
            if ((File.GetLastWriteTime(cache_point).Ticks - dt1970.ToLocalTime().Ticks) / 10000000 < point_time)
            {
                NeedDownPoint = 1;
            }
        }
        else
        {
            NeedDownPoint = 1;
        }

        if (NeedDown == 1 || NeedDownPoint == 1)
        {
            if(NeedDown == 1)
            {
                ShowMsg("正在初始化知识点数据");
            }
            else
            {
                ShowMsg("检查到后台数据更新，正在下载知识点数据");
            }
            Downloading = true;
            downloadOperation = new WWW(Global.DataServer + "g_point.dat");
            yield return downloadOperation;

            if (string.IsNullOrEmpty(downloadOperation.error))
                File.WriteAllText(Application.persistentDataPath + "/g_point.dat", downloadOperation.text);

            DeCompress = System.Text.Encoding.UTF8.GetString(ZlibStream.UncompressBuffer(Convert.FromBase64String(downloadOperation.text)));
        }
        else
        {
            www = new WWW("file:///" + Application.persistentDataPath + "/g_point.dat");
            yield return www;
            DeCompress = System.Text.Encoding.UTF8.GetString(ZlibStream.UncompressBuffer(Convert.FromBase64String(www.text)));
        }

        // Knowledge rows have three fields: sub id, class id and content text.
        string[] knowledge_list = DeCompress.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string rows in knowledge_list)
        {
            Global.KnowledgeInfo k = new Global.KnowledgeInfo();
            string[] data = rows.Split('#');
            k.SubId = int.Parse(data[0]);
            k.ClassId = int.Parse(data[1]);
            k.Content = data[2];
            Global.KnowledgeList.Add(k);
        }

        // Links must load after questions and knowledge points, because they attach existing
        // KnowledgeInfo objects to questions already in the list.
        string cache_questionpoint = Application.persistentDataPath + "/g_qpoint.dat";
        if (File.Exists(cache_questionpoint))
        {
            if ((File.GetLastWriteTime(cache_questionpoint).Ticks - dt1970.ToLocalTime().Ticks) / 10000000 < questionpoint_time)
            {
                NeedDownQuestionPoint = 1;
            }
        }
        else
        {
            NeedDownQuestionPoint = 1;
        }

        if (NeedDown == 1 || NeedDownQuestionPoint == 1)
        {
            if(NeedDown == 1)
            {
                ShowMsg("正在初始化知识图谱数据");
            }
            else
            {
                ShowMsg("检查到后台数据更新，正在下载知识图谱数据");
            }
            Downloading = true;
            downloadOperation = new WWW(Global.DataServer + "g_qpoint.dat");
            yield return downloadOperation;

            if (string.IsNullOrEmpty(downloadOperation.error))
                File.WriteAllText(Application.persistentDataPath + "/g_qpoint.dat", downloadOperation.text);

            DeCompress = System.Text.Encoding.UTF8.GetString(ZlibStream.UncompressBuffer(Convert.FromBase64String(downloadOperation.text)));
        }
        else
        {
            www = new WWW("file:///" + Application.persistentDataPath + "/g_qpoint.dat");
            yield return www;
            DeCompress = System.Text.Encoding.UTF8.GetString(ZlibStream.UncompressBuffer(Convert.FromBase64String(www.text)));
        }

        // Each row holds sub id, class id and question id. Every question with that id gets every
        // knowledge entry matching both sub id and class id, so a row with no match adds nothing.
        // Each row scans the whole question list, and the knowledge list once per matching
        // question.
        string[] questionpoint_list = DeCompress.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string rows in questionpoint_list)
        {
            string[] data = rows.Split('#');
            int pSubId = int.Parse(data[0]);
            int pClassId = int.Parse(data[1]);
            int pQuestionId = int.Parse(data[2]);

            foreach (Global.QuestionInfo q in Global.QuestionList)
            {
                if (q.QuestionId == pQuestionId)
                {
                    foreach (Global.KnowledgeInfo k in Global.KnowledgeList)
                    {
                        if (k.SubId == pSubId && k.ClassId == pClassId)
                        {
                            q.PointList.Add(k);
                        }
                    }
                }
            }
        }


        string cache_lesson = Application.persistentDataPath + "/g_lesson.dat";
        if (File.Exists(cache_lesson))
        {
            if ((File.GetLastWriteTime(cache_lesson).Ticks - dt1970.ToLocalTime().Ticks) / 10000000 < lesson_time)
            {
                NeedDownLesson = 1;
            }
        }
        else
        {
            NeedDownLesson = 1;
        }

        if (NeedDown == 1 || NeedDownLesson == 1)
        {
            if(NeedDown == 1)
            {
                ShowMsg("正在初始化课程数据");
            }
            else
            {
                ShowMsg("检查到后台数据更新，正在下载课程数据");
            }
            Downloading = true;
            downloadOperation = new WWW(Global.DataServer + "g_lesson.dat");
            yield return downloadOperation;

            if (string.IsNullOrEmpty(downloadOperation.error))
                File.WriteAllText(Application.persistentDataPath + "/g_lesson.dat", downloadOperation.text);

            DeCompress = System.Text.Encoding.UTF8.GetString(ZlibStream.UncompressBuffer(Convert.FromBase64String(downloadOperation.text)));
        }
        else
        {
            www = new WWW("file:///" + Application.persistentDataPath + "/g_lesson.dat");
            yield return www;
            DeCompress = System.Text.Encoding.UTF8.GetString(ZlibStream.UncompressBuffer(Convert.FromBase64String(www.text)));
        }

        // Lesson rows hold lesson id, book id, lesson number, name and a comma-separated list of
        // question ids.
        string[] lesson_list = DeCompress.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string rows in lesson_list)
        {
            Global.LessonInfo l = new Global.LessonInfo();
            string[] data = rows.Split('#');
            l.LessonId = int.Parse(data[0]);
            l.BookId = int.Parse(data[1]);
            l.LessonNumber = int.Parse(data[2]);
            l.LessonName = data[3];
            string[] qlists = data[4].Split(',');
            int qlist=0;
            int ql = 0;
            // Parsing stops at the first entry that is not an integer, so "12,34,x,56" yields only
            // 12 and 34, and an empty list field adds no questions.
            while (ql < qlists.Length && int.TryParse(qlists[ql], out qlist))
            {
                ql++;
                Global.TinyQuestionInfo tql = new Global.TinyQuestionInfo();
                tql.QuestionId = qlist;
                l.QuestionList.Add(tql);
            }
            Global.LessonList.Add(l);
        }

        string cache_book = Application.persistentDataPath + "/g_book.dat";
        if (File.Exists(cache_book))
        {
            if ((File.GetLastWriteTime(cache_book).Ticks - dt1970.ToLocalTime().Ticks) / 10000000 < book_time)
            {
                NeedDownBook = 1;
            }
        }
        else
        {
            NeedDownBook = 1;
        }

        if (NeedDown == 1 || NeedDownBook == 1)
        {
            if(NeedDown == 1)
            {
                ShowMsg("正在初始化课本数据");
            }
            else
            {
                ShowMsg("检查到后台数据更新，正在下载课本数据");
            }
            Downloading = true;

            downloadOperation = new WWW(Global.DataServer + "g_book.dat");
            yield return downloadOperation;

            if (string.IsNullOrEmpty(downloadOperation.error))
                File.WriteAllText(Application.persistentDataPath + "/g_book.dat", downloadOperation.text);

            DeCompress = System.Text.Encoding.UTF8.GetString(ZlibStream.UncompressBuffer(Convert.FromBase64String(downloadOperation.text)));
        }
        else
        {
            www = new WWW("file:///" + Application.persistentDataPath + "/g_book.dat");
            yield return www;
            DeCompress = System.Text.Encoding.UTF8.GetString(ZlibStream.UncompressBuffer(Convert.FromBase64String(www.text)));
        }

        // Book rows use fields 0, 1, 3 and 4 (id, name, lexicon id, version); field 2 is not read.
        string[] book_list = DeCompress.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string rows in book_list)
        {
            Global.BookInfo b = new Global.BookInfo();
            string[] data = rows.Split('#');
            b.BookId = int.Parse(data[0]);
            b.BookName = data[1];
            b.LexiconId = int.Parse(data[3]);
            b.BookVer = int.Parse(data[4]);
            Global.BookList.Add(b);
        }
        // All five sets are loaded here, so the progress display stops and the login panel is
        // shown.
        Downloading = false;
        Global.Log("##End Load Dictionary Data : " + DateTime.Now.Ticks.ToString().Insert(11, "."));

        //播放开始欢迎语音
        aWelcome.Play();
        
        ShowButton();
        iName.Select();
    }

    /// <summary>
    /// 显示软件版本信息框
    /// </summary>
    /// <param name="info"></param>
    /// <param name="mode">0:close, 1:quit, 2:close+quit</param>
    void ShowVerInfo(string info, int mode)
    {
        tVerInfo.text = info;
        // Any mode other than 0, 1 or 2 only changes the text and leaves the dialog's visibility
        // and buttons as they were.
        if (mode == 0)
        {
            bVerClose.gameObject.SetActive(true);
            bVerQuit.gameObject.SetActive(false);
            pVer.SetActive(true);
        }
        else if (mode == 1)
        {
            bVerClose.gameObject.SetActive(false);
            bVerQuit.gameObject.SetActive(true);
            pVer.SetActive(true);
        }
        else if (mode == 2)
        {
            bVerClose.gameObject.SetActive(true);
            bVerQuit.gameObject.SetActive(true);
            pVer.SetActive(true);
        } 
    }

    void ShowButton()
    {
        // Undoes ShowMsg; FixedUpdate keeps writing to the hidden status text.
        pLogin.gameObject.SetActive(true);
        tMsg.gameObject.SetActive(false);
    }

    //第二步：检查用户是否已经在线了
    IEnumerator ConnectCheck()
    {
        ShowMsg("正在检查用户状态");
        string url = Global.Server + "userinfo.php";
        JSONStr jsonStr = new JSONStr();
        jsonStr.Add("act", "check");
        // The raw name is stored in Global.User and sent in URL-escaped form.
        Global.User.UserName = iName.text;
        jsonStr.Add("name", WWW.EscapeURL(Global.User.UserName));

        Global.Log("ConnectCheck:" + url + "?" + jsonStr.ToUrlPar());
        WWW www = Global.POST(url, jsonStr);

        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Global.Log(www.error);
            ShowVerInfo("网络连接失败(id:1020A)，请检查网络再重新尝试", 0);
            yield break;
        }


        Global.Log("ConnectCheck return - " + www.text);

        if (www.text.Trim() == string.Empty || www.text == null)
        {
            ShowVerInfo("网络连接失败(id:1020B)，请检查网络再重新尝试", 0);
            yield break;
        }

        string info = string.Empty;

        JSONNode checkIdJson = JSON.Parse(www.text.Trim());
        // Negative codes and 2 stop with a dialog; both 0 and 1 continue to read the user fields
        // below.
        int error = checkIdJson["error"].AsInt; //-1:sql fail, -2:parm fail, -3:user noexist, 1:user exist and id error, 2:user ban, 0:ok

        if (error == -1)
        {
            ShowVerInfo("数据库连接失败(id:10201)，请检查网络再重新尝试", 0);
            yield break;
        }
        if (error == -2)
        {
            ShowVerInfo("参数传递错误(id:10202)，请检查网络再重新尝试", 0);
            yield break;
        }
        if (error == -3)
        {
            ShowVerInfo("用户不存在(id:10203)，请检查用户名并重新输入", 0);
            yield break;
        }

        if (error == 1)
        {
            //继续下面的操作
        }
        else if (error == 2)
        {
            info = checkIdJson["info"].Value;
            ShowVerInfo(info, 1);
            yield break;
        }
        else if (error != 0)
        {
            ShowVerInfo("未知错误(id:1020X)，请重新尝试", 0);
            yield break;
        }


        // ConnectLogin needs the user id and salt from this reply, so it is started only after
        // they are stored.
        Global.User.UserId = checkIdJson["id"].AsInt;
        Global.User.DiscuzSalt = checkIdJson["salt"].Value;
        Global.User.Phone = checkIdJson["phone"].Value;
        if (checkIdJson["firstlogin"].AsInt == 1)
        {
            Global.IsFirstLogin = 1;
        }
        else
        {
            Global.IsFirstLogin = 0;
        }

        // A user reported as online is refused before the password is hashed.
        if (checkIdJson["online"].AsInt == 1)
        {
            ShowVerInfo("用户在线(id:1020E)，请重新尝试", 0);
            yield break;
        }

        Global.Server = checkIdJson["server"].Value;
        Global.VoiceServer = checkIdJson["voice_server"].Value;

        Global.User.ActiveTime = Convert.ToDateTime(checkIdJson["active_time"].Value);

        // The value sent is Md5(Md5(typed password) + salt), so the typed password itself is not
        // placed in the request.
        string tmpPwd = Global.Md5(iPwd.text);
        tmpPwd += Global.User.DiscuzSalt;
        Global.User.PassWord = Global.Md5(tmpPwd);
        // Login continues in a separate coroutine; this one ends after starting it.
        StartCoroutine(ConnectLogin());

    }

    //最后一步，正式确认登录
    IEnumerator ConnectLogin()
    {
        ShowMsg("正在读取系统配置");
        string url = Global.Server + "userinfo.php";
        JSONStr jsonStr = new JSONStr();
        jsonStr.Add("act", "login");
        jsonStr.Add("id", Global.User.UserId.ToString());
        jsonStr.Add("pwd", Global.User.PassWord);

        Global.Log("User Login:" + url);
        WWW www = Global.POST(url, jsonStr);

        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Global.Log(www.error);
            // A network failure on the login request offers only the quit button, unlike the other
            // network errors in this scene.
            ShowVerInfo("网络连接失败(id:1030A)，请检查网络再重新尝试", 1);
            yield break;
        }


        Global.Log("User Login return - " + www.text);

        if (www.text.Trim() == string.Empty || www.text == null)
        {
            ShowVerInfo("网络连接失败(id:1030B)，请检查网络再重新尝试", 0);
            yield break;
        }

        JSONNode LoginJson = JSON.Parse(www.text.Trim());
        // Codes -3, -5 and -6 fall through to the generic unknown-error dialog.
        int error = LoginJson["error"].AsInt; //-1:sql error, -2:parm error, -3:user noexsit, -4:pwd error, -5:update fail, -6:user data fail, 0:ok

        if (error == -1)
        {
            ShowVerInfo("数据库连接失败(id:10301)，请检查网络再重新尝试", 0);
            yield break;
        }
        else if (error == -2)
        {
            ShowVerInfo("参数传递错误(id:10302)，请检查网络再重新尝试", 0);
            yield break;
        }
        else if (error == -4)
        {
            ShowVerInfo("密码错误(id:10304)，请重新尝试", 0);
            yield break;
        }
        else if (error != 0)
        {
            ShowVerInfo("未知错误(id:1030X)，请重新尝试", 0);
            yield break;
        }

        Global.User.NickName = LoginJson["nickname"].Value;
        Global.User.AvatarStatus = LoginJson["avatarstatus"].AsInt;
        Global.User.Sex = LoginJson["sex"].AsInt;
        Global.User.Birthday = DateTime.Parse(LoginJson["birthday"].Value);
        Global.User.Company = LoginJson["company"].Value;
        Global.User.Intro = LoginJson["intro"].Value;
        Global.User.SchoolId = LoginJson["school_id"].AsInt;
        Global.User.SchoolName = LoginJson["school_name"].Value;
        Global.User.ClassId = LoginJson["class_id"].AsInt;
        Global.User.TeacherId = LoginJson["teacher_id"].AsInt;
        Global.User.TeacherName = LoginJson["teacher_name"].Value;
        Global.User.Phone = LoginJson["phone"].Value;

        //加载用户设置等信息
        Global.User.ContinuousLoginDays = LoginJson["continuous_logindays"].AsInt;
        Global.User.LoginPoint = LoginJson["login_point"].AsInt;
        Global.MemoryerNow = DateTime.Parse(LoginJson["server_time"].Value);
        Global.LoginTime = Global.MemoryerNow;
        Global.User.EnableSound = LoginJson["is_enable_sound"].AsInt;
        Global.User.CurrentBookId = LoginJson["book_id"].AsInt;
        Global.User.UserGroup = LoginJson["user_group"].AsInt;
        Global.User.LogLevel = LoginJson["user_log_level"].AsInt;
        Global.User.FirstLogin = DateTime.Parse(LoginJson["first_login"].Value);
        // An empty book_list marks the user as having bought nothing; otherwise each id is
        // recorded in BookPermissionList.
        if (LoginJson["book_list"].Count == 0)
        {
            Global.User.BuySomething = false;
        }
        else
        {
            Global.User.BuySomething = true;
            for (int i = 0; i < LoginJson["book_list"].Count; i++)
            {
                Global.User.BookPermissionList.Add(LoginJson["book_list"][i].AsInt);
                // The category is the book id divided by 10000 in integer division, e.g. 30012
                // gives 3. It is matched against the Global lexicon constants to enable that
                // category; the free one and unmatched values enable nothing.
                switch (LoginJson["book_list"][i].AsInt / 10000)
                {
                    case Global.LEXICON_JUNIOR:
                        Global.User.EnableJunior = 1;
                        break;
                    case Global.LEXICON_SENIOR:
                        Global.User.EnableSenior = 1;
                        break;
                    case Global.LEXICON_FREE:
                        break;
                    case Global.LEXICON_CET4:
                        Global.User.EnableCet4 = 1;
                        break;
                    case Global.LEXICON_PRIMARY:
                        Global.User.EnablePrimary = 1;
                        break;
                    case Global.LEXICON_CET6:
                        Global.User.EnableCet6 = 1;
                        break;
                    case Global.LEXICON_POST:
                        Global.User.EnablePost = 1;
                        break;
                    case Global.LEXICON_IELTS:
                        Global.User.EnableIelts = 1;
                        break;
                    case Global.LEXICON_TOEFL:
                        Global.User.EnableToefl = 1;
                        break;
                }
            }
        }

        // A current book that Global.UserPermission rejects is replaced by Global.INIT_BOOK_ID
        // before its study record is requested.
        if (Global.User.CurrentBookId == Global.INIT_BOOK_ID)
        {
            Global.User.CurrentBookId = Global.INIT_BOOK_ID;
        }
        else
        {
            //权限判断
            if (!Global.UserPermission(Global.User.CurrentBookId))
            {
                Global.User.CurrentBookId = Global.INIT_BOOK_ID;
            }
        }

        ShowMsg("正在加载学习数据");

        // Study records for the chosen book are requested with the same id and hashed password
        // used for login.
        url = Global.Server + "userstudy.php";
        jsonStr = new JSONStr();
        jsonStr.Add("act", "load");
        jsonStr.Add("id", Global.User.UserId.ToString());
        jsonStr.Add("pwd", Global.User.PassWord);
        jsonStr.Add("book", Global.User.CurrentBookId.ToString());

        Global.Log("LoadAndQuit:" + url);
        www = Global.POST(url, jsonStr);

        yield return www;
        // A failed request here, or a LoadBookRecord result of -1 below, stops without a dialog
        // and leaves the status line showing.
        if (!string.IsNullOrEmpty(www.error))
        {
            yield break;
        }


        Global.Log("LoadAndQuit Return:" + www.text);

        int ret = Global.LoadBookRecord(www.text);

        if (ret == -1)
        {
            yield break;
        }

        // The Main scene loads only after every step of the chain has succeeded.
        Application.LoadLevel("Main");

    }


}
