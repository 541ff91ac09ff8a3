/*
 * Shows a sequence of countdown boards, one at a time. Each board fades in, holds, fades out and
 * is destroyed, while a parallel coroutine keeps enlarging it; the next board starts after a short
 * gap. The last board counts as the go board and uses its own scale factor. startTime is shared by
 * the fade phases and reset before each one.
 */
using UnityEngine;
using System.Collections;

public class Countdown : MonoBehaviour {
	public Transform[] boards;
	private float startTime;
	public int currentBoard;
	
	public float boardFullDuration = 0.7f;
	public float fadeDur = 0.4f;
	public float timeBetwixtBoards = 0.1f;
	public float alphaStep = 0.1f;
	public float scalePercent = 1.06f;
	public float goBoardFullDuration = 0.4f;
	public float goScalePercent = 1.06f;
	
	public IEnumerator DelayCountdown() {
		// Starts the boards so they finish near the end of GameController.me.gracePeriod. For 4
		// boards with the defaults, 3 × (0.7 + 0.1) = 2.4 seconds are taken off the wait.
		yield return new WaitForSeconds(GameController.me.gracePeriod - (boardFullDuration * (boards.Length-1) + timeBetwixtBoards * (boards.Length-1)));
		StartCoroutine(FadeInOut(0));
	}
	
	IEnumerator FadeInOut(int boardIdx)
	{
		
		#region start
		Transform board = boards[boardIdx];
		Material mat = board.renderer.material;
		bool isGoBoard = boardIdx == boards.Length-1;
		
		startTime = Time.time;
		
		mat.color = new Color(mat.color.r, mat.color.g, mat.color.b, 0f);
		board.gameObject.SetActive(true);
		currentBoard = boardIdx;
		
		StartCoroutine(ScaleUp(board, isGoBoard));
		
		while(mat.color.a < 1f)
		{
			mat.color = new Color(mat.color.r, mat.color.g, mat.color.b, Mathf.Lerp(0f, 1f, (Time.time-startTime)/fadeDur));
			yield return null;
		}
		while(Time.time < startTime + boardFullDuration - fadeDur * 2)
		{
			yield return null;
		}
		startTime = Time.time;
		
		#endregion
		
		#region end
		while(mat.color.a > 0f)
		{
			mat.color = new Color(mat.color.r, mat.color.g, mat.color.b, Mathf.Lerp(1f, 0f, (Time.time-startTime)/fadeDur));
			yield return null;
		}
		Destroy (board.gameObject);
		startTime = Time.time;
		
		while(Time.time - startTime < timeBetwixtBoards)
		{
			yield return null;
		}
		
		
		if (++boardIdx < boards.Length) StartCoroutine(FadeInOut(boardIdx));
		#endregion
		
	}
	IEnumerator ScaleUp(Transform board, bool goBoard)
	{
		while (board != null)
		{
			board.localScale *= goBoard ? goScalePercent : scalePercent;
			yield return new WaitForSeconds(0.01f);
		}
	}
}
