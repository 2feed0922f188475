/*
 * Runs a chain-matching ball puzzle. Balls fall in with random sprites, and dragging over touching
 * balls of one sprite builds a chain. Releasing a chain of three or more clears it, scores it,
 * feeds the fever gauge and drops replacement balls. Clearing more than five also leaves a bomb,
 * and clicking a bomb clears every ball near it. A countdown coroutine starts the timer and the
 * fever decay, and isPlaying gates all input while the timer runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class puzzle : MonoBehaviour
{
	public GameObject ball_Prefab;
	public Sprite[] ball_sprite;
	public GameObject bomb_Prefab;

	private bool isDragging;
	private GameObject firstBall;
	private GameObject lastBall;
	/// <summary>
	/// Holds the balls to clear, filled either by a drag or by a bomb, and read by ClearBalls.
	/// </summary>
	private ArrayList removableBallList;
	/// <summary>
	/// Holds the first ball's unprefixed name, such as "Ball3". Chained balls gain a leading
	/// underscore, so they no longer match it.
	/// </summary>
	private string currentName;
	public float distOfBalls = 0.68f;
	private bool isPlaying;
	public GameObject timer;
	private Text timerText;
	private int timerLimit = 60;
	public GameObject timerbar;
	public GameObject scoreObj;
	private Text scoreText;
	private int score;
	public GameObject fever;
	private Slider feverSlider;
	private bool isfever;
	private float feverCount;
	public Image feverFill;
	public AudioSource ClearSE;
	public AudioSource ChainSE;
	// Use this for initialization
	void Start ()
	{
		//各スライダーのTextコンポーネントを取得
		timerText = timer.GetComponent<Text> ();
		scoreText = scoreObj.GetComponent<Text>();
		feverSlider = fever.GetComponent<Slider> ();

		//カウントダウンをスタートする
		StartCoroutine (CountDown (5));
		// The balls start dropping alongside the countdown, so the board fills before play begins.
		StartCoroutine (DropBall (80));
	}

	//カウントダウンを行うCoroutine
	private IEnumerator CountDown (int countTime)
	{
		int count = countTime;

		while (count > 0) {
			//Text及びスライダーを更新
			timerText.text = count.ToString ();
			// Five ticks of 12 add 60, the same as timerLimit's starting value.
			timerbar.GetComponent<Slider>().value += 12;

			//1秒待つ
			yield return new WaitForSeconds (1);
			count--;
		}

		//TImeText及びスライダーを更新
		timerText.text = "Start!";

		//プレイ中にする
		isPlaying = true;

		yield return new WaitForSeconds (1);

		//タイマースタートのCoroutineを呼び出し
		//フィーバーもスタート
		StartCoroutine (StartTimer ());
		StartCoroutine(DownFever());
	}

	//タイマースタートのCoroutine
	private IEnumerator StartTimer ()
	{
		// AddFever can add 5 to timerLimit while this loop runs, which lengthens play.
		while (timerLimit > 0) {
			//Text及びスライダーを更新
			timerText.text = timerLimit.ToString ();
			timerbar.GetComponent<Slider>().value = timerLimit;

			//1秒待つ
			yield return new WaitForSeconds (1);

			timerLimit--;
		}



		//TimeTextを終了の文字列に
        timerText.text = "Finish";

        //落ちているボールを消す
        OnDragEnd();

		//プレイ終了
		isPlaying = false;
	}

	//ボールを落とす
	private IEnumerator DropBall (int count)
	{
		for (var i = 0; i < count; i++) {
			//指定座標にボールを生成
			GameObject obj = Instantiate (ball_Prefab);

			//Spriteをランダムに生成
			Vector2 pos = obj.transform.position;
			pos.x = Random.Range(-3.4f, .8f);
			pos.y = 6f;
			obj.transform.position = pos;
			obj.transform.Rotate(0, 0, Random.Range(-60, 60));
			// The integer Range excludes 5, so IDs 0 to 4 pick ball_sprite entries and give names
			// like "Ball2".
			int spriteID = Random.Range (0, 5);
			obj.name = "Ball" + spriteID;
			obj.GetComponent<SpriteRenderer> ().sprite = ball_sprite [spriteID];

			//ボールを生成後、少し待つ
			yield return new WaitForSeconds(0.05f);
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		scoreText.text = score.ToString ();

		// Clicks are checked before the isPlaying test, so OnClick checks isPlaying itself.
		if (Input.GetMouseButtonDown (0)) {
            OnClick();
        }

		if (!isPlaying) {
			return;
		}

		// The slider is reset to feverCount every frame, which overrides AddFever's direct
		// increment.
		feverSlider.value = feverCount;

		//ドラッグ開始時
		if (Input.GetMouseButton (0) && firstBall == null) {
			// A drag starts only when no chain exists. Until a ball is hit, this retries every
			// frame while the button is held.
			OnDragStart ();
		} else if (Input.GetMouseButtonUp (0)) {//ドラッグ終了時
			OnDragEnd ();
		} else if (firstBall != null) {//ドラッグ中
			OnDragging ();
		}
	}

    private void OnClick()
    {
        GameObject hitobj = GetCurrentHitCollider();
        if (hitobj != null)
        {
            if (hitobj.name == "Bomb" && isPlaying)
            {
				// Bombs are ignored while a chain is being dragged.
				if (!isDragging) {
					ClearBomb(hitobj);
				}
            }
        }
    }

    //ボムが配置されている1個以内のボールを全消しする
    private void ClearBomb(GameObject bom)
    {
        GameObject[] balllist = GameObject.FindGameObjectsWithTag("Ball");
        removableBallList = new ArrayList();

        foreach (GameObject ball in balllist)
        {
            //指定の座標同士の距離を計算
            float dis = Vector2.Distance(bom.transform.position, ball.transform.position);
            // Every ball closer than 1.6 world units to the bomb is cleared.
            if (dis < 1.6)
            {
                removableBallList.Add(ball);
            }
        }
		// Mode 1 keeps a bomb clear from spawning another bomb.
		ClearBalls(1);
        Destroy(bom);

    }

	//ドラッグ開始時の処理
	private void OnDragStart ()
	{
		//選択したオブジェクトを取得
		GameObject hitObj = GetCurrentHitCollider ();

		//オブジェクト名にBallが入っているか確認
		if (hitObj != null && hitObj.name.IndexOf ("Ball") > -1) {
			isDragging = true;

			//消去リストを初期化
			removableBallList = new ArrayList ();

			//現在の名前を記録
			firstBall = hitObj;
			// The name is recorded before AddRemoveList adds the underscore prefix.
			currentName = hitObj.name;

			//消去リストへ追加する
			AddRemoveList (hitObj);
		}
	}

	//選択オブジェクトを取得する
	private GameObject GetCurrentHitCollider ()
	{
		//マウスの選択位置からRayを飛ばしてオブジェクトを取得
		RaycastHit2D hit = Physics2D.Raycast (Camera.main.ScreenToWorldPoint (Input.mousePosition), Vector2.zero);

		//リストへ追加した時にコライダーを取得
		if (hit.collider != null) {
			return hit.collider.gameObject;
		}

		return null;
	}

	//消去リストへ追加
	private void AddRemoveList (GameObject obj)
	{
		//最後にクリックした時のオブジェクト名とする
		lastBall = obj;

		//カラーを半透明に設定
		ChangeColor (obj, 0.5f);

		//消去リストに追加
		removableBallList.Add (obj);

		//オブジェクトの名前へアンダーバーを付け足す
		obj.name = "_" + obj.name;
		// The chain sound plays once for each ball added.
		ChainSE.Play();
	}

	//オブジェクトのカラーを変更する
	private void ChangeColor (GameObject obj, float alpha)
	{
		SpriteRenderer renderer = obj.GetComponent<SpriteRenderer> ();
		Color color = renderer.color;
		color.a = alpha;
		renderer.color = color;
	}

	private void OnDragging ()
	{
		GameObject overObj = GetCurrentHitCollider ();

		// Chained balls such as "_Ball3" still contain "Ball", but the equality test below rejects
		// them, so no ball joins twice.
		if (overObj != null && overObj.name.IndexOf ("Ball") > -1) {
			//アンダーバーをつけない状態で比較する
			//ドラッグ中に選択したボールがStartIDと同じか確認
			if (overObj.name == currentName && lastBall != overObj) {
				//最後に選択したオブジェクトとの距離を計算する
				float distance = Vector2.Distance (lastBall.transform.position, overObj.transform.position);

				//定数よりも距離が近ければ
				if (distance < distOfBalls) {
					//消去リストへ追加
					AddRemoveList (overObj);
				}

			}
		}
	}

	//ドラッグ終了時の処理
	private void OnDragEnd ()
	{
		//ドラッグを開始していれば
		if (firstBall != null) {
			//消去リストに含まれるオブジェクトの数を取得
			int removeCount = removableBallList.Count;

			//消去リストに3個以上あれば
			if (removeCount >= 3) {
				//ボールを消す
				ClearBalls (0);
			} else {
				//ボールを消さないので、名前の最初の文字をとり、
				//カラーを元に戻す
				for (int i = 0; i < removeCount; i++) {
					GameObject ball = removableBallList [i] as GameObject;
					// "_Ball3".Substring(1, 5) gives "Ball3", which removes the prefix so the ball
					// can be chained again.
					ball.name = ball.name.Substring (1, 5);
					ChangeColor (ball, 1);
				}
			}

			//firstObjをnullに
			firstBall = null;
			// Clearing firstBall lets the next press start a new chain.
			isDragging = false;
		}
	}

	//ボールを消す
	private void ClearBalls (int mode)
	{
		// The list stays null until the first drag or bomb.
		if (removableBallList == null) {
			return;
		}

		int removeCount = removableBallList.Count;
		for (int i = 0; i < removeCount; i++) {
			GameObject ball = removableBallList [i] as GameObject;
			// Destroy takes effect after the current frame, so the ball's position is still
			// readable below.
			Destroy (ball);
			ClearSE.Play();
            for (int j = 0; j < 8; j++)
            {
                // Eight stars burst out at 0, 45, up to 315 degrees.
                Effect_Star.Add(ball.transform.position.x, ball.transform.position.y, j*45);
            }
            //6個以上消し、なおかつボムで消していないとき
            if (removeCount > 5 && mode == 0 && (i == (removeCount-1)))
            {
                GameObject obj = Instantiate(bomb_Prefab);
                obj.name = "Bomb";
                obj.transform.position = ball.transform.position;
            }
		}
			
		//一度に消すボールの数に応じて、スコアを計算
		int incScore = CalcScore(removeCount) + 50 * removeCount;

		//フィーバー中はスコア３倍
		if (isfever) {
			incScore *= 3;
		}

		score += incScore;
		AddFever(removeCount);

		//ボールを消した分、ボールを落とす
		StartCoroutine (DropBall (removeCount));
	}

	private void AddFever(int num) {
		// The gauge does not fill during fever, so fever cannot be extended by clearing.
		if (isfever) {
			return;
		}
		
		//スライダーのパラメーターを消した数ずらす
		feverCount += num;
		feverSlider.value += num;

		//たまりきっていたら
		if (feverCount > feverSlider.maxValue) {
			feverCount = feverSlider.maxValue;
			isfever = true;
			timerLimit += 5;
		}
	}

	//徐々に減らすCoroutine
	private IEnumerator DownFever() {
		while(isPlaying) {
			// Outside fever the count drains 0.4 per second; during fever it drains 2 per second.
			yield return new WaitForSeconds(0.05f);
			if (!isfever) {
				feverCount -= 0.02f;
				if (feverCount < 0) {
					feverCount = 0;
				}
			} else {
				feverCount -= 0.1f;

				//フィーバーのエフェクト
				Color col = feverFill.color;
				col.r = UnityEngine.Random.Range(0.2f, 1f);
				col.g = UnityEngine.Random.Range(0.2f, 1f);
				col.b = UnityEngine.Random.Range(0.2f, 1f);
				feverFill.color = col;

				// When fever ends, the fill colour is set back to pure green.
				if (feverCount <= 0) {
					feverCount = 0;
					isfever = false;

				    	//色を戻す処理
					col.r = 0;
					col.g = 1;
					col.b = 0;
					feverFill.color = col;
                }
			}
		}

	}

	//スコアを計算する
	private int CalcScore (int num)
	{
		return 50 * num * (num + 1) - 300;
	}

	public void PushResetButton(){
		SceneManager.LoadScene ("Main");
	}
}
