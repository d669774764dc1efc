/*
 * Fills lvBook with one button for each book in Global.BookList that Global.UserPermission allows,
 * and the back button returns to the Main scene. Choosing a book stores its id as the user's
 * current book and posts a load request for that book's study record to userstudy.php. The reply
 * goes to Global.LoadBookRecord, and then Main is loaded; a request error or a -1 from that load
 * leaves the player on this screen.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

/// <summary>
/// 选择课本
/// </summary>
public class Book : MonoBehaviour {

    public Button bBack; //返回
    public GameObject lvBook; //课本列表

    void Start()
    {
        bBack.onClick.AddListener(OnBackClick);
        int index = 0;
        foreach (Global.BookInfo book in Global.BookList)
        {
            // index grows only for books that are shown, so rows pack without gaps: with books A,
            // B and C and B refused, C gets row 1.
            if (Global.UserPermission(book.BookId))
            {
                AddItem(index, "item" + index.ToString(), book);
                index++;
            }
        }
    }

    /// <summary>
    /// 增加课本的行
    /// </summary>
    /// <param name="index">行号</param>
    /// <param name="name">控件名称</param>
    /// <param name="book">课本内容</param>
    private void AddItem(int index, string name, Global.BookInfo book)
    {
        Button item = Instantiate(Resources.Load<Button>("iBook"));
        item.name = name;
        item.GetComponentInChildren<Text>().text = book.BookName;
        // Row i sits 78 units below the first, so row 2 is at y -156; SetParent with
        // worldPositionStays false keeps this as the local position under lvBook.
        item.GetComponent<RectTransform>().position = new Vector3(0, index * -78);
        item.GetComponent<RectTransform>().SetParent(lvBook.transform.GetComponent<RectTransform>(), false);
        //添加监听
        item.onClick.AddListener(() =>
        {
            OnBookClick(book.BookId);
        });
    }

    void OnBookClick(int bookId)
    {
        Global.Log("click Book - " + bookId);
        // This must be set before the coroutine starts, because LoadBookRecord reads CurrentBookId
        // for its request.
        Global.User.CurrentBookId = bookId;
        StartCoroutine(LoadBookRecord());
    }

    //读取所选课本的学习记录，再回到主界面
    IEnumerator LoadBookRecord()
    {
        string url = Global.Server + "userstudy.php";
        JSONStr jsonStr = new JSONStr();
        jsonStr.Add("act", "load");
        jsonStr.Add("id", Global.User.UserId.ToString());
        jsonStr.Add("pwd", Global.User.PassWord);
        jsonStr.Add("book", Global.User.CurrentBookId.ToString());

        Global.Log("LoadBookRecord:" + url);
        WWW www = Global.POST(url, jsonStr);

        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Global.Log(www.error);
            yield break;
        }


        Global.Log("LoadBookRecord Return:" + www.text);

        if (Global.LoadBookRecord(www.text) == -1)
        {
            yield break;
        }

        Application.LoadLevel("Main");
    }

    void OnBackClick()
    {
        Application.LoadLevel("Main");
    }
}
