/*
 * Plays the start sound, keeps it alive across scene loading, then loads the Main scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TitleMgr : MonoBehaviour
{
	public AudioSource StartSE;

	public void OnPush(){
		//プレイ開始のSEを再生する
		StartSE.Play();
		//シーンを読み込んでもSEが途切れないように残す
		DontDestroyOnLoad(StartSE.gameObject);

		//シーンを読み込む
		SceneManager.LoadScene("Main");
	}
}
