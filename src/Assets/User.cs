/*
 * Shows the signed-in user's profile by copying fields from Global.User into the text widgets once
 * in Start, and wires the back button to log the click and load the "Main" scene. Sex 1 and 2 map
 * to their labels and any other value shows the unknown label.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.SimpleZip;
using SimpleJSON;

/// <summary>
/// 用户信息
/// </summary>
public class User : MonoBehaviour {
	//用户名
	public Text tUserName;
	//昵称/姓名
	public Text tNickName;
	//性别
	public Text tSex;
	//生日
	public Text tBirthday;
	//单位
	public Text tCompany;
	//手机号
	public Text tPhone;
	//简介
	public Text tIntro;
	//返回按钮
	public Button bBack;
	
	/// <summary>
	/// 初始化数据
	/// </summary>
	private void Start() {
		//订阅事件
		this.bBack.onClick.AddListener(delegate() {
				this.OnBackClick();
		});

		//从静态变量全局数据中获取初始化的数据
		this.tUserName.text = Global.User.UserName;
		this.tNickName.text = Global.User.NickName;
		if (Global.User.Sex == 1) {
			this.tSex.text = "男";
		} else if (Global.User.Sex == 2) {
			this.tSex.text = "女";
		} else {
			this.tSex.text = "未知";
		}
		// Only the date part is shown, as year/month/day with slashes.
		this.tBirthday.text = Global.User.Birthday.Date.ToString("yyyy/MM/dd");
		this.tPhone.text = Global.User.Phone;
		this.tIntro.text = Global.User.Intro;
	}

	/// <summary>
	/// 返回按钮点击事件
	/// </summary>
	private void OnBackClick() {
		Global.Log("click Back");
		Application.LoadLevel("Main");
	}
}
