/*
 * Drives the main menu scene. Awake wires the buttons and shows the version, and Start shows a
 * one-time login summary; the other handlers load another scene or open and close panels. Opening
 * Study filters Global.LessonList by the current book into tmpLessonList. It then builds one
 * toggle row per lesson, named "item" plus its index, and the lesson and point handlers parse that
 * name back to index the list. GetStudyDays uses a lesson's box and last study date to decide
 * whether Study OK is enabled. Quitting saves the config, posts a logout, waits, then quits the
 * application.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using UnityEngine.Events;
using Ionic.Zlib;
using UnityEngine.EventSystems;
using SimpleJSON;
using System.Security.Cryptography;
using System.Net.Security;

public class Main : MonoBehaviour {

    public Button bBook; //册
    public Button bStudy; //学习
    public Button bUser; //我的
    public Button bSetting; //设置
    public Button bQuit; //退出按钮
    public Button bQuitYes; //退出-是
    public Button bQuitNo; //退出-否
    public Button bInfo;
    public Button bTip;
    public Button bTree;
    public Button bStudyOk;
    public Button bStudyCancel;
    public Button bPointOk;
    public Text tWatting; //等待时提示
    public Text tInfo;
    public Text tVer;
    public Image iWelcome;
    public GameObject pQuit; //退出面板
    public GameObject pWatting; //等待面板
    public GameObject pInfo;
    public GameObject pTip;
    public GameObject pLesson;
    public GameObject pLessonTip;
    public GameObject pPoint;
    public Text tLessonTip;
    public Text tPoint;
    public ToggleGroup tgLesson;
    public GameObject lvLesson;
    public GameObject lvPoint;
    public Image iWhite;
    public Image iYellow;
    public Image iGreen;
    public Image iBlue;
    public Image iPurple;

    public AudioSource aEnd;

    private int tmpLessonId;
    /// <summary>
    /// Lessons of the current book in display order: row i of the lesson list shows element i, and
    /// the list is rebuilt on each OnStudyClick.
    /// </summary>
    private List<Global.LessonInfo> tmpLessonList = new List<Global.LessonInfo>();

    /// <summary>
    /// Seconds waited after both quit requests finish, so the total delay is the request time plus
    /// 2.5 seconds.
    /// </summary>
    private const float WAIT_BEFORE_QUIT = 2.5f;

    void Awake()
    {
        bBook.onClick.AddListener(OnBookClick);
        bStudy.onClick.AddListener(OnStudyClick);
        bStudyOk.onClick.AddListener(OnStudyOkClick);
        bStudyCancel.onClick.AddListener(OnStudyCancelClick);
        bUser.onClick.AddListener(OnUserClick);
        bSetting.onClick.AddListener(OnSettingClick);
        bQuit.onClick.AddListener(OnQuitClick);
        bQuitYes.onClick.AddListener(OnQuitYesClick);
        bQuitNo.onClick.AddListener(OnQuitNoClick);
        bInfo.onClick.AddListener(OnInfoClick);
        bTip.onClick.AddListener(OnTipClick);
        bTree.onClick.AddListener(OnTreeClick);
        bPointOk.onClick.AddListener(OnPointOkClick);
        // Shown as Major.Minor.Revision, e.g. 1.2.3 gives "Version 1.2.3"; debug builds get an
        // extra suffix below.
        tVer.text = "Version " + Global.MajorVer.ToString() + "." + Global.MinorVer.ToString() + "." + Global.RevisionVer.ToString();

        if(Global.DebugMode == 1)
        tVer.text += " 测试版";
    }

    void Start()
    {
        // IsShowInfo is cleared below, so the summary panel appears the first time the scene
        // starts after the flag is set, not on each return to Main.
        if (Global.IsShowInfo == 1)
        {
            if (Global.Welcome != null)
            {
                // The new sprite reuses the current sprite's texture rect, so Global.Welcome must
                // be at least that size; the pivot is the centre.
                iWelcome.overrideSprite = Sprite.Create(Global.Welcome, iWelcome.sprite.textureRect, new Vector2(0.5f, 0.5f));
            }

            string danwei = string.Empty;
            string xuexiao = string.Empty;
            // Teacher and school names are trimmed and appended on their own lines only when they
            // are not blank.
            if (Global.User.TeacherName.Trim() != string.Empty)
            {
                danwei = "\n您的老师是" + Global.User.TeacherName.Trim();
            }
            if (Global.User.SchoolName.Trim() != string.Empty)
            {
                xuexiao = "\n您所属的学校是" + Global.User.SchoolName.Trim();
            }
            // A negative day count carries the number of days since the streak broke: -3 is shown
            // as 3 days.
            if (Global.User.ContinuousLoginDays < 0)
            {
                int jiange = -Global.User.ContinuousLoginDays;
                tInfo.text = "尊敬的用户,您已中断签到" + jiange.ToString() + "天\n";
            }
            else
            {
                tInfo.text = "您已经连续登陆" + Global.User.ContinuousLoginDays + "天\n";
            }
            tInfo.text += "您总计获得了" + Global.User.LoginPoint + "点积分" + danwei + xuexiao;
            Global.IsShowInfo = 0;
            pInfo.SetActive(true);
        }
    }

    void OnBookClick()
    {
        Global.Log("click Book - " + Global.User.CurrentBookId);
        Application.LoadLevel("Book");
    }

    void OnStudyClick()
    {
        Global.Log("click Study - " + Global.User.CurrentBookId);
        // With no book chosen yet, the tip panel is shown instead and the lesson panel stays
        // closed.
        if (Global.User.CurrentBookId == Global.INIT_BOOK_ID) //提示请先选择课本
        {
            pTip.SetActive(true);
        }
        else
        {
            tmpLessonList.Clear();
            for(int i=0;i<Global.LessonList.Count;i++)
            {
                if (Global.LessonList[i].BookId == Global.User.CurrentBookId)
                    tmpLessonList.Add(Global.LessonList[i]);
            }
            // Rows from an earlier opening are found by the LessonItem tag and destroyed before
            // the new ones are added, so the iLesson prefab must carry that tag.
            GameObject[] arrLesson = GameObject.FindGameObjectsWithTag("LessonItem");
            Global.Log(arrLesson.Length);
            foreach (GameObject l in arrLesson)
            {
                Destroy(l);
            }
            // Content height is 78 per row, matching the row spacing in AddItem; e.g. 5 lessons
            // give 566 x 390.
            lvLesson.GetComponent<RectTransform>().sizeDelta = new Vector2(566, tmpLessonList.Count * 78);
            for(int i=0;i<tmpLessonList.Count;i++)
            {
                AddItem(i, "item"+i.ToString(), tmpLessonList[i]);
            }

            // Row 0 is switched on before its listener is added, so no click event fires for it;
            // its selection and study gate are applied here by hand, mirroring OnLessonClick.
            Global.User.CurrentLessonId = tmpLessonList[0].LessonId;
            Global.Log("lesson: " + tmpLessonList[0].LessonId + "  bookId:" + tmpLessonList[0].BookId);
            // A positive result means the lesson is still waiting, so Study OK is disabled and a
            // tip is shown; zero or less allows study.
            int days = GetStudyDays(tmpLessonList[0].StudyTime, tmpLessonList[0].BoxId);
            if (days <= 0)
            {
                pLessonTip.SetActive(false);
                bStudyOk.interactable = true;
            }
            else
            {
                pLessonTip.SetActive(true);
                // Purple-box lessons get a review wording; every other waiting box gets a
                // wait-to-study wording.
                if (tmpLessonList[0].BoxId == Global.PURPLEBOX)
                    tLessonTip.text = "该课已经掌握，" + days.ToString() + "天之后可以复习";
                else
                    tLessonTip.text = "您还有" + days.ToString() + "天才可以学习";
                bStudyOk.interactable = false;
            }
            pLesson.SetActive(true);
        }
    }

    /// <summary>
    /// Returns the days left before a lesson may be studied again: the box's interval minus the
    /// whole calendar days since dt, measured against Global.MemoryerNow with the time of day
    /// dropped. Initial, all, white and unknown boxes return 0. E.g. a blue-box lesson studied two
    /// days ago gives 2 - 2 = 0 (ready), one studied today gives 2, and a yellow one studied three
    /// days ago gives -2, still ready.
    /// </summary>
    public static int GetStudyDays(DateTime dt, int boxId)
    {
        TimeSpan ts = Global.MemoryerNow.Date - dt.Date;
        switch (boxId)
        {
            case Global.INITBOX:
            case Global.ALLBOX:
            case Global.WHITEBOX:
                return 0;
            case Global.YELLOWBOX:
                return 1 - (int)ts.TotalDays;
            case Global.GREENBOX:
                return 1 - (int)ts.TotalDays;
            case Global.BLUEBOX:
                return 2 - (int)ts.TotalDays;
            case Global.PURPLEBOX:
                return 3 - (int)ts.TotalDays;
            default:
                return 0;
        }
    }

    /// <summary>
    /// 增加课的行
    /// </summary>
    /// <param name="index">行号</param>
    /// <param name="name">控件名称</param>
    /// <param name="lesson">课程内容</param>
    private void AddItem(int index, string name, Global.LessonInfo lesson)
    {  
        // Builds one lesson row from the iLesson prefab; Text indices 0, 2 and 4 and Image index 4
        // below depend on the child order in that prefab.
        Toggle item = Instantiate(Resources.Load<Toggle>("iLesson"));
        item.name = name;
        item.GetComponentsInChildren<Text>()[0].text = "Unit " + lesson.LessonNumber.ToString() + lesson.LessonName;
        item.GetComponentsInChildren<Text>()[2].text = "题目数量: " + lesson.QuestionList.Count.ToString();
        // StudyLoop is shown plus one, so a value of 0 displays as pass 1.
        int realLoop = lesson.StudyLoop + 1;
        item.GetComponentsInChildren<Text>()[4].text = "第" + realLoop.ToString() + "遍学习";
        Global.Log("StudyLoop:" + realLoop.ToString());
        // Rows are stacked 78 units apart going down; SetParent with false keeps these values as
        // local ones under lvLesson.
        item.GetComponent<RectTransform>().position = new Vector3(0, index * -78);
        item.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
        item.GetComponent<RectTransform>().SetParent(lvLesson.transform.GetComponent<RectTransform>(), false);
        // Only the first row starts selected, matching the manual selection done in OnStudyClick.
        if (index == 0)
        {
            item.isOn = true;
        }
        else
        {
            item.isOn = false;
        }
        
        //添加监听
        item.onValueChanged.AddListener((bool a) =>
        {
            // The handler acts only when a row turns on, so the row the group turns off does not
            // re-run the lesson selection.
            if(item.isOn)
            {
                OnLessonClick(item.name);
            }
        });
        //添加到ToggleGroup中，因为ToggleGroup中需要验证一组中的Active Toggle 
        item.group = tgLesson;

        Image[] iBox = item.GetComponentsInChildren<Image>();
        // The row's box marker is tinted by the lesson's box; purple has no built-in Color, so it
        // is given as RGB.
        if (lesson.BoxId == Global.YELLOWBOX)
            iBox[4].color = Color.yellow;
        else if (lesson.BoxId == Global.GREENBOX)
            iBox[4].color = Color.green;
        else if (lesson.BoxId == Global.BLUEBOX)
            iBox[4].color = Color.blue;
        else if (lesson.BoxId == Global.PURPLEBOX)
            iBox[4].color = new Color(0.6f, 0.27f, 0.6f, 1);
        else
            iBox[4].color = Color.white;
        //添加监听
        item.GetComponentInChildren<Button>().onClick.AddListener(() =>
        {
            // The captured row name lets OnLessonPointClick recover the index into tmpLessonList.
            OnLessonPointClick(name);
        });
    }

    void OnLessonPointClick(string name)
    {
        // Strips the four-character "item" prefix: "item3" gives index 3 into tmpLessonList.
        int index = int.Parse(name.Substring(4));
        Global.Log("Lesson Point Click : " + index.ToString());
        List<Global.KnowledgeInfo> pointList = new List<Global.KnowledgeInfo>();
        // Collects the knowledge points of the lesson's questions, looking each one up in
        // Global.QuestionList; a point whose SubId and ClassId pair is already collected is
        // skipped, so each pair appears once.
        foreach (Global.QuestionInfo q in Global.QuestionList)
        {
            foreach (Global.TinyQuestionInfo t in tmpLessonList[index].QuestionList)
            {
                if (t.QuestionId == q.QuestionId)
                {
                    foreach (Global.KnowledgeInfo p in q.PointList)
                    {
                        int dup = 0;
                        foreach (Global.KnowledgeInfo d in pointList)
                        {
                            if (d.SubId == p.SubId && d.ClassId == p.ClassId)
                                dup = 1;
                        }
                        if (dup == 0)
                            pointList.Add(p);
                    }
                }
            }
        }

        // All five box images are reset to grey first, then only the lesson's own box is
        // highlighted; unmatched box ids highlight white.
        iWhite.overrideSprite = Resources.Load<Sprite>("Img/Main/cGrey");
        iYellow.overrideSprite = Resources.Load<Sprite>("Img/Main/cGrey");
        iGreen.overrideSprite = Resources.Load<Sprite>("Img/Main/cGrey");
        iBlue.overrideSprite = Resources.Load<Sprite>("Img/Main/cGrey");
        iPurple.overrideSprite = Resources.Load<Sprite>("Img/Main/cGrey");
        if (tmpLessonList[index].BoxId == Global.YELLOWBOX)
            iYellow.overrideSprite = Resources.Load<Sprite>("Img/Main/cYellowClick");
        else if (tmpLessonList[index].BoxId == Global.GREENBOX)
            iGreen.overrideSprite = Resources.Load<Sprite>("Img/Main/cGreenClick");
        else if (tmpLessonList[index].BoxId == Global.BLUEBOX)
            iBlue.overrideSprite = Resources.Load<Sprite>("Img/Main/cBlueClick");
        else if (tmpLessonList[index].BoxId == Global.PURPLEBOX)
            iPurple.overrideSprite = Resources.Load<Sprite>("Img/Main/cPurpleClick");
        else
            iWhite.overrideSprite = Resources.Load<Sprite>("Img/Main/cWhiteClick");

        int right = 0;
        // Accuracy is right answers over all answers (right, wrong and timed out); the float cast
        // stops integer division. E.g. 7 right, 2 wrong and 1 overtime give 7/10*100 = 70%. With
        // no answers the text is cleared, so there is no division by zero.
        if (tmpLessonList[index].Right + tmpLessonList[index].Wrong + tmpLessonList[index].Overtime != 0)
        {
            right = Mathf.RoundToInt((float)tmpLessonList[index].Right / (tmpLessonList[index].Right + tmpLessonList[index].Wrong + tmpLessonList[index].Overtime) * 100);
            tPoint.text = "您的本课正确率为 :" + right.ToString() + "%";
        }
        else
            tPoint.text = string.Empty;

        // Point list height is 42 per row, matching the spacing in AddPointItem.
        lvPoint.GetComponent<RectTransform>().sizeDelta = new Vector2(772, pointList.Count * 42);
        for (int i = 0; i < pointList.Count; i++)
        {
            AddPointItem(i, "item" + i.ToString(), pointList[i]);
        }
        pPoint.SetActive(true);
    }

    private void AddPointItem(int index, string name, Global.KnowledgeInfo point)
    {
        // Same layout scheme as AddItem but with 42-unit rows; only the first Text child receives
        // the point content.
        GameObject item = Instantiate(Resources.Load<GameObject>("iLessonPoint"));
        item.name = name;
        item.GetComponentsInChildren<Text>()[0].text = point.Content;
        item.GetComponent<RectTransform>().position = new Vector3(0, index * -42);
        item.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
        item.GetComponent<RectTransform>().SetParent(lvPoint.transform.GetComponent<RectTransform>(), false);
    }

    void OnPointOkClick()
    {
        // Point rows are removed only when the panel closes, by the LessonPointItem tag, so the
        // iLessonPoint prefab must carry that tag.
        GameObject[] arrPoint = GameObject.FindGameObjectsWithTag("LessonPointItem");
        Global.Log(arrPoint.Length);
        foreach (GameObject p in arrPoint)
        {
            Destroy(p);
        }
        pPoint.SetActive(false);
    }

    void OnLessonClick(string name)
    {
        Global.Log("OnLessonClick: " + name);
        int index = int.Parse(name.Substring(4));
        // Selecting a row sets the lesson Study will open and recomputes the same study gate as
        // OnStudyClick.
        Global.User.CurrentLessonId = tmpLessonList[index].LessonId;
        Global.Log("book: " + tmpLessonList[index].BookId + "  lesson:" + tmpLessonList[index].LessonId);
        int days = GetStudyDays(tmpLessonList[index].StudyTime, tmpLessonList[index].BoxId);
        if (days <= 0)
        {
            pLessonTip.SetActive(false);
            bStudyOk.interactable = true;
        }
        else
        {
            pLessonTip.SetActive(true);
            if (tmpLessonList[index].BoxId == Global.PURPLEBOX)
                tLessonTip.text = "该课已经掌握，" + days.ToString() + "天之后可以复习";
            else
                tLessonTip.text = "您还有" + days.ToString() + "天才可以学习";
            bStudyOk.interactable = false;
        }
    }

    void OnStudyOkClick()
    {
        // Study opens the book and lesson already held in Global.User, so CurrentLessonId must
        // have been set by OnStudyClick or OnLessonClick.
        Global.Log(Global.User.CurrentBookId + " - " + Global.User.CurrentLessonId);
        Application.LoadLevel("Study");
    }

    void OnStudyCancelClick()
    {
        pLesson.SetActive(false);
    }

    void OnUserClick()
    {
        Global.Log("click User");
        Application.LoadLevel("User");
    }

    void OnSettingClick()
    {
        Global.Log("click Setting");
        Application.LoadLevel("Setting");
    }

    void OnQuitClick()
    {
        Global.Log("click Quit");
        pQuit.SetActive(true);
    }

    void OnQuitYesClick()
    {
        pQuit.SetActive(false);
        // The waiting panel stays up and the end sound plays while WaitAndQuit runs its requests.
        ShowWatting("正在保存数据.....");
        aEnd.Play();
        StartCoroutine(WaitAndQuit());
    }

    void OnQuitNoClick()
    {
        pQuit.SetActive(false);
    }

    void OnInfoClick()
    {
        pInfo.SetActive(false);
    }

    void OnTipClick()
    {
        pTip.SetActive(false);
    }

    void OnTreeClick()
    {
        Global.Log("click Tree");
        Application.LoadLevel("KnowTree");
    }


    IEnumerator WaitAndQuit()
    {
        // Failures in either request are only logged and do not stop the logout or the quit.
        WWW www = Global.SaveConfig();
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Global.Log(www.error);
        }
        if (www.text.Trim() == string.Empty || www.text == null)
        {
        }
        else
        {
            // A reply whose error field is non-zero counts as a failed save and is logged.
            var resultJson = JSON.Parse(www.text.Trim());
            var reError = resultJson["error"].AsInt;
            if (reError != 0)
                Global.Log("SaveConfig error - " + www.text.Trim());
        }

        string url = Global.Server + "userinfo.php";
        // Logout parameters are sent through Global.POST under the act, id and pwd keys.
        JSONStr data = new JSONStr();
        data.Add("act", "logout");
        data.Add("id", Global.User.UserId.ToString());
        data.Add("pwd", Global.User.PassWord);
        Global.Log("WaitAndQuit Logout:" + url);
        www = Global.POST(url, data);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Global.Log(www.error);
        }
        if (www.text.Trim() == string.Empty || www.text == null)
        {
            Global.Log("Logout error return null ");
        }
        else
        {
            var resultJson = JSON.Parse(www.text.Trim());
            var reError = resultJson["error"].AsInt;
            if(reError != 0)
                Global.Log("Logout error - " + www.text.Trim());

        }

        yield return new WaitForSeconds(WAIT_BEFORE_QUIT);
        Global.Log("======================Application.Quit===================");
        Application.Quit();
    }

    private void ShowWatting(string text)
    {
        tWatting.text = text;
        pWatting.SetActive(true);
    }
}
