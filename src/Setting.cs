/*
 * Settings scene that shows the product version and returns to Main when the back button is
 * pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class Setting : MonoBehaviour {

    public Button bBack;
    public Text tVer;

    void Start()
    {
        bBack.onClick.AddListener(OnBackClick);
        tVer.text = "Memoryer语法学习系统 " + Global.MajorVer.ToString() + "." + Global.MinorVer.ToString() + "." + Global.RevisionVer.ToString();
    }

    void OnBackClick()
    {
        Application.LoadLevel("Main");
    }
}
