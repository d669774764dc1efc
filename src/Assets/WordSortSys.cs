/*
 * Runs one study session over a lesson's questions, using static state shared by every method.
 * InitWord must run first: it resets the position, makes a fresh session counter for each lesson
 * question and builds QuestionQueue as a random order of their ids. SetResult scores the entry at
 * currentQueueId in the session, lesson-question and lesson totals. It may insert the same id
 * again further on, then advances. Question content comes from Global.QuestionList by id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// 知识点学习排序系统
/// </summary>
public class WordSort {

	/// <summary>
	/// 常量定义区
	/// </summary>
	//处理行为定义：做对了
	public static int RESULT_RIGHT = 1;
	//处理行为定义：做错了
	public static int RESULT_WRONG = 2;
	//超时
	public static int RESULT_OVERTIME = 3;
		
	
	
	
	/// <summary>
	/// 静态变量定义区
	/// </summary>
	//题目队列
	private static List<int> QuestionQueue;
	//当前题目ID
	private static int currentQueueId = 0;
	//当前章节
	private static Global.LessonInfo currentLesson = null;
	//临时题目列表：用来保存这一轮做题之后的做错的次数
	public static List<Global.TinyQuestionInfo> tmpQuestionList = new List<Global.TinyQuestionInfo>();
	//初始化随机数种
	private static System.Random rand = new System.Random();
	private static int MemoryEngine = 0;
	
	
	
	
	/// <summary>
	/// 队列中题目个数
	/// </summary>
	public static int QueueNum()
	{
		return QuestionQueue.Count;
	}
	/// <summary>
	/// 当前已经做错的次数
	/// </summary>
	public static int GetTmpWrong()
	{
		// These getters index QuestionQueue at the current position, so they need currentQueueId
		// below QueueNum(); past the last entry they throw.
		return GetTmpQuestion(QuestionQueue[currentQueueId]).Wrong;
	}
	/// <summary>
	/// 当前做对的次数
	/// </summary>
	public static int GetTmpRight()
	{
		return GetTmpQuestion(QuestionQueue[currentQueueId]).Right;
	}
	public static int GetTmpOvertime()
	{
		return GetTmpQuestion(QuestionQueue[currentQueueId]).Overtime;
	}
	/// <summary>
	/// 获取做错的次数
	/// </summary>
	public static int WrongNum()
	{
		// Counts distinct ids among the entries still ahead, from currentQueueId on, whose session
		// Wrong or Overtime is above zero. The ids list stops repeated ids from being counted
		// twice.
		if (currentQueueId >= QuestionQueue.Count) {
			return 0;
		}
		List<int> ids = new List<int>();
		for (int i = currentQueueId; i < QuestionQueue.Count; i++) {
			bool flag = false;
			foreach (int id in ids) {
				if (id == QuestionQueue[i]) {
					flag = true;
				}
			}
			if (flag) {
				continue;
			}
			if (GetTmpQuestion(QuestionQueue[i]).Wrong == 0 && GetTmpQuestion(QuestionQueue[i]).Overtime == 0) {
				continue;
			}
			ids.Add(QuestionQueue[i]);
		}

		return ids.Count;
	}
	/// <summary>
	/// 获取做对的次数
	/// </summary>
	/// <returns>The right number.</returns>
	public static int RightNum()
	{
		//如果已经做完，就返回总数
		if (currentQueueId >= QuestionQueue.Count) {
			// Otherwise a session question counts once no queue entry from currentQueueId on
			// carries its id. For example, queue [3,5,3] at position 1 still has 5 and 3 ahead, so
			// neither is counted yet.
			return tmpQuestionList.Count;
		}
		
		List<int> ids = new List<int>();
		foreach (Global.TinyQuestionInfo t in tmpQuestionList) {
			bool flag = false;
			for (int i = currentQueueId; i < QuestionQueue.Count; i++) {
				if (QuestionQueue[i] == t.QuestionId) {
					flag = true;
				}
			}
			if (flag) {
				continue;
			}
			ids.Add(t.QuestionId);
		}
		return ids.Count;
	}
	/// <summary>
	/// 初始化
	/// </summary>
	/// <returns>The list.</returns>
	public static int InitWord(Global.LessonInfo l) {
		//将队列初始化为0
		currentQueueId = 0;
		//获取章节信息
		currentLesson = l;
		//初始化临时题目
		tmpQuestionList = new List<Global.TinyQuestionInfo>();
		//开始初始化临时题目
		foreach (Global.TinyQuestionInfo t in currentLesson.QuestionList) {
			Global.TinyQuestionInfo tmp = new Global.TinyQuestionInfo();
			tmp.QuestionId = t.QuestionId;
			Global.Log ("question id:"+tmp.QuestionId);
			tmpQuestionList.Add(tmp);
		}
		//提取问题队列信息
		List<int> q = new List<int>();
		foreach (Global.TinyQuestionInfo t in currentLesson.QuestionList) {
			q.Add(t.QuestionId);
		}
		
		//将问题队列打乱排序
		System.Random r = new System.Random();
		QuestionQueue = new List<int>();
		foreach (int l1 in q) {
			// Inserting each id at a random index from 0 to the current count shuffles the order.
			// For ids 5 then 7, 7 lands either before or after 5.
			QuestionQueue.Insert(r.Next(QuestionQueue.Count + 1), l1);
		}

		return 0;
	}
	/// <summary>
	/// 获取题目个数
	/// </summary>
	/// <returns>The question number.</returns>
	public static int GetQuestionNum() {
		return currentLesson.QuestionList.Count;
	}
	/// <summary>
	/// 根据QuestionId 来获得题目信息
	/// </summary>
	/// <returns>The question.</returns>
	/// 参数
	/// 	QuestionId:根据此ID来获取
	public static Global.QuestionInfo GetQuestion(int questionId) {
		foreach (Global.QuestionInfo t in Global.QuestionList) {
			if (t.QuestionId == questionId) {
				return t;
			}
		}
		return null;
	}
	/// <summary>
	/// 获取当前题目
	/// </summary>
	/// <returns>The current.</returns>
	public static Global.QuestionInfo GetCurrent() {
		if (currentQueueId >= QuestionQueue.Count) {
			return null;
		}
		return (GetQuestion(QuestionQueue [currentQueueId]));
	}
	/// <summary>
	/// 获取临时题目信息
	/// </summary>
	/// <returns>The tmp question.</returns>
	public static Global.TinyQuestionInfo GetTmpQuestion(int QuestionId) {
		foreach (Global.TinyQuestionInfo t in tmpQuestionList) {
			if (t.QuestionId == QuestionId) {
				return t;
			}
		}
		return null;
	}
	/// <summary>
	/// 获取当前课程的知识点
	/// </summary>
	/// <returns>The lesson question.</returns>
	public static Global.TinyQuestionInfo GetLessonQuestion(int QuestionId) {
		foreach (Global.TinyQuestionInfo t in currentLesson.QuestionList) {
			if (t.QuestionId == QuestionId) {
				return t;
			}
		}
		return null;
	}
	/// <summary>
	/// 设置题目的正确性
	/// </summary>
	/// <returns>The result.</returns>
	public static int SetResult(int result) {
		if (result == RESULT_RIGHT) {
			GetTmpQuestion(QuestionQueue[currentQueueId]).Right++;
			GetLessonQuestion (QuestionQueue [currentQueueId]).Right++;
			currentLesson.Right++;
		} else if (result == RESULT_WRONG || result == RESULT_OVERTIME) {
			if (result == RESULT_WRONG) {
				GetTmpQuestion(QuestionQueue[currentQueueId]).Wrong++;
				GetLessonQuestion(QuestionQueue[currentQueueId]).Wrong++;
				currentLesson.Wrong++;
			} else if (result == RESULT_OVERTIME) {
				GetTmpQuestion(QuestionQueue[currentQueueId]).Overtime++;
				GetLessonQuestion(QuestionQueue[currentQueueId]).Overtime++;
				currentLesson.Overtime++;
			}
			// Wrong is checked after the increment, so a question is requeued after each of its
			// first three wrong answers. A timeout doesn't raise Wrong, so it requeues the
			// question while Wrong is at most 3.
			if (GetTmpQuestion(QuestionQueue[currentQueueId]).Wrong <= 3) {
				//加入题目
				System.Random r = new System.Random();
				// The upper bound of Random.Next is exclusive, so the copy goes after the current
				// entry but before the last one. For a queue of length 5 at position 1, the index
				// is 2 to 4. When the current entry is last, both bounds equal Count and the copy
				// is appended.
				QuestionQueue.Insert(r.Next(currentQueueId + 1, QuestionQueue.Count), QuestionQueue[currentQueueId]);
			}
		}
		
		// Advancing after the insert keeps any copy ahead of the position.
		currentQueueId ++;
		return 0;
	}
	/// <summary>
	/// 获取当前的题目号
	/// </summary>
	/// <returns>The queue identifier.</returns>
	public static int GetQueueId() {
		// One-based for display; requeued entries can make it exceed GetQuestionNum().
		return currentQueueId + 1;
	}
}
