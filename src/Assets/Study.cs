/*
 * Runs one study session over the questions of the current lesson. Start finds the lesson in
 * Global.LessonList, hands it to WordSort, wires every button and shows a start prompt. StartStudy
 * then takes WordSort's current question and sets up either a fill-in-the-blank round or a
 * multiple-choice round, each timed by the SecCount coroutine. Letters come from the on-screen
 * keys or from Update's keyboard polling, and both paths feed OnClick, which fills underscores and
 * checks the sentence against originContent. A round ends through FillRight, FillWrong,
 * ClickChoice or Timeout, which report to WordSort and set StudyStatus to RESULT; when WordSort
 * has no current question left, SaveLesson advances the lesson's box and reloads the book record.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using SimpleJSON;

using System.Text.RegularExpressions;

public class Study : MonoBehaviour {
    /// <summary>
    /// Panels and widgets assigned in the Unity Inspector; HideAll, StartStudy and the result
    /// handlers switch them on and off to move between the prompt, question, answer and result
    /// views.
    /// </summary>
    public GameObject pQuit, pInfo, pChoice, pResult, pExplain, pScore;
    public GameObject pPoint, pBlankSen, pAnswer;
    public Button bQuit, bQuitYes, bQuitNo, bNext, bPoint, bPointOk;
    public Button bInfoOk, bInfoBack, bResult, bChoiceA, bChoiceB, bChoiceC, bChoiceD;
    public Text tChoiceA, tChoiceB, tChoiceC, tChoiceD;
    public Text tBlankSen, tBlankTip, tPoint;
    public Image iAnswer;
    public Text tSec, tContent, tInfo, tResult, tExplain, tScoreTotal, tScoreRight, tScoreWrong, tAnswer;

    /// <summary>
    /// Update reads typed keys only while this is BLANK; the result handlers set it to RESULT, so
    /// keys pressed after a round ends are ignored there.
    /// </summary>
    private int StudyStatus;
    private const int STUDY_STATUS_INIT = 0;
    private const int STUDY_STATUS_BLANK = 1;
    private const int STUDY_STATUS_CHOICE = 2;
    private const int STUDY_STATUS_RESULT = 3;

    public GameObject pBoard;
    public AudioSource KeyDownAudio, RightAudio, WrongAudio;
    public Button bA;
    public Button bB;
    public Button bC;
    public Button bD;
    public Button bE;
    public Button bF;
    public Button bG;
    public Button bH;
    public Button bI;
    public Button bJ;
    public Button bK;
    public Button bL;
    public Button bM;
    public Button bN;
    public Button bO;
    public Button bP;
    public Button bQ;
    public Button bR;
    public Button bS;
    public Button bT;
    public Button bU;
    public Button bV;
    public Button bW;
    public Button bX;
    public Button bY;
    public Button bZ;
    public Button bBackspace;
    
    /// <summary>
    /// Number of complete but wrong fills in the current blank round; StartStudy resets it, and the
    /// third miss ends the round through FillWrong.
    /// </summary>
    private int fillErrorTimes;

    /// <summary>
    /// Scratch cursor shared by StartStudy and OnClick; each use resets it before scanning, so its
    /// value between calls carries no meaning.
    /// </summary>
    private int currentIndexOfSen;
    /// <summary>
    /// The question content with the brackets stripped, which is the full correct sentence that the
    /// filled text is compared with, ignoring case.
    /// </summary>
    private string originContent = string.Empty;
    /// <summary>
    /// The masked sentence as first shown, with each bracketed letter turned into '_'; it is
    /// restored after a wrong fill and lets backspace tell typed letters from fixed ones.
    /// </summary>
    private string fillContent = string.Empty;
    /// <summary>
    /// Positions of each '[' and ']' in the content, paired by index: the i-th start belongs with
    /// the i-th end.
    /// </summary>
    private List<int> senStartIndex = new List<int>();
    private List<int> senEndIndex = new List<int>();

    /// <summary>
    /// Counters shown by RefreshPanel: tmpTime is the attempt number of the current question,
    /// tmpRight its right count, and tmpWrong its wrong plus overtime count.
    /// </summary>
    int tmpTime;
    int tmpRight;
    int tmpWrong;

    /// <summary>
    /// Seconds allowed per question; SecCount counts RemainSec down from it and calls Timeout when
    /// it reaches zero.
    /// </summary>
    private const int WAIT_SEC = 30;
    private int RemainSec;

    private Global.LessonInfo currentLesson;
    private Global.QuestionInfo currentQuestion;

	// Use this for initialization
	void Start () {
        pScore.SetActive(false);

        // If several lessons match the user's current lesson id, the last one wins; if none
        // matches, currentLesson is left unassigned.
        foreach (Global.LessonInfo item in Global.LessonList) {
            if (item.LessonId == Global.User.CurrentLessonId) {
                currentLesson = item;
            }
        }
        
        
        WordSort.InitWord(currentLesson);
        StudyStatus = STUDY_STATUS_INIT;
        // With no questions to ask, the scene goes back to Main.
        if (WordSort.GetQuestionNum() == 0) {
            Global.Log("Study QuestionList error - num = 0!");
            Application.LoadLevel("Main");
        }

        // Listeners are added once here; later rounds only show and hide these buttons and never
        // rewire them.
        bQuit.onClick.AddListener(OnQuitClick);
        bQuitYes.onClick.AddListener(OnQuitYesClick);
        bQuitNo.onClick.AddListener(OnQuitNoClick);
        bInfoOk.onClick.AddListener(OnInfoOkClick);
        bInfoBack.onClick.AddListener(OnInfoBackClick);
        bResult.onClick.AddListener(OnResultClick);
        bNext.onClick.AddListener(OnNextClick);
        bPoint.onClick.AddListener(OnPointClick);
        bPointOk.onClick.AddListener(OnPointOkClick);

        bChoiceA.onClick.AddListener(OnChoiceAClick);
        bChoiceB.onClick.AddListener(OnChoiceBClick);
        bChoiceC.onClick.AddListener(OnChoiceCClick);
        bChoiceD.onClick.AddListener(OnChoiceDClick);

        // The 26 letter buttons and backspace send the same codes that Update produces from the
        // physical keyboard, so both input paths share OnClick.
        bA.onClick.AddListener(OnAClick);
        bB.onClick.AddListener(OnBClick);
        bC.onClick.AddListener(OnCClick);
        bD.onClick.AddListener(OnDClick);
        bE.onClick.AddListener(OnEClick);
        bF.onClick.AddListener(OnFClick);
        bG.onClick.AddListener(OnGClick);
        bH.onClick.AddListener(OnHClick);
        bI.onClick.AddListener(OnIClick);
        bJ.onClick.AddListener(OnJClick);
        bK.onClick.AddListener(OnKClick);
        bL.onClick.AddListener(OnLClick);
        bM.onClick.AddListener(OnMClick);
        bN.onClick.AddListener(OnNClick);
        bO.onClick.AddListener(OnOClick);
        bP.onClick.AddListener(OnPClick);
        bQ.onClick.AddListener(OnQClick);
        bR.onClick.AddListener(OnRClick);
        bS.onClick.AddListener(OnSClick);
        bT.onClick.AddListener(OnTClick);
        bU.onClick.AddListener(OnUClick);
        bV.onClick.AddListener(OnVClick);
        bW.onClick.AddListener(OnWClick);
        bX.onClick.AddListener(OnXClick);
        bY.onClick.AddListener(OnYClick);
        bZ.onClick.AddListener(OnZClick);
        bBackspace.onClick.AddListener(OnBackspaceClick);

        // The session begins only when the info panel's OK button calls OnInfoOkClick; Back
        // returns to Main.
        HideAll();
        tInfo.text = "当前课本题目总数为" + WordSort.GetQuestionNum() + "\n是否开始学习?";
        pInfo.SetActive(true);
    }

    /// <summary>
    /// Each letter handler passes a lowercase letter, which matters because OnClick accepts only
    /// 'a' to 'z' as letters.
    /// </summary>
    private void OnAClick() {
        OnClick('a');
    }
    private void OnBClick() {
        OnClick('b');
    }
    private void OnCClick() {
        OnClick('c');
    }
    private void OnDClick() {
        OnClick('d');
    }
    private void OnEClick() {
        OnClick('e');
    }
    private void OnFClick() {
        OnClick('f');
    }
    private void OnGClick() {
        OnClick('g');
    }
    private void OnHClick() {
        OnClick('h');
    }
    private void OnIClick() {
        OnClick('i');
    }
    private void OnJClick() {
        OnClick('j');
    }
    private void OnKClick() {
        OnClick('k');
    }
    private void OnLClick() {
        OnClick('l');
    }
    private void OnMClick() {
        OnClick('m');
    }
    private void OnNClick() {
        OnClick('n');
    }
    private void OnOClick() {
        OnClick('o');
    }
    private void OnPClick() {
        OnClick('p');
    }
    private void OnQClick() {
        OnClick('q');
    }
    private void OnRClick() {
        OnClick('r');
    }
    private void OnSClick() {
        OnClick('s');
    }
    private void OnTClick() {
        OnClick('t');
    }
    private void OnUClick() {
        OnClick('u');
    }
    private void OnVClick() {
        OnClick('v');
    }
    private void OnWClick() {
        OnClick('w');
    }
    private void OnXClick() {
        OnClick('x');
    }
    private void OnYClick() {
        OnClick('y');
    }
    private void OnZClick() {
        OnClick('z');
    }
    /// <summary>
    /// '\b' makes OnClick blank the most recently filled position instead of filling a new one.
    /// </summary>
    private void OnBackspaceClick() {
        OnClick('\b');
    }

    /// <summary>
    /// Appends, in ascending order, the index of every occurrence of charBrack in strSen. The list
    /// is not cleared here, so callers must clear it first; for "a[bc]d" and '[' it adds 1.
    /// </summary>
    void GetIndexOfSen(List<int> strSenLeftIndex, string strSen,char charBrack)
    {
        for (int i = 0; i < strSen.Length; i++)
        {
            if (strSen[i] == charBrack)
            {
                strSenLeftIndex.Add(i);
            }
        }
    }

    /// <summary>
    /// Copies the three counters into the score panel; callers set the counters before calling.
    /// </summary>
    void RefreshPanel()
    {
        tScoreTotal.text = "本题出现第" + tmpTime.ToString() + "次";
        tScoreRight.text = "正确次数 " + tmpRight.ToString();
        tScoreWrong.text = "错误次数 " + tmpWrong.ToString();
    }

    /// <summary>
    /// Sets up a round for WordSort's current question, or shows the completion summary and saves
    /// once there is none. QuestionType 0 is a blank round; 1 to 4 are choice rounds in which the
    /// type is also the number of the correct option.
    /// </summary>
    void StartStudy()
    {
        HideAll();

        if(WordSort.GetCurrent() != null) {
            currentQuestion = WordSort.GetCurrent();
            // Counts from before this round: for example 2 wrong, 1 right and 0 overtime give
            // attempt 4, right 1, wrong 2.
            tmpTime = WordSort.GetTmpWrong() + WordSort.GetTmpRight() + WordSort.GetTmpOvertime() + 1;
            tmpRight = WordSort.GetTmpRight();
            tmpWrong = WordSort.GetTmpWrong() + WordSort.GetTmpOvertime();
            RefreshPanel();

            Global.Log("question id: " + WordSort.GetCurrent().QuestionId.ToString() + " - Content:" + WordSort.GetCurrent().Content + " - point" + WordSort.GetCurrent().PointList.Count.ToString());
            if(WordSort.GetCurrent().QuestionType == 0) {
                StudyStatus = STUDY_STATUS_BLANK;

                tContent.text = string.Empty;


                tSec.text = WAIT_SEC.ToString();
                tSec.gameObject.SetActive(true);


                //Initialize
                fillErrorTimes = 0;
                // Both lists must be cleared here because GetIndexOfSen only appends.
                senStartIndex.Clear();
                senEndIndex.Clear();


                try
                {
                    GetIndexOfSen(senStartIndex, WordSort.GetCurrent().Content, '[');
                    GetIndexOfSen(senEndIndex, WordSort.GetCurrent().Content, ']');

                    string strContent = WordSort.GetCurrent().Content;

                    #region FillContent
                    // Worked example: for "I [am] fine", starts is [2] and ends is [5]. The loop
                    // copies "I ", skips '[', writes "__" for a and m, skips ']', and the last
                    // loop copies " fine", giving "I __ fine".
                    currentIndexOfSen = 0;
                    for (int i = 0; i < senStartIndex.Count; i++)
                    {
                        //Add Sentance
                        while (currentIndexOfSen < senStartIndex[i])
                        {
                            tContent.text += strContent[currentIndexOfSen];
                            currentIndexOfSen++;
                        }
                        currentIndexOfSen++;//Skip "["

                        //Add _ replace letter
                        while (currentIndexOfSen < senEndIndex[i])
                        {
                            // Only ASCII letters inside brackets are masked; spaces, digits and
                            // punctuation stay visible and never have to be typed.
                            if (IsLetter(strContent[currentIndexOfSen].ToString()))
                            {
                                tContent.text += "_";
                            }
                            else
                            {
                                tContent.text += strContent[currentIndexOfSen];
                            }
                            currentIndexOfSen++;
                        }
                        currentIndexOfSen++;//Skip "]"
                    }

                    //Add last part
                    while (currentIndexOfSen < strContent.Length)
                    {
                        tContent.text += strContent[currentIndexOfSen];
                        currentIndexOfSen++;
                    }
                    #endregion

                    originContent = strContent.Replace("]", string.Empty).Replace("[", string.Empty);
                    // Snapshot of the untouched masked sentence, kept for resets and backspace.
                    fillContent = tContent.text;
                    currentIndexOfSen = 0;


                    // Text of 60 or more characters gets the smaller font; the choice branch uses
                    // the same threshold.
                    if (tContent.text.Length >= 60)
                    {
                        tContent.fontSize = 30;
                    }
                    else
                    {
                        tContent.fontSize = 41;
                    }
                    tContent.gameObject.SetActive(true);

                    pAnswer.gameObject.SetActive(true);
                    pBoard.SetActive(true);
                    bNext.gameObject.SetActive(false);
                    // Tells the player there are three tries, matching the three-miss limit in
                    // OnClick.
                    tAnswer.text = "您有三次填空机会";
                    iAnswer.gameObject.SetActive(false);

                    // In a blank round, ChoiceA holds an optional tip and ChoiceB an optional
                    // extra sentence; an empty value hides its widget.
                    if (WordSort.GetCurrent().ChoiceA != string.Empty)//Tip
                    {
                        tBlankTip.text = WordSort.GetCurrent().ChoiceA;
                        tBlankTip.gameObject.SetActive(true);
                    }
                    else
                    {
                        tBlankTip.gameObject.SetActive(false);
                    }

                    if (WordSort.GetCurrent().ChoiceB != string.Empty)//Blank Sen
                    {
                        tBlankSen.text = WordSort.GetCurrent().ChoiceB;
                        pBlankSen.gameObject.SetActive(true);
                    }
                    else
                    {
                        pBlankSen.gameObject.SetActive(false);
                    }

                    
                }
                catch (Exception e)
                {
                    // Any exception while building the masked sentence is passed to Global.Error;
                    // the round still continues and the timer below still starts.
                    Global.Error("SetWord" + e);
                }
            } else if(WordSort.GetCurrent().QuestionType >= 1) {
                // Choice round: all four options are shown, and ClickChoice treats the option
                // whose number equals QuestionType as correct.
                StudyStatus = STUDY_STATUS_CHOICE;
                tContent.text = WordSort.GetCurrent().Content;

                if (tContent.text.Length >= 60)
                {
                    tContent.fontSize = 30;
                }
                else
                {
                    tContent.fontSize = 41;
                }
                tContent.gameObject.SetActive(true);


                tChoiceA.text = WordSort.GetCurrent().ChoiceA;
                tChoiceB.text = WordSort.GetCurrent().ChoiceB;
                tChoiceC.text = WordSort.GetCurrent().ChoiceC;
                tChoiceD.text = WordSort.GetCurrent().ChoiceD;
                pChoice.SetActive(true);
                // Re-enabled because ClickChoice disables the option buttons after an answer.
                bChoiceA.enabled = true;
                bChoiceB.enabled = true;
                bChoiceC.enabled = true;
                bChoiceD.enabled = true;
                tSec.text = WAIT_SEC.ToString();
                tSec.gameObject.SetActive(true);
            }
            // RemainSec is reset before each start, and the coroutine is started by name so that
            // the StopCoroutine("SecCount") calls in the result handlers can stop it.
            RemainSec = WAIT_SEC;
            StartCoroutine("SecCount");

        } else {
            // No current question means the session is over; the summary shows the total question
            // count and WordSort.QueueNum().
            tResult.text = "当前课本所有题目学习完毕!" +
                "\n总计" + WordSort.GetQuestionNum().ToString() + "道题目" +
                "\n您做完这一课总共做了" + WordSort.QueueNum().ToString() + "遍\n";
            // Hidden so the player cannot leave for Main until SaveLesson ends.
            bResult.gameObject.SetActive(false);
            pResult.SetActive(true);

            //Update LessonInfo
            StopAllCoroutines();
            // StopAllCoroutines just before this ends any timer still running before the save
            // coroutine starts.
            StartCoroutine(SaveLesson());
        }
    }

    /// <summary>
    /// Advances the lesson's box, sends the lesson with Global.SaveLessonRecord, then posts a load
    /// request for the user's current book and passes the reply to Global.LoadBookRecord. The
    /// Result button is shown again once the second request ends, whether or not it succeeded.
    /// </summary>
    private IEnumerator SaveLesson() {
        //Update LessonInfo

        if (currentLesson.BoxId == Global.INITBOX || currentLesson.BoxId == Global.ALLBOX || currentLesson.BoxId == Global.WHITEBOX)
        {
            // The cycle moves INIT, ALL and WHITE to YELLOW, then YELLOW to GREEN to BLUE to
            // PURPLE. PURPLE wraps back to YELLOW and adds one to StudyLoop, and any other box is
            // left unchanged.
            currentLesson.BoxId = Global.YELLOWBOX;
        }
        else if (currentLesson.BoxId == Global.YELLOWBOX)
        {
            currentLesson.BoxId = Global.GREENBOX;
        }
        else if (currentLesson.BoxId == Global.GREENBOX)
        {
            currentLesson.BoxId = Global.BLUEBOX;
        }
        else if (currentLesson.BoxId == Global.BLUEBOX)
        {
            currentLesson.BoxId = Global.PURPLEBOX;
        }
        else if (currentLesson.BoxId == Global.PURPLEBOX)
        {
            currentLesson.BoxId = Global.YELLOWBOX;
            currentLesson.StudyLoop++;
        }
        
        WWW www = Global.SaveLessonRecord(currentLesson);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {

            Global.Log(www.error);


        }




        Global.Log("SaveLessonRecord return - " + www.text);

        if (www.text.Trim() != string.Empty)
        {
            JSONNode SaveLessonJson = JSON.Parse(www.text.Trim());

            int error = SaveLessonJson["error"].AsInt;
        }

        //Load user Record
        string url = Global.Server + "userstudy.php";
        // The load request carries act=load plus the user's id, password and current book id,
        // posted to userstudy.php on Global.Server.
        JSONStr data = new JSONStr();
        data.Add("act", "load");
        data.Add("id", Global.User.UserId.ToString());
        data.Add("pwd", Global.User.PassWord);
        data.Add("book", Global.User.CurrentBookId.ToString());
        Global.Log("LoadAndQuit:" + url);


        www = Global.POST(url, data);

        yield return www;
        // On failure LoadBookRecord is skipped, but the Result button is still shown so the player
        // can leave.
        if (!string.IsNullOrEmpty(www.error))
        {

            bResult.gameObject.SetActive(true);
            yield break;
        }


        Global.Log("LoadAndQuit Return:" + www.text);

        Global.LoadBookRecord(www.text);
        bResult.gameObject.SetActive(true);
    }

    /// <summary>
    /// True only when the whole string is one or more ASCII letters. StartStudy calls it on single
    /// characters, so accented or other non-ASCII letters stay unmasked.
    /// </summary>
    bool IsLetter(string input)
    {
        string pattern = @"^[A-Za-z]+$";
        Regex reg = new Regex(pattern);
        return reg.IsMatch(input);
    }

    /// <summary>
    /// Option buttons A to D map to ids 1 to 4, the same numbering QuestionType uses for the
    /// correct option.
    /// </summary>
    private void OnChoiceAClick() {
        ClickChoice(1);
    }
    private void OnChoiceBClick() {
        ClickChoice(2);
    }
    private void OnChoiceCClick() {
        ClickChoice(3);
    }
    private void OnChoiceDClick() {
        ClickChoice(4);
    }

    /// <summary>
    /// Ends a choice round by stopping the timer, showing the explanation and comparing id with
    /// QuestionType. For example, with QuestionType 3 a click on C is right, and either way the
    /// answer text quotes ChoiceC. The result is reported to WordSort, and then the option buttons
    /// are disabled so a second click cannot report again.
    /// </summary>
    private void ClickChoice(int id) {
        StopCoroutine("SecCount");
        tExplain.text = WordSort.GetCurrent().Explain;
        pExplain.SetActive(true);
        tSec.gameObject.SetActive(false);

        string selectContent = string.Empty;
        if (WordSort.GetCurrent().QuestionType == 1)
            selectContent = WordSort.GetCurrent().ChoiceA;
        else if (WordSort.GetCurrent().QuestionType == 2)
            selectContent = WordSort.GetCurrent().ChoiceB;
        else if (WordSort.GetCurrent().QuestionType == 3)
            selectContent = WordSort.GetCurrent().ChoiceC;
        else if (WordSort.GetCurrent().QuestionType == 4)
            selectContent = WordSort.GetCurrent().ChoiceD;


        // Counts are read before SetResult, and the matching local counter is then incremented so
        // the panel includes this answer.
        tmpTime = WordSort.GetTmpWrong() + WordSort.GetTmpRight() + WordSort.GetTmpOvertime() + 1;
        tmpRight = WordSort.GetTmpRight();
        tmpWrong = WordSort.GetTmpWrong() + WordSort.GetTmpOvertime();
        if (WordSort.GetCurrent().QuestionType == id)
        {
            iAnswer.overrideSprite = Resources.Load<Sprite>("Img/Right");
            RightAudio.Play();
            tmpRight++;
            WordSort.SetResult(WordSort.RESULT_RIGHT);
            selectContent = "正确，答案为：\n" + selectContent;
        }
        else
        {
            iAnswer.overrideSprite = Resources.Load<Sprite>("Img/Wrong");
            WrongAudio.Play();
            WordSort.SetResult(WordSort.RESULT_WRONG);
            tmpWrong++;
            selectContent = "错误，答案为：\n" + selectContent;
        }
        tAnswer.text = selectContent;

        bChoiceA.enabled = false;
        bChoiceB.enabled = false;
        bChoiceC.enabled = false;
        bChoiceD.enabled = false;
        pChoice.gameObject.SetActive(false);
        pAnswer.gameObject.SetActive(true);
        bQuit.gameObject.SetActive(true);
        bPoint.gameObject.SetActive(true);
        StudyStatus = STUDY_STATUS_RESULT;
        RefreshPanel();
    }
    /// <summary>
    /// Shows RemainSec, decrements it and waits one second per step: starting from 30 it displays
    /// 30 down to 1 and then calls Timeout. The result handlers stop it by name before that point
    /// when the player answers in time.
    /// </summary>
    private IEnumerator SecCount()
    {
        Global.Log("SecCount" + RemainSec.ToString());
        while (RemainSec != 0) {
            tSec.text = RemainSec.ToString();
            RemainSec--;
            yield return new WaitForSeconds(1);
        }
        Timeout();
    }
    /// <summary>
    /// StartStudy reads WordSort.GetCurrent again, so the next question is whatever WordSort holds
    /// after the last SetResult.
    /// </summary>
    private void OnNextClick() {
        StartStudy();
    }
    /// <summary>
    /// Only the first entry of the current question's PointList is shown; an empty list shows a
    /// fixed message instead.
    /// </summary>
    private void OnPointClick() {
        if(currentQuestion.PointList.Count == 0) {
            tPoint.text = "没有相应知识点";
        } else {
            tPoint.text = currentQuestion.PointList[0].Content;
        }
        pPoint.SetActive(true);
    }
    /// <summary>
    /// The score panel starts at zero before the first StartStudy, which then overwrites it with
    /// real counts.
    /// </summary>
    private void OnInfoOkClick() {
        pInfo.SetActive(false);

        tScoreTotal.text = "本题出现第 0 次";
        tScoreRight.text = "正确次数 0";
        tScoreWrong.text = "错误次数 0";
        pScore.SetActive(true);
        StartStudy();
    }
    private void OnInfoBackClick() {
        Application.LoadLevel("Main");
    }
    private void OnResultClick() {
        Application.LoadLevel("Main");
    }
    private void OnQuitClick() {
        pQuit.SetActive(true);
    }
    private void OnQuitYesClick() {
        Application.LoadLevel("Main");
    }
    private void OnQuitNoClick() {
        pQuit.SetActive(false);
    }
    private void OnPointOkClick() {
        pPoint.SetActive(false);
    }
    /// <summary>
    /// Hides the widgets that differ between question views; bNext, pScore and pResult are not
    /// touched here, so callers set bNext themselves.
    /// </summary>
    private void HideAll() {
        pQuit.SetActive(false);
        pInfo.SetActive(false);
        pChoice.SetActive(false);
        pBoard.SetActive(false);
        bPoint.gameObject.SetActive(false);
        pPoint.SetActive(false);
        bQuit.gameObject.SetActive(false);
        pAnswer.gameObject.SetActive(false);
        pExplain.SetActive(false);
        tSec.gameObject.SetActive(false);
        tContent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Polls the keyboard only during a blank round and uses only the first character of
    /// Input.inputString each frame. Uppercase becomes lowercase by adding 32 ('G' 71 becomes 'g'
    /// 103), so letters and backspace reach OnClick exactly as the on-screen keys send them.
    /// </summary>
    void Update()
    {

        if (StudyStatus == STUDY_STATUS_BLANK)
        {


            if (Input.inputString != string.Empty)
            {
                Int32 ki = Input.inputString[0];
                Global.Log("Update Studystate STUDY_STATUS_BLANK input is not null" + ki);

                if (ki >= 'A' && ki <= 'Z')
                {
                    ki += 32;
                }
                if (ki >= 'a' && ki <= 'z')
                {
                    OnClick(ki);
                }
                else if (ki == '\b')
                {
                    OnClick(ki);
                }
                else if (ki == ' ')
                {
                    Global.Log("Update Studystate STUDY_STATUS_BLANK - press space");
                    Global.Log("tContent.text:" + tContent.text);
                }
                else if (ki == '\r')
                {
                    // Return reveals the answer and counts it as right, but only when
                    // Global.DebugMode is 1.
                    Global.Log("Update Studystate STUDY_STATUS_BLANK - press return");

                    if (Global.DebugMode == 1)
                    {
                        pAnswer.gameObject.SetActive(true);
                        bNext.gameObject.SetActive(true);
                        tAnswer.text = "正确";
                        iAnswer.overrideSprite = Resources.Load<Sprite>("Img/Right");
                        iAnswer.gameObject.SetActive(true);
                        RightAudio.Play();
                        FillRight();
                        // Set after FillRight so that the full sentence replaces the partly filled
                        // one.
                        tContent.text = originContent;
                    }
                }
            }
            else if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                // Down arrow puts back the fresh masked sentence and discards all typed letters.
                Global.Log("Update Studystate STUDY_STATUS_BLANK - press down");

                tContent.text = fillContent;
            }
            else if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                Global.Log("Update Studystate STUDY_STATUS_BLANK - press up");
            }
        }
    }

    /// <summary>
    /// Called when SecCount runs out. It records an overtime result, shows the full sentence in a
    /// blank round or the correct option's text in a choice round, and moves to RESULT.
    /// </summary>
    private void Timeout()
    {
        Global.Log("Timeout()");
        StopCoroutine("SecCount");
        WrongAudio.Play();

        if (StudyStatus == STUDY_STATUS_BLANK)
        {
            tContent.text = originContent;
            bNext.gameObject.SetActive(true);
            iAnswer.overrideSprite = Resources.Load<Sprite>("Img/Wrong");
            iAnswer.gameObject.SetActive(true);
            tAnswer.text = "时间到，您没能正确填写";
            pBoard.SetActive(false);

        }
        else if (StudyStatus == STUDY_STATUS_CHOICE)
        {
            if (WordSort.GetCurrent().QuestionType == 1)
                tAnswer.text = "超时，正确答案：\n" + WordSort.GetCurrent().ChoiceA;
            else if (WordSort.GetCurrent().QuestionType == 2)
                tAnswer.text = "超时，正确答案：\n" + WordSort.GetCurrent().ChoiceB;
            else if (WordSort.GetCurrent().QuestionType == 3)
                tAnswer.text = "超时，正确答案：\n" + WordSort.GetCurrent().ChoiceC;
            else if (WordSort.GetCurrent().QuestionType == 4)
                tAnswer.text = "超时，正确答案：\n" + WordSort.GetCurrent().ChoiceD;
            bNext.gameObject.SetActive(true);
            iAnswer.overrideSprite = Resources.Load<Sprite>("Img/Wrong");
            iAnswer.gameObject.SetActive(true);
        }
        
        tmpTime = WordSort.GetTmpWrong() + WordSort.GetTmpRight() + WordSort.GetTmpOvertime() + 1;
        tmpRight = WordSort.GetTmpRight();
        tmpWrong = WordSort.GetTmpWrong() + WordSort.GetTmpOvertime();
        tExplain.text = WordSort.GetCurrent().Explain;
        pChoice.SetActive(false);
        pExplain.SetActive(true);
        // WordSort receives RESULT_OVERTIME rather than RESULT_WRONG, while the panel counts it
        // together with the wrong answers through the increment below.
        WordSort.SetResult(WordSort.RESULT_OVERTIME);
        tmpWrong++;
        pAnswer.gameObject.SetActive(true);
        bQuit.gameObject.SetActive(true);
        tSec.gameObject.SetActive(false);
        bPoint.gameObject.SetActive(true);
        StudyStatus = STUDY_STATUS_RESULT;
        RefreshPanel();
    }

    /// <summary>
    /// Records a correct blank round; callers set the answer text and icon first. Setting
    /// StudyStatus to RESULT stops Update from passing on further keys.
    /// </summary>
    private void FillRight()
    {
        Global.Log("FillRight()");
        tmpTime = WordSort.GetTmpWrong() + WordSort.GetTmpRight() + WordSort.GetTmpOvertime() + 1;
        tmpRight = WordSort.GetTmpRight();
        tmpWrong = WordSort.GetTmpWrong() + WordSort.GetTmpOvertime();

        StudyStatus = STUDY_STATUS_INIT;
        StopCoroutine("SecCount");
        tExplain.text = WordSort.GetCurrent().Explain;
        pExplain.SetActive(true);
        WordSort.SetResult(WordSort.RESULT_RIGHT);
        tmpRight++;
        StudyStatus = STUDY_STATUS_RESULT;
        RefreshPanel();
        pAnswer.gameObject.SetActive(true);
        bQuit.gameObject.SetActive(true);
        tSec.gameObject.SetActive(false);
        bPoint.gameObject.SetActive(true);
        pBoard.SetActive(false);
    }

    /// <summary>
    /// Records a blank round lost after three misses; the full sentence replaces the filled text so
    /// the player sees the answer.
    /// </summary>
    private void FillWrong()
    {
        Global.Log("FillWrong()");
        tmpTime = WordSort.GetTmpWrong() + WordSort.GetTmpRight() + WordSort.GetTmpOvertime() + 1;
        tmpRight = WordSort.GetTmpRight();
        tmpWrong = WordSort.GetTmpWrong() + WordSort.GetTmpOvertime();

        StudyStatus = STUDY_STATUS_INIT;
        StopCoroutine("SecCount");
        tContent.text = originContent;
        tExplain.text = WordSort.GetCurrent().Explain;
        pExplain.SetActive(true);
        tmpWrong++;
        WordSort.SetResult(WordSort.RESULT_WRONG);
        StudyStatus = STUDY_STATUS_RESULT;
        RefreshPanel();
        pAnswer.gameObject.SetActive(true);
        bQuit.gameObject.SetActive(true);
        tSec.gameObject.SetActive(false);
        bPoint.gameObject.SetActive(true);
        pBoard.SetActive(false);
    }

    void OnClick(int ki)
    {
        if (ki >= 'a' && ki <= 'z')
        {
            int matchTimes = 0;

            KeyDownAudio.Play();

            currentIndexOfSen = 0;
            while (currentIndexOfSen < tContent.text.Length)
            {
                if (tContent.text[currentIndexOfSen] == '_')
                {
                    matchTimes++;
                    if (matchTimes == 1)
                    {
                        tContent.text = tContent.text.Substring(0, currentIndexOfSen) + (char)ki + tContent.text.Substring(currentIndexOfSen + 1, tContent.text.Length - currentIndexOfSen - 1);
                    }
                }
                currentIndexOfSen++;
            }

            //Check input text
            if (matchTimes == 1)
            {
                Global.Log("Update Check Input Text!" + tContent.text + " == originContent : " + originContent);
                // Compared ignoring case. A match goes to FillRight; otherwise fillErrorTimes
                // rises. The first two misses reset the text to fillContent while the timer keeps
                // running, and the third ends the round through FillWrong.
                if (tContent.text.ToLower() == originContent.ToLower())
                {
                    pAnswer.gameObject.SetActive(true);
                    bNext.gameObject.SetActive(true);
                    tAnswer.text = "正确";
                    iAnswer.overrideSprite = Resources.Load<Sprite>("Img/Right");
                    iAnswer.gameObject.SetActive(true);
                    RightAudio.Play();
                    FillRight();
                }
                else
                {
                    fillErrorTimes++;
                    if (fillErrorTimes == 1)
                    {
                        tContent.text = fillContent;
                        WrongAudio.Play();
                        pAnswer.gameObject.SetActive(true);
                        bNext.gameObject.SetActive(false);
                        tAnswer.text = "错误，还有两次机会";
                        iAnswer.gameObject.SetActive(false);

                    }
                    else if (fillErrorTimes == 2)
                    {
                        tContent.text = fillContent;
                        WrongAudio.Play();
                        pAnswer.gameObject.SetActive(true);
                        bNext.gameObject.SetActive(false);
                        tAnswer.text = "错误，还有一次机会";
                        iAnswer.gameObject.SetActive(false);
                    }
                    else if (fillErrorTimes == 3)
                    {
                        WrongAudio.Play();
                        pAnswer.gameObject.SetActive(true);
                        bNext.gameObject.SetActive(true);
                        tAnswer.text = "三次拼写错误";
                        iAnswer.overrideSprite = Resources.Load<Sprite>("Img/Wrong");
                        iAnswer.gameObject.SetActive(true);
                        FillWrong();
                        return;
                    }
                }
            }

        }
        else if (ki == '\b')
        {
            KeyDownAudio.Play();
            currentIndexOfSen = tContent.text.Length - 1;
            while (currentIndexOfSen > -1)
            {
                //Check Match
                if (tContent.text[currentIndexOfSen].ToString().ToLower() != fillContent[currentIndexOfSen].ToString().ToLower())
                {
                    tContent.text = tContent.text.Substring(0, currentIndexOfSen) + "_" + tContent.text.Substring(currentIndexOfSen + 1, tContent.text.Length - currentIndexOfSen - 1);
                    break;
                }
                currentIndexOfSen--;
            }
        }

    }
}
